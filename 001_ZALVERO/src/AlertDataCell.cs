/*
 * Builds a list row for a Kosara item, drawn in the alert colour, with a delete context action
 * that hands the row's item to NarudzbaPage.ContextParam. The constructor creates labels bound by
 * property name to the row's BindingContext and arranges them in three bands: Index, SifraKosare
 * and Kolicina; Naziv and Zaliha; then Napomena. It stacks the bands vertically as the cell's
 * View. The cell stores no item data of its own, so every value follows whatever object the list
 * assigns to the row.
 */
using System;
using ZALVERO.Models;
using ZALVERO.Shared.Constants;
using ZALVERO.Shared.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{

    /// <summary>
    /// Keeps the Xamarin linker from removing any member of this type in linked builds.
    /// </summary>
    [Preserve(AllMembers = true)]

    public class AlertDataCell : ViewCell
    {
        /// <summary>
        /// Field initializers run before the constructor body, so every label below can read this
        /// colour, and all text in the cell shares it.
        /// </summary>
        readonly Color TextColor = ColorZALVERO.Alert;
        public AlertDataCell()
        {
            var lblRb = new Label
            {
                TextColor = TextColor,
                WidthRequest = 50,
            };
            // Binding paths are plain strings, so renaming the property on the bound item leaves
            // the label empty without any exception.
            lblRb.SetBinding(Label.TextProperty, "Index");


            var lblSifra = new Label
            {
                TextColor = TextColor,
            };
            lblSifra.SetBinding(Label.TextProperty, "SifraKosare");

            var lblKolicina = new Label
            {
                TextColor = TextColor,
            };
            lblKolicina.SetBinding(Label.TextProperty, "Kolicina");


            // With Auto, Star and Auto columns, Index (asking for 50 units) and Kolicina take
            // their natural widths, and SifraKosare fills whatever remains, which pushes the
            // quantity to the right edge.
            var gridTop = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto},
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                },
                Children =
                {
                   { lblRb,0,0},
                   { lblSifra,1,0},
                   { lblKolicina,2,0},
                }

            };
            var lblNazivHead = new Label
            {
                Text = "Naziv:",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 50
            };
            var lblNaziv = new Label
            {
                TextColor = TextColor,
                FontSize = 14,
            };
            lblNaziv.SetBinding(Label.TextProperty, "Naziv");

            var lblZalihaHead = new Label
            {
                Text = "Zaliha:",
                TextColor = TextColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
            };
            var lblZaliha = new Label
            {
                TextColor = TextColor,
                FontSize = 14,
            };
            lblZaliha.SetBinding(Label.TextProperty, "Zaliha");

            // Only Naziv has a Star column, so a long name wraps in the middle while the Zaliha
            // heading and value stay at the right edge.
            var gridNaziv = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Auto},
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                },
                Children =
                {
                      {lblNazivHead,0,0},
                      {lblNaziv,1,0},
                      {lblZalihaHead,2,0},
                      {lblZaliha,3,0},
                }
            };


            var lblNapomenaHead = new Label
            {
                Text = "Napomena: ",
                TextColor = TextColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                MinimumWidthRequest = 75
            };
            var lblNapomena = new Label
            {
                TextColor = TextColor,
                FontSize = 14,
            };
            lblNapomena.SetBinding(Label.TextProperty, "Napomena");

            // On iOS the Napomena heading sits above the note text; on other platforms the two
            // share one line, and the heading asks for at least 75 units.
            var stackNapomena = new StackLayout
            {
                Orientation = App.IsiOS ? StackOrientation.Vertical : StackOrientation.Horizontal,
                Children =
                {
                   lblNapomenaHead,
                   lblNapomena
                }
            };

            var stackContent = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    gridTop,
                    gridNaziv,
                    stackNapomena
                }
            };

            var delete = new MenuItem { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." makes the whole bound item the command parameter, not just one of its
            // properties.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // The parameter is read from the clicked item when the click happens, so a reused cell
            // passes the row it shows at that moment. If the bound object is not a Kosara, the as
            // cast passes null.
            delete.Clicked += (sender, e) => NarudzbaPage.ContextParam(((MenuItem)sender).CommandParameter as Kosara);

            // Assigning View last installs the finished layout as the cell's content.
            View = stackContent;

        }


    }
}
