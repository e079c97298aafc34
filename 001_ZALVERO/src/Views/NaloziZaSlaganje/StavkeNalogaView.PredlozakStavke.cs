/*
 * Builds, in code, the visual layout for one item of the page and binds each control by property
 * name to whatever object becomes its binding context. The layout is a vertical stack of grids: a
 * header with number, name and a button, a quantity row with an editable amount, code and barcode
 * rows, two optional extra-name rows, an extra-codes link, an info line and a separator. Touch and
 * focus events go to handler methods of this same partial page class. Several controls bind their
 * CommandParameter to ".", which hands the handler the item object the row shows. The info line is
 * the one control that reads a page-level flag instead of an item property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZALVERO.Views.NaloziZaSlaganje
{
    public partial class StavkeNalogaView : ContentPage
    {
        /// <summary>
        /// Every call creates a new set of controls and returns their root stack. No BindingContext
        /// is set here, so all the item-level bindings resolve against whatever context the caller
        /// later assigns to the returned view.
        /// </summary>
        private View LoadStavkaTemplate()
        {
            // These two fixed colours are shared by most labels, borders and the separator below,
            // so changing them restyles the whole row at once.
            Color primaryColor = Color.FromHex("#446E9B");
            Color dimTextColor = Color.FromHex("#444444");

            // The converter is looked up in the page's own resources first and in the application
            // resources only if that fails. If neither has the key, or the entry is not an
            // IValueConverter, stringDashConverter ends up null. The bindings that use it then
            // just format the raw value.
            object converter;
            if (!Resources.TryGetValue("StringDashConverter", out converter))
                Application.Current.Resources.TryGetValue("StringDashConverter", out converter);
            IValueConverter stringDashConverter = converter as IValueConverter;

            var content = new StackLayout();
            // Binding the root background lets each item object recolour its entire row through
            // its HighlightColor property.
            content.SetBinding(VisualElement.BackgroundColorProperty, "HighlightColor");

            // Row 0 is a 5-unit top spacer and row 1 holds the content. The outer 10-unit columns
            // act as side margins, and the 110-unit column fixes the button width so it lines up
            // with the 110-wide quantity box further down.
            var headerGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = 5 },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 10 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = 110 },
                    new ColumnDefinition { Width = 10 }
                }
            };

            //RedniBroj
            var redniBrojLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = primaryColor
            };
            // The label text comes from the item's GetRedniBroj member, shown bold in the primary
            // colour.
            redniBrojLabel.SetBinding(Label.TextProperty, "GetRedniBroj");
            // Grid.Children.Add takes column before row, so (1, 1) is the auto-width column on the
            // content row, below the spacer.
            headerGrid.Children.Add(redniBrojLabel, 1, 1);

            var nazivLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = primaryColor
            };
            // The name fills the star column, so it takes all width left between the number and
            // the button.
            nazivLabel.SetBinding(Label.TextProperty, "Naziv");
            headerGrid.Children.Add(nazivLabel, 2, 1);

            var serijskiLotButton = new Button
            {
                StyleId = "serijskiLotButton",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 4,
                HeightRequest = 32,
                TextColor = Color.White,
                FontSize = 12
            };
            // Both the button text and its background colour come from the item, so its look is
            // driven by item state rather than by fixed styling.
            serijskiLotButton.SetBinding(Button.TextProperty, "SerijskiLotButtonText");
            serijskiLotButton.SetBinding(VisualElement.BackgroundColorProperty, "SerijskiLotColor");
            // A Clicked handler is used instead of a Command. The CommandParameter bound to "."
            // (the item itself) therefore reaches the handler only through the sending button.
            serijskiLotButton.Clicked += SerijskiLotButton_Clicked;
            serijskiLotButton.SetBinding(Button.CommandParameterProperty, ".");
            headerGrid.Children.Add(serijskiLotButton, 3, 1);

            content.Children.Add(headerGrid);

            // Two auto-height rows stack the requested and available amounts in column 1, while
            // the star column 2 holds the entry area spanning both rows.
            var kolicinaGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 10 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = 10 }
                }
            };

            //TrazenaKolicina
            var trazenaKolicinaLabel = new Label
            {
                TextColor = primaryColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            // The format shows grouping, two fixed decimals and an optional third. For example,
            // 1234.5 becomes "Traženo: 1,234.50" and 2.125 becomes "Traženo: 2.125" under an
            // English culture; the separators follow the current culture.
            trazenaKolicinaLabel.SetBinding(Label.TextProperty, new Binding("TrazenaKolicina", stringFormat: "Traženo: {0:#,##0.00#}"));
            var trazenaKolicinaTap = new TapGestureRecognizer();
            trazenaKolicinaTap.Tapped += TrazenaKolicina_Tapped;
            // The tap recognizer carries the item as its CommandParameter, so
            // TrazenaKolicina_Tapped can tell which row's requested amount was tapped.
            trazenaKolicinaTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            trazenaKolicinaLabel.GestureRecognizers.Add(trazenaKolicinaTap);
            kolicinaGrid.Children.Add(trazenaKolicinaLabel, 1, 0);

            var zalihaLabel = new Label
            {
                TextColor = primaryColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12
            };
            // Same number format as the requested amount, at a smaller size, placed on row 1
            // directly under it.
            zalihaLabel.SetBinding(Label.TextProperty, new Binding("Zaliha", stringFormat: "Dostupno: {0:#,##0.00#}"));
            kolicinaGrid.Children.Add(zalihaLabel, 1, 1);

            var slozenoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // With size 12 and corner radius 6 the box draws as a circle. EndAndExpand lets it
            // take the spare width of the horizontal stack, pushing it and the following label and
            // entry toward the right edge.
            var statusBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 12,
                WidthRequest = 12,
                CornerRadius = 6
            };
            statusBox.SetBinding(BoxView.ColorProperty, "StatusColor");
            slozenoLayout.Children.Add(statusBox);

            // Static caption; TailTruncation keeps it to one line if the remaining space gets
            // narrow.
            slozenoLayout.Children.Add(new Label
            {
                Text = "Složeno:",
                TextColor = primaryColor,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            });

            // Keyboard.Numeric only chooses the on-screen keyboard, and Text remains a string. Any
            // conversion to the item property's type is done by the binding.
            var slozenaKolicinaEntry = new Entry
            {
                StyleId = "slozenaKolicinaEntry",
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = primaryColor,
                BackgroundColor = Color.White,
                Keyboard = Keyboard.Numeric
            };
            // Entry.Text binds two-way by default, so what the user types is written back to the
            // item's SlozenaKolicina.
            slozenaKolicinaEntry.SetBinding(Entry.TextProperty, "SlozenaKolicina");
            // Focus changes go to page handlers, letting the page react when editing of a row's
            // quantity begins and ends.
            slozenaKolicinaEntry.Unfocused += slozenaKolicinaEntry_Unfocused;
            slozenaKolicinaEntry.Focused += slozenaKolicinaEntry_Focused;

            // The frame with 1-unit padding and a primary-colour border draws a thin outline
            // around the white entry. Its 110 width matches the header button column.
            slozenoLayout.Children.Add(new Frame
            {
                BorderColor = primaryColor,
                CornerRadius = 6f,
                BackgroundColor = Color.White,
                Padding = new Thickness(1),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 110,
                Content = slozenaKolicinaEntry
            });

            // Spanning both rows keeps the entry area vertically centred beside the requested and
            // available lines instead of sitting beside only the first.
            Grid.SetRowSpan(slozenoLayout, 2);
            kolicinaGrid.Children.Add(slozenoLayout, 2, 0);

            content.Children.Add(kolicinaGrid);

            // The code line and the next line both use a 15-unit horizontal padding and an auto
            // plus star column pair. One value sits at the left and one is pushed to the right.
            var sifraGrid = new Grid
            {
                Padding = new Thickness(15, 0),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            var sifraLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The converter runs on the raw Sifra value first, and its result is what fills {0} in
            // the format.
            sifraLabel.SetBinding(Label.TextProperty, new Binding("Sifra", converter: stringDashConverter, stringFormat: "Šifra: {0}"));
            sifraGrid.Children.Add(sifraLabel, 0, 0);

            var katBrojLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // EndAndExpand in the star column right-aligns the catalogue number opposite the code.
            katBrojLabel.SetBinding(Label.TextProperty, new Binding("KatBroj", converter: stringDashConverter, stringFormat: "Kat.Br.: {0}"));
            sifraGrid.Children.Add(katBrojLabel, 1, 0);

            content.Children.Add(sifraGrid);

            var barkodGrid = new Grid
            {
                Padding = new Thickness(15, 0),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            var barkodLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Same converter-then-format path as the code line; the barcode sits on the left of
            // this row.
            barkodLabel.SetBinding(Label.TextProperty, new Binding("Barkod", converter: stringDashConverter, stringFormat: "Barkod: {0}"));
            barkodGrid.Children.Add(barkodLabel, 0, 0);

            var skladisnoMjestoLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The storage location is right-aligned opposite the barcode, as the catalogue number
            // is on the row above.
            skladisnoMjestoLabel.SetBinding(Label.TextProperty, new Binding("SkladisnoMjesto", converter: stringDashConverter, stringFormat: "Skl.Mj.: {0}"));
            barkodGrid.Children.Add(skladisnoMjestoLabel, 1, 0);

            content.Children.Add(barkodGrid);

            var naziv1Grid = new Grid
            {
                Padding = new Thickness(15, 0, 5, 0),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Hiding the whole grid when IsNaziv1NotEmpty is false removes the row entirely
            // instead of leaving an empty labelled line.
            naziv1Grid.SetBinding(VisualElement.IsVisibleProperty, "IsNaziv1NotEmpty");

            naziv1Grid.Children.Add(new Label
            {
                Text = "2. naziv:",
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor
            }, 0, 0);

            var naziv1Label = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor
            };
            // The value label sits in the star column next to its fixed caption.
            naziv1Label.SetBinding(Label.TextProperty, "Naziv1");
            naziv1Grid.Children.Add(naziv1Label, 1, 0);

            content.Children.Add(naziv1Grid);

            var naziv2Grid = new Grid
            {
                Padding = new Thickness(15, 0, 5, 0),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Same visibility rule as the previous grid, driven by IsNaziv2NotEmpty.
            naziv2Grid.SetBinding(VisualElement.IsVisibleProperty, "IsNaziv2NotEmpty");

            naziv2Grid.Children.Add(new Label
            {
                Text = "3. naziv:",
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor
            }, 0, 0);

            var naziv2Label = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                TextColor = dimTextColor
            };
            // Bound without converter or format, so the raw Naziv2 value is shown as is.
            naziv2Label.SetBinding(Label.TextProperty, "Naziv2");
            naziv2Grid.Children.Add(naziv2Label, 1, 0);

            content.Children.Add(naziv2Grid);

            var dodatneSifreGrid = new Grid
            {
                Padding = new Thickness(15, 0, 15, 0),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var dodatneSifreLabel = new Label
            {
                Text = "Dodatne šifre",
                TextColor = primaryColor,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(0, 2),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The link is shown only when the item reports DodatneSifreAny, so rows without extra
            // codes show no dead link.
            dodatneSifreLabel.SetBinding(VisualElement.IsVisibleProperty, "DodatneSifreAny");
            var dodatneSifreTap = new TapGestureRecognizer();
            dodatneSifreTap.Tapped += DodatneSifre_Clicked;
            // As with the other tap targets, the item itself is passed along so
            // DodatneSifre_Clicked knows which row's codes to show.
            dodatneSifreTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            dodatneSifreLabel.GestureRecognizers.Add(dodatneSifreTap);
            dodatneSifreGrid.Children.Add(dodatneSifreLabel, 0, 0);

            content.Children.Add(dodatneSifreGrid);

            //PrikazNalogInfo
            var nalogInfoLabel = new Label
            {
                Padding = new Thickness(15, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.Black
            };
            // The "{0}" format only turns the NalogInfo value into its string form.
            nalogInfoLabel.SetBinding(Label.TextProperty, new Binding("NalogInfo", stringFormat: "{0}"));
            // This binding's source is the page element body, not the item, so its visibility
            // follows the page-level SamoStavke flag for every row alike. The path begins at
            // BindingContext, so the label also updates when body's context is replaced.
            nalogInfoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.SamoStavke", source: body));
            content.Children.Add(nalogInfoLabel);

            //footer separator
            content.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = primaryColor,
                VerticalOptions = LayoutOptions.End
            });

            // The caller gets the root stack; every control built above lives inside it and
            // nowhere else.
            return content;
        }
    }
}
