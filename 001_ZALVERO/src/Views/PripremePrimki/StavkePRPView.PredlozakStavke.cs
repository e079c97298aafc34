/*
 * Builds the item template for stavkeCollectionView in code rather than XAML. Each item becomes a
 * vertical stack of rows: a header with RedniBroj, Naziv and a serial/lot button; a row with the
 * KolicinaVezDok text and an editable Kolicina entry; two rows of code labels; a delete link; and
 * a divider line. Every control binds to the item that the collection view assigns as the
 * BindingContext. Click and tap events go to handlers on this page, while the entry's unfocus and
 * the delete tap reach UpdateCommand and DeleteCommand on the collection view's own
 * BindingContext. The template only affects items once BuildListSelector has assigned it.
 */
using Xamarin.Forms;
using ZALVERO.Behaviors;


namespace ZALVERO.Views.PripremePrimki
{
    public partial class StavkePRPView : ContentPage
    {
        /// <summary>
        /// Replaces the collection view's ItemTemplate, so calling it again discards the previous
        /// template for items realised afterwards.
        /// </summary>
        public void BuildListSelector()
        {
            // Xamarin.Forms calls this factory each time it needs a new item view, so every label,
            // gesture recognizer and behavior below is created fresh for that item.
            stavkeCollectionView.ItemTemplate = new DataTemplate(() =>
            {
                // Looks in the page's resources first and falls back to the application's
                // resources. The indexer throws if neither dictionary has the key. The one
                // converter instance is shared by the Sifra, KatBroj and Barkod labels.
                var stringDashConverter = (IValueConverter)(Resources.TryGetValue("StringDashConverter", out var converter)
                    ? converter
                    : Application.Current.Resources["StringDashConverter"]);

                var redniBrojLabel = new Label()
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("446E9B"),
                    Margin = new Thickness(0,0,5,0),
                    VerticalOptions = LayoutOptions.Center
                };
                // A binding with no Source resolves against the item's BindingContext, so
                // RedniBroj and the other paths here are properties of the item.
                redniBrojLabel.SetBinding(Label.TextProperty, new Binding { Path = "RedniBroj" });

                var nazivLabel = new Label()
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("446E9B"),
                    VerticalOptions = LayoutOptions.Center
                };
                nazivLabel.SetBinding(Label.TextProperty, new Binding { Path = "Naziv" });

                var serijskiLotButton = new Button
                {
                    StyleId="serijskiLotButton",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 4,
                    HeightRequest = 32,
                    FontSize = 12,
                    TextColor = Color.White,
                };
                // Both the text and the background colour come from the item, so the button's look
                // changes with that item's serial/lot values rather than being fixed here.
                serijskiLotButton.SetBinding(Button.TextProperty, new Binding { Path = "SerijskiLotButtonText" });
                serijskiLotButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding { Path = "SerijskiLotColor" });
                // The click is wired as an event to a page method, not as a Command. The
                // CommandParameter binding below is what links the button to its item.
                serijskiLotButton.Clicked += serijskiLotButton_Clicked;
                // Path "." binds the whole item as the parameter, so the row's item can be reached
                // from the button itself.
                serijskiLotButton.SetBinding(Button.CommandParameterProperty, new Binding { Path = "." });

