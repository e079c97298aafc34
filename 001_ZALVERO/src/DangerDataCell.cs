/*
 * Builds an alert-coloured list row for a basket entry, showing its Index, SifraKosare and
 * Kolicina on one line above a fixed warning message. It offers the same delete context action as
 * BasicDataCell, which passes the bound item to NarudzbaPage.ContextParam.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class DangerDataCell : ViewCell
    {
        public DangerDataCell()
        {
            // The colour is a local here, not a field as in BasicDataCell, and every bound label
            // uses it against the Alert background.
            Color TextColor = Color.FromHex("fff");

            // FillAndExpand lets SifraKosare take the row's spare width, which pushes the
            // end-aligned Kolicina label to the right.
            Label labNaziv = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, TextColor = TextColor, Margin = new Thickness(5, 0, 0, 0), WidthRequest = 150 };
            labNaziv.SetBinding(Label.TextProperty, "SifraKosare");

            Label labZaliha = new Label { HorizontalOptions = LayoutOptions.End, TextColor = TextColor, WidthRequest = 80, HorizontalTextAlignment = TextAlignment.End };
            labZaliha.SetBinding(Label.TextProperty, "Kolicina");

            Label labRbr = new Label { HorizontalOptions = LayoutOptions.Start, TextColor = TextColor, WidthRequest = 25 };
            labRbr.SetBinding(Label.TextProperty, "Index");

            Label labUpozorenje = new Label { Text = "Upozorenje: Neispravna stavka!\nIspravite unos stavke ili ju obrišite.", TextColor = TextColor, HorizontalOptions = LayoutOptions.Start, FontSize = 16 };


            // Padding of (15, 5, 15, 0) leaves no bottom gap, so the warning text runs to the
            // cell's lower edge.
            StackLayout stack = new StackLayout
            {
                Padding = new Thickness(15, 5, 15, 0),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Shared.Constants.ColorZALVERO.Alert,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,

                        Children =
                        {
                            labRbr, labNaziv, labZaliha
                        }
                    },
                    labUpozorenje
                }
            };

            MenuItem deleteAction = new MenuItem() { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            ContextActions.Add(deleteAction);
            deleteAction.Clicked += (sender, e) =>
            {
                MenuItem mnu = (MenuItem)sender;
                // This is the same hand-off as BasicDataCell: the binding context must be a
                // Models.Kosara for this cast to succeed.
                NarudzbaPage.ContextParam((Models.Kosara)mnu.CommandParameter);
            };

            View = stack;
        }
    }
}
