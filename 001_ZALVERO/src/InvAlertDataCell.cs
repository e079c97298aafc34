/*
 * Builds an alert-coloured list row for a Kosara item whose delete context action goes to
 * InventuraPage.ContextParam rather than NarudzbaPage. Like AlertDataCell, the constructor binds
 * labels to the row's BindingContext and stacks a top grid, a Naziv grid and a Napomena block. The
 * Naziv band here has no Zaliha column, so the name gets the full remaining width.
 */
using System;
using ZALVERO.Models;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    /// <summary>
    /// Keeps the Xamarin linker from removing any member of this type in linked builds.
    /// </summary>
    [Preserve(AllMembers = true)]

    public class InvAlertDataCell : ViewCell
    {
        /// <summary>
        /// This field is initialized before the constructor body runs, so every label below uses
        /// this shared alert colour.
        /// </summary>
        readonly Color TextColor = ColorZALVERO.Alert;
        public InvAlertDataCell()
        {
            var lblRb = new Label
            {
                TextColor = TextColor,
                WidthRequest = 50,
            };
            // If the bound item has no Index property, the binding fails without an exception and
            // the label stays blank.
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


            // Index asks for 50 units and Kolicina takes its natural width, so SifraKosare gets
            // all the width left over in the Star column.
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
            // The trailing space in the heading leaves a gap before the name, because the name
            // sits in the next grid column with no spacing of its own.
            var lblNazivHead = new Label
            {
                Text = "Naziv: ",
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

            // Two columns: the heading keeps its width and Naziv fills the rest of the row,
            // wrapping if it is long.
            var gridNaziv = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                },
                Children =
                {
                      {lblNazivHead,0,0},
                      {lblNaziv,1,0},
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

            // On iOS the heading is stacked above the note; on other platforms they sit side by
            // side.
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
            // The whole bound item, not one of its properties, becomes the command parameter.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // Reading CommandParameter at click time targets the row the cell currently shows. A
            // non-Kosara item reaches InventuraPage.ContextParam as null.
            delete.Clicked += (sender, e) => InventuraPage.ContextParam(((MenuItem)sender).CommandParameter as Kosara);

            View = stackContent;

        }


    }
}