                // Row 0 is a 5-unit spacer and row 1 holds the content. The columns are a 10-unit
                // margin, an auto column for the ordinal, a star column for the name, a fixed 110
                // for the button and another 10-unit margin. Each child tuple reads (view, column,
                // row), so the ordinal goes in column 1, row 1.
                var Container = new Grid()
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition() { Height = new GridLength(5) },
                        new RowDefinition() { Height = GridLength.Auto },
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition() { Width = new GridLength(10) },
                        new ColumnDefinition() { Width = GridLength.Auto },
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(110, GridUnitType.Absolute) },
                        new ColumnDefinition() { Width = new GridLength(10) }
                    },
                    Children = {
                        { redniBrojLabel, 1, 1 },
                        { nazivLabel, 2, 1 },
                        { serijskiLotButton, 3, 1 }
                    }
                };

                // Tapping the ordered-quantity label calls NarucenaKolicina_Tapped, with the item
                // bound as the recognizer's parameter.
                var narucenaKolicinaTap = new TapGestureRecognizer();
                narucenaKolicinaTap.Tapped += NarucenaKolicina_Tapped;
                narucenaKolicinaTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });

                var narucenoLabel = new Label()
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("333333"),
                    Padding = new Thickness(0,12,0,11),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    GestureRecognizers = { narucenaKolicinaTap },
                };
                // The format keeps two to three decimals and groups thousands. For example, 1234.5
                // shows as "Naručeno: 1,234.50" and 2.1234 as "Naručeno: 2.123", with separators
                // following the current culture.
                narucenoLabel.SetBinding(Label.TextProperty, new Binding { StringFormat = "Naručeno: {0:#,##0.00#}", Path = "KolicinaVezDok" });

                // The behavior is tied to the entry's Unfocused event, so the update fires when
                // editing ends rather than on each keystroke.
                var updateBehavior = new EventToCommandBehavior
                {
                    EventName = "Unfocused"
                };
                // Inside the template the BindingContext is the item, so the command is reached
                // through stavkeCollectionView. Its BindingContext.UpdateCommand is the page-level
                // command shared by all items.
                updateBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding
                {
                    Source = stavkeCollectionView,
                    Path = "BindingContext.UpdateCommand"
                });
                // Passes the edited item itself to UpdateCommand so the command knows which row
                // changed.
                updateBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding { Path = "." });

                var slozenaKolicinaEntry = new Entry
                {
                    StyleId = "slozenaKolicinaEntry",
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("446E9B"),
                    BackgroundColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.End,
                    Keyboard = Keyboard.Numeric,
                    Behaviors = { updateBehavior }
                };
                // Entry.Text binds two-way by default, so what the user types flows back into the
                // item's Kolicina before the Unfocused behavior runs.
                slozenaKolicinaEntry.SetBinding(Entry.TextProperty, new Binding { Path = "Kolicina" });

                var sifraLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Italic,
                    TextColor = Color.FromHex("444444"),
                    HorizontalOptions  = LayoutOptions.StartAndExpand,
                };
                // The Sifra value goes through StringDashConverter before StringFormat wraps it in
                // the "Šifra: " prefix. KatBroj and Barkod below follow the same order.
                sifraLabel.SetBinding(Label.TextProperty, new Binding
                {
                    Converter = stringDashConverter,
                    StringFormat = "Šifra: {0}",
                    Path = "Sifra"
                });

                var katBrojLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Italic,
                    TextColor = Color.FromHex("444444"),
                    HorizontalOptions  = LayoutOptions.EndAndExpand,
                };
                katBrojLabel.SetBinding(Label.TextProperty, new Binding
                {
                    Converter = stringDashConverter,
                    StringFormat = "Kataloški: {0}",
                    Path = "KatBroj"
                });

                var barkodLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Italic,
                    TextColor = Color.FromHex("444444"),
                    HorizontalOptions  = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                barkodLabel.SetBinding(Label.TextProperty, new Binding
                {
                    Converter = stringDashConverter,
                    StringFormat = "Barkod: {0}",
                    Path = "Barkod"
                });

                // Tapping "Dodatne šifre" calls DodatneSifre_Clicked with the item as parameter.
                var dodatneSifreTap = new TapGestureRecognizer();
                dodatneSifreTap.Tapped += DodatneSifre_Clicked;
                dodatneSifreTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });

                var dodatneSifreLabel = new Label
                {
                    Text = "Dodatne šifre",
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("446E9B"),
                    Padding = new Thickness(0, 2),
                    HorizontalOptions  = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    GestureRecognizers = { dodatneSifreTap }
                };
                // The link only appears when the item's DodatneSifreAny is true.
                dodatneSifreLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "DodatneSifreAny" });

                var obrisiTap = new TapGestureRecognizer();
                // Delete goes through a Command rather than an event handler. As with
                // UpdateCommand, it is read from the collection view's BindingContext because the
                // template's own context is the item.
                obrisiTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = stavkeCollectionView, Path = "BindingContext.DeleteCommand" });
                obrisiTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });

                var obrisiLabel = new Label
                {
                    Text = "Obriši stavku",
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("DC0000"),
                    Padding = new Thickness(15,5,15,10),
                    HorizontalOptions  = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    GestureRecognizers = { obrisiTap },
                };
                // The delete link is visible only while the item's IsNew is true.
                obrisiLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsNew" });

                // Children stack top to bottom in this order: header grid, quantity row,
                // Sifra/KatBroj row, Barkod/Dodatne šifre row, delete link, and a 1-unit divider
                // line.
                var stavka = new StackLayout
                {
                    Children =
                    {
                        Container,
                        new Grid()
                        {
                            RowDefinitions = new RowDefinitionCollection
                            {
                                new RowDefinition() { Height = GridLength.Auto },
                            },
                            ColumnDefinitions = new ColumnDefinitionCollection
                            {
                                new ColumnDefinition() { Width = new GridLength(10) },
                                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition() { Width = GridLength.Auto },
                                new ColumnDefinition() { Width = new GridLength(10) }
                            },
                            Children = {
                                { narucenoLabel, 1, 0 },
                                {
                                    new StackLayout()
                                    {
                                        // This horizontal stack sits in the auto-width column 2
                                        // and pairs the "Zaprimljeno:" caption with the framed
                                        // entry. Its 110 width matches the serial/lot button
                                        // column in the header grid.
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                        Children = {
                                            new Label()
                                            {
                                                // The caption is plain static text with no binding.
                                                // Only the entry next to it edits Kolicina.
                                                Text = "Zaprimljeno:",
                                                TextColor = Color.FromHex("333333"),
                                                HorizontalOptions = LayoutOptions.End,
                                                VerticalOptions = LayoutOptions.Center,
                                                FontAttributes = FontAttributes.Bold,
                                                FontSize = 12,
                                            },
                                            new Frame()
                                            {
                                                BorderColor = Color.FromHex("446E9B"),
                                                CornerRadius = 6,
                                                BackgroundColor = Color.White,
                                                Padding = new Thickness(1),
                                                HasShadow = false,
                                                HorizontalOptions = LayoutOptions.End,
                                                VerticalOptions = LayoutOptions.Center,
                                                WidthRequest = 110,
                                                Content = slozenaKolicinaEntry
                                            }
                                        }
                                    },
                                    2, 0
                                },
                            }
                        },
                        new Grid()
                        {
                            Padding = new Thickness(15,0),
                            RowDefinitions =
                            {
                                new RowDefinition() { Height = GridLength.Auto }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition() { Width = GridLength.Auto },
                                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                            },
                            Children =
                            {
                                { sifraLabel, 0, 0 },
                                { katBrojLabel, 1, 0 }
                            }
                        },
                        new Grid()
                        {
                            Padding = new Thickness(15,0),
                            RowDefinitions =
                            {
                                new RowDefinition() { Height = GridLength.Auto }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition() { Width = GridLength.Auto },
                                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                            },
                            Children =
                            {
                                { barkodLabel, 0, 0 },
                                { dodatneSifreLabel, 1, 0 }
                            }
                        },
                        obrisiLabel,
                        new BoxView
                        {
                            HeightRequest = 1,
                            BackgroundColor = Color.FromHex("446E9B"),
                            VerticalOptions = LayoutOptions.End,
                        }
                    }
                };
                // The whole item's background binds to HighlightColor, so a change to that value
                // on the item recolours the entire row.
                stavka.SetBinding(VisualElement.BackgroundColorProperty, new Binding { Path = "HighlightColor" });

                // The returned stack becomes the root view of one item in the collection view.
                return stavka;
            });
        }
    }
}
