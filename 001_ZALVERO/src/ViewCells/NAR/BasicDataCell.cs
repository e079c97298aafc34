/*
 * Builds a list row for a Models.Kosara item in the primary colour, stacking four blocks top to
 * bottom. The first grid shows Index, SifraKosare and Kolicina. The second shows Naziv with JM at
 * its right end, the third shows Zaliha, and a note block appears only while ShowNapomena is true.
 * Labels take their text by binding path from the row's BindingContext, so the bound object is
 * expected to expose those properties. A destructive context action passes the row's item to
 * NarudzbaPage.ContextParam.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO.ViewCells.NAR
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BasicDataCell : ViewCell
    {
        /// <summary>
        /// This is set before the constructor body runs, so every label below picks it up.
        /// </summary>
        private readonly Color TextColor = ColorZALVERO.Primary;

        public BasicDataCell()
        {
            Label indexLabel = new Label()
            {
                TextColor = TextColor,
                WidthRequest = 50,
                FontSize = 15,
            };
            indexLabel.SetBinding(Label.TextProperty, "Index");

            Label skLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 15
            };
            skLabel.SetBinding(Label.TextProperty, "SifraKosare");

            Label kolLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 15
            };
            kolLabel.SetBinding(Label.TextProperty, "Kolicina");

            // The outer columns size to their labels, and the Star middle column absorbs the rest,
            // keeping the quantity flush right. For example, in a 270-unit grid with a 50-unit
            // index and a 40-unit quantity, the code column gets about 180, less column spacing.
            Grid stavkaGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            stavkaGrid.Children.Add(indexLabel, 0, 0);
            stavkaGrid.Children.Add(skLabel, 1, 0);
            stavkaGrid.Children.Add(kolLabel, 2, 0);

            // The 50-unit width request sets the size of the Auto column this caption sits in.
            Label nazivdLabel = new Label()
            { 
                Text = "Naziv: ",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 50
            };

            Label naziviLabel = new Label()
            {
                TextColor = TextColor,
                FontSize  = 14
            };
            naziviLabel.SetBinding(Label.TextProperty, "Naziv");

            Label jmdLabel = new Label()
            {
                Text = "JM:",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            Label jmiLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 14
            };
            jmiLabel.SetBinding(Label.TextProperty, "JM");

            // Of the four columns, only the name column is Star. A long name therefore wraps
            // inside its column, and the JM caption and value stay at the right edge.
            Grid jednGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            jednGrid.Children.Add(nazivdLabel, 0, 0);
            jednGrid.Children.Add(naziviLabel, 1, 0);
            jednGrid.Children.Add(jmdLabel, 2, 0);
            jednGrid.Children.Add(jmiLabel, 3, 0);

            // This caption carries no width request, so its Auto column shrinks to the text and
            // the stock value follows right after it.
            Label zalihadLabel = new Label()
            {
                Text = "Zaliha: ", 
                TextColor = TextColor,
                FontAttributes =FontAttributes.Bold,
                FontSize = 14
            };

            Label zalihaLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 14
            };
            zalihaLabel.SetBinding(Label.TextProperty, "Zaliha");

            // The second column is Star, so the stock value gets all the width after its caption.
            Grid zalGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            zalGrid.Children.Add(zalihadLabel, 0, 0);
            zalGrid.Children.Add(zalihaLabel, 1, 0);

            // The minimum width only stops the caption from shrinking below 75 units when the
            // horizontal stack runs short of room.
            Label napomenaLabel = new Label()
            {
                Text = "Napomena: ",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                MinimumWidthRequest = 75
            };

            Label napomenalLabel = new Label()
            {
                TextColor = TextColor,
                FontSize = 14
            };
            napomenalLabel.SetBinding(Label.TextProperty, "Napomena");

            // The layout is vertical on iOS and horizontal elsewhere.
            StackLayout napomenaLayout = new StackLayout()
            {
                Orientation = App.IsiOS ? StackOrientation.Vertical : StackOrientation.Horizontal
            };
            napomenaLayout.Children.Add(napomenaLabel);
            napomenaLayout.Children.Add(napomenalLabel);
            // When ShowNapomena is false, both the caption and the note are hidden, and the block
            // takes no height.
            napomenaLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowNapomena");

            // The padding is 15 units left and right and 10 top and bottom.
            StackLayout stackLayout = new StackLayout()
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Vertical
            };
            
            stackLayout.Children.Add(stavkaGrid);
            stackLayout.Children.Add(jednGrid);
            stackLayout.Children.Add(zalGrid);
            stackLayout.Children.Add(napomenaLayout);

            MenuItem delete = new MenuItem()
            {
                Text = "Obriši",
                IsDestructive = true,
                IconImageSource = "delete"
            };
            // Binding to "." sets the parameter to the row's own BindingContext, and it updates
            // when the ListView reuses the cell.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // The parameter is read when the item is clicked, so a recycled cell passes its
            // current item. The cast throws if that item is not a Models.Kosara.
            delete.Clicked += (sender, e) => {
                NarudzbaPage.ContextParam((Models.Kosara)((MenuItem)sender).CommandParameter);
            };

            View = stackLayout;
        }
    }
}
