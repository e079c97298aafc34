/*
 * Renders one item row entirely in the alert color. The first grid line holds Index in a 50-unit
 * column, Ident filling the middle and Kolicina at the right. The second line pairs a bold caption
 * with Naziv. Every label takes the shared TextColor field so the whole row reads as an alert. A
 * single destructive delete action passes the bound Stavke item to PosDetailPage.ContextParam with
 * the "delete" key.
 */
using ZALVERO.Models.Db;
using ZALVERO.Pages.POS;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewCells.POS
{
    [Preserve(AllMembers = true)]
    public class POSAlertCell : ViewCell
    {
        #region Essentials

        /// <summary>
        /// Field initializers run before the constructor body, so this color is already set when
        /// the labels below read it.
        /// </summary>
        readonly Color TextColor = ColorZALVERO.Alert;

        #endregion

        public POSAlertCell()
        {
            Label rbLabel = new Label
            {
                TextColor = TextColor,
                WidthRequest = 50
            };
            rbLabel.SetBinding(Label.TextProperty, "Index");

            Label sifraLabel = new Label
            {
                TextColor = TextColor
            };
            sifraLabel.SetBinding(Label.TextProperty, "Ident");

            Label kolicinaLabel = new Label
            {
                TextColor = TextColor
            };
            kolicinaLabel.SetBinding(Label.TextProperty, "Kolicina");

            // Auto, Star, Auto sizes the outer columns to their text and gives the middle column
            // the remaining width; a child added without coordinates goes to column 0, row 0,
            // which is where rbLabel lands.
            Grid r1 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    rbLabel,
                    { sifraLabel, 1, 0 },
                    { kolicinaLabel, 2, 0 }
                }
            };

            // Both this caption and rbLabel request 50 units in an Auto first column, so the value
            // columns of the two grids start at about the same offset.
            Label nazivLabelNaslov = new Label
            {
                Text = "Naziv: ",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 50
            };
            Label nazivLabel = new Label
            {
                TextColor = TextColor,
                FontSize = 14
            };
            nazivLabel.SetBinding(Label.TextProperty, "Naziv");

            // Only two columns here: the caption sizes to its content and Naziv takes all
            // remaining width, with no right-hand column.
            Grid r2 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    nazivLabelNaslov,
                    { nazivLabel, 1, 0 }
                }
            };

            // The orientation is vertical, so r2 is stacked below r1.
            StackLayout stavkaLayout = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    r1,
                    r2
                }
            };

            #region ContextActions

            MenuItem mi_delete = new MenuItem
            {
                Text = "Obriši",
                IsDestructive = true,
                IconImageSource = "delete"
            };
            // The parameter is the whole bound item; the handler casts it to Stavke, so this cell
            // must be bound to Stavke items.
            mi_delete.SetBinding(MenuItem.CommandParameterProperty, ".");
            ContextActions.Add(mi_delete);
            mi_delete.Clicked += (sender, e) =>
            {
                PosDetailPage.ContextParam((Stavke)((MenuItem)sender).CommandParameter, "delete");
            };

            #endregion

            // The vertical stack of both grids becomes the cell's content.
            View = stavkaLayout;
        }
    }
}
