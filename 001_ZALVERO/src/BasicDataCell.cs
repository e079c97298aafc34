/*
 * Builds a list row for one basket entry, with every value taken by binding from the cell's
 * binding context rather than set in code. Three stacked sections make up the view: a header grid,
 * an article grid and a note stack. A destructive context action passes the bound item to
 * NarudzbaPage.ContextParam. The layout is built once in the constructor, and a new binding
 * context only refreshes the label text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class BasicDataCell : ViewCell
    {
        /// <summary>
        /// One colour shared by every label in the cell, read from the shared constants so all rows
        /// match.
        /// </summary>
        readonly Color TextColor = Shared.Constants.ColorZALVERO.Primary;

        public BasicDataCell()
        {
            //Indeks u košari
            Label labRd = new Label { TextColor = TextColor, WidthRequest = 50 };
            // Paths such as Index resolve against the row's binding context. A missing property
            // leaves the label empty instead of throwing.
            labRd.SetBinding(Label.TextProperty, "Index");

            //Šifra komitenta
            Label labKomitent = new Label { TextColor = TextColor };
            labKomitent.SetBinding(Label.TextProperty, "SifraKosare");

            //Količina artilka
            Label labKolicina = new Label { TextColor = TextColor };
            labKolicina.SetBinding(Label.TextProperty, "Kolicina");

            // Auto, Star, Auto columns give the outer labels only their text width and the middle
            // one the rest, so Kolicina stays at the right edge however long SifraKosare is.
            Grid headerDataGrid = new Grid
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
                    { labRd, 0, 0 },
                    { labKomitent, 1, 0 },
                    { labKolicina, 2, 0 }
                }
            };


            //Naziv artikla
            Label labNazivStatic = new Label { Text = "Naziv: ", TextColor = TextColor, FontSize = 14, FontAttributes = FontAttributes.Bold, WidthRequest = 50 };
            Label labNaziv = new Label { TextColor = TextColor, FontSize = 14 };
            labNaziv.SetBinding(Label.TextProperty, "Naziv");

            //Zaliha artikla
            Label labZalihaStatic = new Label { Text = "Zaliha: ", TextColor = TextColor, FontAttributes = FontAttributes.Bold, FontSize = 14 };
            Label labZaliha = new Label { TextColor = TextColor, FontSize = 14 };
            labZaliha.SetBinding(Label.TextProperty, "Zaliha");

            // Of the four columns only the Naziv value column is Star, so a long Naziv is squeezed
            // there while both Zaliha labels keep their natural width.
            Grid artiklDataGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    { labNazivStatic, 0, 0 },
                    { labNaziv, 1,0 },
                    { labZalihaStatic, 2, 0 },
                    { labZaliha, 3, 0 }
                }
            };

            Label labNapomenaStatic = new Label { Text = "Napomena: ", TextColor = TextColor, FontSize = 14, FontAttributes = FontAttributes.Bold, MinimumWidthRequest = 75 };
            Label labNapomena = new Label { TextColor = TextColor, FontSize = 14 };
            labNapomena.SetBinding(Label.TextProperty, "Napomena");

            // On iOS the note value goes under its caption and elsewhere beside it, chosen once
            // when the cell is built.
            var stackNapomena = new StackLayout
            {
                Orientation = App.IsiOS ? StackOrientation.Vertical : StackOrientation.Horizontal,
                Children =
                {
                    labNapomenaStatic,
                    labNapomena
                }
            };

            // Padding of (15, 5) means 15 units on the left and right and 5 on the top and bottom.
            StackLayout stack = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    headerDataGrid,
                    artiklDataGrid,
                    stackNapomena
                }
            };

            MenuItem deleteAction = new MenuItem() { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." passes the whole binding context as the command parameter, not one of
            // its properties.
            deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            ContextActions.Add(deleteAction);
            deleteAction.Clicked += (sender, e) =>
            {
                MenuItem mnu = (MenuItem)sender;
                // The cast needs the binding context to be a Models.Kosara, and any other type
                // throws here when the item is clicked.
                NarudzbaPage.ContextParam((Models.Kosara)mnu.CommandParameter);
            };

            View = stack;
        }
    }
}
