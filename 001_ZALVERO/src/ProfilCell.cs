/*
 * Builds a list row in code for a profile. The first line shows a bold "Naziv:" caption, the bound
 * name and "(Ime Prezime)". The second line shows a bold "URL:" caption and the bound address. Two
 * context actions pass the row's own item to ProfilPage.ContextParam with the key "copy" or
 * "delete", and that page decides what each one does.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZALVERO.Shared.Constants;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class ProfilCell : ViewCell
    {
        /// <summary>
        /// All labels share this size, so the two lines match.
        /// </summary>
        private readonly double _fontSize = 14;

        public ProfilCell()
        {
            var naziv = new Label
            {
                Text = "Naziv:",
                FontSize = _fontSize,
                TextColor = ColorZALVERO.Primary,
                FontAttributes= FontAttributes.Bold
            };

            var tbNaziv = new Label
            {
                FontSize = _fontSize,
                TextColor = ColorZALVERO.Primary,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            tbNaziv.SetBinding(Label.TextProperty, "Naziv");

            var podatoci = new Label
            {
                FontSize = _fontSize,
                TextColor = ColorZALVERO.Primary,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            // MultiBinding fills the format from Ime and Prezime, so Ime "A" and Prezime "B" show
            // "(A B)".
            podatoci.SetBinding(Label.TextProperty, new MultiBinding { StringFormat = "({0} {1})", Bindings = { new Binding("Ime"), new Binding("Prezime") } });

            // Three Auto columns each size to their content: the caption, the name, then the full
            // name in parentheses.
            var gridNaziv = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                }
            };
            gridNaziv.Children.Add(naziv, 0, 0);
            gridNaziv.Children.Add(tbNaziv, 1, 0);
            gridNaziv.Children.Add(podatoci, 2, 0);

            var adresa = new Label
            {
                FontSize = _fontSize,
                TextColor = ColorZALVERO.Primary,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            adresa.SetBinding(Label.TextProperty, "UrlAdresa");

            var urlAdresa = new Label
            {
                Text = "URL:",
                FontSize = _fontSize,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorZALVERO.Primary
            };

            // An Auto column holds the caption and a Star column takes the remaining width, so a
            // long URL is cut at its tail.
            var gridAdresa = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                }
            };
            // Added without a position, the caption lands in row 0, column 0.
            gridAdresa.Children.Add(urlAdresa);
            gridAdresa.Children.Add(adresa, 1, 0);

            // A spacing of 2 separates the two lines, and 10 units of top and bottom padding
            // separate the rows.
            var stackLayout = new StackLayout
            {
                Spacing = 2,
                Padding = new Thickness(0, 10),
                Orientation = StackOrientation.Vertical,
                Children =
                 {
                     gridNaziv,
                     gridAdresa
                 }
            };
            MenuItem menuItem = new MenuItem()
            {
                Text = "KOPIRAJ",
                IsDestructive = false,
                IconImageSource = "content_copy"
            };
            // Binding to "." passes the row's whole binding context as the command parameter.
            menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(menuItem);
            // The parameter is cast to Profil, so a binding context of another type makes the cast
            // throw when the action is clicked.
            menuItem.Clicked += (sender, e) => { ProfilPage.ContextParam((Models.Db.Profil)((MenuItem)sender).CommandParameter, "copy"); };

            // IsDestructive marks this as a deleting action, and on iOS it is shown in red.
            MenuItem menuItem1 = new MenuItem()
            {
                Text = "OBRIŠI",
                IsDestructive = true,
                IconImageSource = "delete"
            };
            menuItem1.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(menuItem1);
            // Follows the same path as the copy action, with "delete" as the action key.
            menuItem1.Clicked += (sender, e) => { ProfilPage.ContextParam((Models.Db.Profil)((MenuItem)sender).CommandParameter, "delete"); };

            View = stackLayout;
        }
    }
}
