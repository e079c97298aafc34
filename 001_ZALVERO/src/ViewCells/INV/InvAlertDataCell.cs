/*
 * Builds a list row for a Models.Kosara item with all text in the alert colour. A top grid shows
 * the bound Index, SifraKosare and Kolicina, the next grid shows Naziv, and a note block shows
 * Napomena only while ShowNapomena is true. Each label reads its value by binding path from the
 * row's BindingContext, so a missing property leaves that label empty rather than throwing. A
 * destructive context action passes the row's item to InventuraPage.ContextParam.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO.ViewCells.INV
{
    /// <summary>
    /// Tells the Xamarin linker to keep every member of this class even when no static reference to
    /// it is found.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class InvAlertDataCell : ViewCell
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this colour is already set when
        /// each label below reads it.
        /// </summary>
        private readonly Color TextColor = ColorZALVERO.Alert;
        public InvAlertDataCell()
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

            // The two Auto columns size to the index and quantity labels, and the Star column
            // takes the width left over, which pushes the quantity to the right edge. For example,
            // in a 270-unit grid with a 50-unit index and a 30-unit quantity, the code column gets
            // about 190, less column spacing.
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
                FontSize = 14
            };
            naziviLabel.SetBinding(Label.TextProperty, "Naziv");

            Grid jednGrid = new Grid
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

            jednGrid.Children.Add(nazivdLabel, 0, 0);
            jednGrid.Children.Add(naziviLabel, 1, 0);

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

            // On iOS the caption sits above the note text; on other platforms the two sit side by
            // side.
            StackLayout napomenaLayout = new StackLayout()
            {
                Orientation = App.IsiOS ? StackOrientation.Vertical : StackOrientation.Horizontal
            };
            napomenaLayout.Children.Add(napomenaLabel);
            napomenaLayout.Children.Add(napomenalLabel);
            // Hiding the block hides the caption as well, and a hidden child takes no space in the
            // outer stack.
            napomenaLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowNapomena");

            StackLayout stackLayout = new StackLayout()
            {
                Padding = new Thickness(15, 10),
                Orientation = StackOrientation.Vertical
            };

            stackLayout.Children.Add(stavkaGrid);
            stackLayout.Children.Add(jednGrid);
            stackLayout.Children.Add(napomenaLayout);

            MenuItem delete = new MenuItem()
            {
                Text = "Obriši",
                IsDestructive = true,
                IconImageSource = "delete"
            };
            // The "." path makes the parameter the row's BindingContext itself, and it follows
            // that context when the ListView reuses this cell for another item.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // The item is read at click time rather than captured, so a reused cell passes its
            // current item. The cast throws InvalidCastException if that item is not a
            // Models.Kosara.
            delete.Clicked += (sender, e) => {
                InventuraPage.ContextParam((Models.Kosara)((MenuItem)sender).CommandParameter);
            };

            View = stackLayout;
        }

    }
}
