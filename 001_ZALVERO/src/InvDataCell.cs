/*
 * Builds the normal list row for a Kosara item, drawn in the primary colour, with a delete context
 * action that hands the item to InventuraPage.ContextParam. The constructor binds labels to the
 * row's BindingContext by property name and stacks three bands: Index, SifraKosare and Kolicina;
 * Naziv; then Napomena. Apart from colour, its layout matches InvAlertDataCell, so changes to one
 * row style usually need the same change in the other.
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
    public class InvDataCell : ViewCell
    {
        /// <summary>
        /// Initialized before the constructor body runs. It is the one colour shared by every label
        /// in this cell, and changing it recolours the whole row.
        /// </summary>
        readonly Color TextColor = ColorZALVERO.Primary;
        public InvDataCell()
        {

            var lblRb = new Label
            {
                TextColor = TextColor,
                WidthRequest = 50,
            };
            // The binding path is a string, so a renamed model property leaves the label empty
            // without raising an error.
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


            // Index requests 50 units and Kolicina sizes to its text, so SifraKosare's Star column
            // takes the leftover width and keeps the quantity at the right.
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

            // The heading column sizes to its text and Naziv fills everything else, wrapping over
            // several lines if needed.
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

            // Orientation is chosen once, when the cell is built. On iOS the heading sits above
            // the note; elsewhere it sits on the same line.
            var stackNapomena = new StackLayout
            {
                Orientation = App.IsiOS ? StackOrientation.Vertical : StackOrientation.Horizontal,
                Children =
                {
                   lblNapomenaHead,
                   lblNapomena
                }
            };


            // The padding is 15 units on the left and right and 5 on the top and bottom, around
            // the three stacked bands.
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
            // Binding to "." passes the whole bound item, so the handler receives the full row
            // object.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // CommandParameter is read at click time, so a reused cell deletes the row it
            // currently shows. The as cast hands null to InventuraPage.ContextParam when the item
            // is not a Kosara.
            delete.Clicked += (sender, e) => InventuraPage.ContextParam(((MenuItem)sender).CommandParameter as Kosara);

            View = stackContent;

        }
    }
}
