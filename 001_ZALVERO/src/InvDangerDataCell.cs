/*
 * Builds a list row that flags an invalid Kosara entry: white text on an alert-coloured
 * background, with Index, SifraKosare and Kolicina on one line and a fixed warning message below
 * them. It does not show Naziv or Napomena. Its delete context action passes the bound item to
 * InventuraPage.ContextParam.
 */
using System;
using ZALVERO.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{

    [Preserve(AllMembers = true)]
    public class InvDangerDataCell : ViewCell
    {
        public InvDangerDataCell()
        {
            // "fff" is the three-digit hex shorthand for white.
            var textColor = Color.FromHex("fff");

            // FillAndExpand lets the code label absorb the space left beside the 25-unit index and
            // the 80-unit quantity.
            var lblSifra = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = textColor,
                Margin = new Thickness(5, 0, 0, 0),
                WidthRequest = 150
            };
            lblSifra.SetBinding(Label.TextProperty, "SifraKosare");

            // End options plus end text alignment keep the quantity flush with the right edge of
            // the row.
            var lblKolicina = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = textColor,
                WidthRequest = 80,
                HorizontalTextAlignment = TextAlignment.End
            };
            lblKolicina.SetBinding(Label.TextProperty, "Kolicina");


            var lblRb = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = textColor,
                WidthRequest = 25
            };
            lblRb.SetBinding(Label.TextProperty, "Index");

            // The message is fixed text, and the embedded line break splits it into two lines.
            var lblNaziv = new Label
            {
                Text = "Upozorenje: Neispravna stavka!\nIspravite unos stavke ili ju obrišite.",
                TextColor = textColor,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,

            };

            var stackCell = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                 {
                   lblRb,
                   lblSifra,
                   lblKolicina
                 }
            };

            // The background colour is set on the whole content stack, so the alert colour covers
            // both the data line and the message. The bottom padding is 0, while the other sides
            // are padded.
            var stackContent = new StackLayout
            {
                Padding = new Thickness(15, 5, 15, 0),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Shared.Constants.ColorZALVERO.Alert,
                Children =
                 {
                   stackCell,
                   lblNaziv
                 }
            };

            var delete = new MenuItem { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." makes the entire bound item the command parameter.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // The item is read when the click happens. A bound object that is not a Kosara arrives
            // as null.
            delete.Clicked += (sender, e) => InventuraPage.ContextParam(((MenuItem)sender).CommandParameter as Kosara);

            View = stackContent;

        }
    }

}
