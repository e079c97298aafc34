/*
 * Static factory of Xamarin.Forms views for pages built in code: busy overlays, column headers,
 * label rows, footers, menu and quantity buttons, lines and framed buttons, plus one navigation
 * helper. Every builder creates a new view tree on each call and returns it, so callers own the
 * result and must add it to their layout. The page-bound ObradaAI overlay shows itself whenever
 * that page's IsBusy is true, and SetAIText swaps in a fresh overlay of that kind to change the
 * waiting text. Colours come from ColorZALVERO.Primary or from hex strings passed in by the
 * caller.
 */
using ZALVERO.Interfaces;
using ZALVERO.Shared.Constants;
using ZALVERO.Views;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Helpers
{
    /// <summary>
    /// Preserve with AllMembers keeps the Xamarin linker from stripping members that are only
    /// reached by reflection or binding.
    /// </summary>
    [Preserve(AllMembers = true)]
    public static class ViewHelper
    {
        public static double DeviceHeightPx
        {
            // Divides the pixel height by the screen density, so the result is in
            // device-independent units. For example, 1920 pixels at density 3 gives 640.
            get { return Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density; }
        }

        /// <summary>
        /// Builds a full-screen dimming overlay with a spinner and text. Its visibility is bound to
        /// the IsBusy property of the given page, so setting page.IsBusy shows or hides it without
        /// any other call.
        /// </summary>
        public static AbsoluteLayout ObradaAI(string labelText, Page ekran, string textColor = "446e9b", string background = "fff")
        {
            ActivityIndicator ai = new ActivityIndicator { Color = Color.FromHex(textColor), IsRunning = true, VerticalOptions = LayoutOptions.Center };
            Label text = new Label { Text = labelText, TextColor = Color.FromHex(textColor), VerticalOptions = LayoutOptions.Center };

            StackLayout frame = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(30, 25),
                Padding = new Thickness(40, App.IsiOS ? 40 : 20),
                BackgroundColor = Color.FromHex(background),
                Children = { ai, text }
            };

            // IsVisible starts false, so the overlay stays hidden until the binding reads IsBusy
            // from ekran.
            AbsoluteLayout abLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.3),
                IsVisible = false,
                BindingContext = ekran
            };
            abLayout.SetBinding(AbsoluteLayout.IsVisibleProperty, "IsBusy");
            // A rectangle of (0,0,1,1) with AbsoluteLayoutFlags.All is proportional, so the frame
            // spans the whole overlay.
            abLayout.Children.Add(frame, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            return abLayout;
        }

        /// <summary>
        /// Variant with no page binding: it returns only the centred spinner box, and the caller
        /// controls its visibility.
        /// </summary>
        public static StackLayout ObradaAI(string labelText, string textColor = "446e9b", string background = "fff")
        {
            ActivityIndicator ai = new ActivityIndicator { Color = Color.FromHex(textColor), IsRunning = true, VerticalOptions = LayoutOptions.Center };
            Label text = new Label { Text = labelText, TextColor = Color.FromHex(textColor), VerticalOptions = LayoutOptions.Center };

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = App.IsiOS ? new Thickness(60, 40) : new Thickness(40, 20),
                BackgroundColor = Color.FromHex(background),
                Children = { ai, text }
            };

            return stack;
        }

        /// <summary>
        /// Returns a 2-unit primary-colour rule with a bold label directly beneath it, used as a
        /// section heading.
        /// </summary>
        public static StackLayout TopBreakLine(string text, double fontSize = 14)
        {
            var line = new BoxView { HeightRequest = 2, BackgroundColor = ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.FillAndExpand };
            var text1 = new Label() { Text = text, FontSize = fontSize, TextColor = ColorZALVERO.Primary, FontAttributes = FontAttributes.Bold };

            return new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = { line, text1 },
                Padding = new Thickness(0, 5),
                BackgroundColor = Color.Transparent
            };

        }

        /// <summary>
        /// Puts two labels on one row: a bold left label and a right-aligned label. The left column
        /// is Star and the right one is Auto, so the right text keeps its full width. A long left
        /// text is cut off with an ellipsis instead of pushing the right label away. hMargin and
        /// vMargin become the grid's padding, not its margin.
        /// </summary>
        public static Grid DosLabelos(string text1, string text2, string color1, string color2, int hMargin, int vMargin, double fontSize1 = 15, double fontSize2 = 15)
        {
            var lablel1 = new Label { Text = text1, FontSize = fontSize1, TextColor = Color.FromHex(color1), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.TailTruncation };
            var lablel2 = new Label { Text = text2, FontSize = fontSize2, TextColor = Color.FromHex(color2), HorizontalOptions = LayoutOptions.EndAndExpand };

            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                Padding = new Thickness(hMargin, vMargin)
            };

            grid.Children.Add(lablel1, 0, 0);
            grid.Children.Add(lablel2, 1, 0);

            return grid;
        }

        #region Dijelovi stranice statusa legacy
        //------------------- Dijelovi stranice Status -------------------//
        public static Label RepeatDotLabel()
        {
            // The long run of dots is cut to whatever width is left, so it fills the gap between a
            // title and an amount like a leader line.
            return new Label
            {
                Text = "............................................................",
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };
        }

        public static Label IznosiTitleLabel()
        {
            return new Label
            {
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 14,
                MinimumWidthRequest = 150,
            };
        }

        public static Label IznosiLabel()
        {
            return new Label
            {
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 14,
                MinimumWidthRequest = 150,
            };
        }

        /// <summary>
        /// Builds one row per amount: the title, then a dot leader, then the amount. Titles and
        /// amounts are paired by index, so listaTitle needs at least as many entries as listaIznos,
        /// or the indexer throws. With an empty listaIznos the grid has no children.
        /// </summary>
        public static Grid GridIOSi(List<Label> listaIznos, List<Label> listaTitle)
        {
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(15, 2),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            for (int i = 0; i < listaIznos.Count; i++)
            {
                StackLayout stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { listaTitle[i], RepeatDotLabel(), listaIznos[i] }
                };
                grid.Children.Add(stack, 0, i);
            }

            return grid;
        }
        #endregion

        #region Dijelovi stranica proizvoda

        //------------------- Dijelovi stranice proizvoda -------------------//
        public static StackLayout NasloviKolonaHeader(string type)
        {
            // The two document types get different header layouts, chosen by comparing the string
            // with TypeOfDoc.NARUDZBA.
            bool isNarudzba = type == TypeOfDoc.NARUDZBA;

            var labelRB = new Label { Text = "#", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, TextColor = ColorZALVERO.Primary };

            if (isNarudzba)
            {
                // For NARUDZBA the "#" column gets a fixed width of 30, matching the rows that
                // include the stock column.
                labelRB.WidthRequest = 30;
            }

            // Outside NARUDZBA the article heading is indented 50 units to the right. For NARUDZBA
            // the plain 0 becomes a zero Thickness.
            var labelArtikl = new Label { Text = "Artikl ID", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = ColorZALVERO.Primary, Margin = isNarudzba ? 0 : new Thickness(50, 0, 0, 0) };
            var labelZaliha = new Label { Text = "Zaliha", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End, TextColor = ColorZALVERO.Primary, WidthRequest = 55, HorizontalTextAlignment = TextAlignment.End };
            var labelKolicina = new Label { Text = "Količina", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End, TextColor = ColorZALVERO.Primary, WidthRequest = 75, HorizontalTextAlignment = TextAlignment.End };

            StackLayout stacklayout = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Horizontal
            };

            stacklayout.Children.Add(labelRB);
            stacklayout.Children.Add(labelArtikl);

            // The stock ("Zaliha") heading is added only for NARUDZBA, so other types get three
            // headings instead of four.
            if (isNarudzba)
            {
                stacklayout.Children.Add(labelZaliha);
            }

            stacklayout.Children.Add(labelKolicina);

            return stacklayout;
        }

        /// <summary>
        /// Fixed three-column header: "#" is 50 wide, the article column takes the remaining width,
        /// and the quantity column sizes to its text.
        /// </summary>
        public static Grid HeaderDokumenta()
        {
            Label labelRB = CreateHeaderLabel("#");
            labelRB.WidthRequest = 50;
            Label labelArtikl = CreateHeaderLabel("Artikl ID");
            Label labelKolicina = CreateHeaderLabel("Količina");

            Grid gridHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Padding = new Thickness(15, 5, 15, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // Without a row and column, Add places labelRB in row 0, column 0.
            gridHeader.Children.Add(labelRB);
            gridHeader.Children.Add(labelArtikl, 1, 0);
            gridHeader.Children.Add(labelKolicina, 2, 0);
            return gridHeader;
        }

        /// <summary>
        /// Shared style for the header labels. With no argument, the text is the literal "NULL".
        /// </summary>
        private static Label CreateHeaderLabel(string text = "NULL")
        {
            return new Label { Text = text, FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = ColorZALVERO.Primary };
        }
        #endregion

        #region Glavni dijelovi stranica

        //------------------- Glavni dijelovi stranica -------------------//
        public static Grid MainFooter()
        {
            // Company name in the footer, white on the primary colour.
            var labelZALVERO = new Label { Text = "Example Solutions d.o.o.", BackgroundColor = ColorZALVERO.Primary, TextColor = Color.FromHex("fff"), FontSize = 14, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            // The version text comes from the platform implementation of IMessage, found through
            // DependencyService. Calling this before that implementation is registered fails.
            var labelVersion = new Label { Text = DependencyService.Get<IMessage>().VersionName(), BackgroundColor = ColorZALVERO.Primary, TextColor = Color.FromHex("fff"), VerticalOptions = LayoutOptions.Center, FontSize = 14, HorizontalOptions = LayoutOptions.End };


            Grid gridFooter = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = ColorZALVERO.Primary,
                VerticalOptions = LayoutOptions.End,
                Padding = App.IsiOS && App.ScreenSize > 800 ? new Thickness(10, 15, 10, 25) : new Thickness(10, 15),
            };
            gridFooter.Children.Add(labelZALVERO);
            gridFooter.Children.Add(labelVersion, 1, 0);

            return gridFooter;
        }

        /// <summary>
        /// Vraća menu item
        /// </summary>
        public static Button CreateBottomMenuButton(string iconName, string text)
        {
            // Icon above text with no gap; the small 9-point font suits a row of bottom-bar
            // buttons.
            return new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ImageSource = iconName,
                Text = text,
                TextColor = Color.FromHex("fff"),
                Padding = new Thickness(0, 10),
                FontSize = 9,
                BackgroundColor = ColorZALVERO.Primary,
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0)
            };
        }

        /// <summary>
        /// Vraća dugme za glavni menu
        /// </summary>
        public static Button CreateMainMenuButton(string iconName, string text, double fontSize = 15)
        {
            // Main menu tile: it fills its cell in both directions, with the icon on top, rounded
            // corners and a caller-chosen font size.
            return new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0),
                Text = text,
                Padding = new Thickness(0, 15),
                Margin = new Thickness(0, 0, 0, 0),
                TextColor = Color.FromHex("fff"),
                ImageSource = iconName,
                BackgroundColor = ColorZALVERO.Primary,
                CornerRadius = 5,
                FontSize = fontSize
            };
        }

        /// <summary>
        /// Vraća dugme za promjenu količine proizvoda
        /// </summary>
        public static Button CreateKolicinaButton(string text, Color color)
        {
            // Small fixed 50 by 25 grey button. The caller passes the symbol and its colour, for
            // example a plus or a minus.
            return new Button
            {
                Text = text,
                WidthRequest = 50,
                HeightRequest = 25,
                FontSize = 16,
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8),
                TextColor = color,
                CornerRadius = 5
            };
        }

        public static Button CreateChoiceButton(string text)
        {
            // Grey 100 by 50 button with primary-colour text, used for a choice between options.
            return new Button
            {
                Text = text,
                WidthRequest = 100,
                HeightRequest = 50,
                BackgroundColor = Color.FromRgb(0.8, 0.8, 0.8),
                TextColor = ColorZALVERO.Primary,
                FontSize = 16,
                CornerRadius = 5
            };
        }
        #endregion

        #region Pomoćni dijelovi stranica

        //------------------- Pomoćni dijelovi stranica -------------------//
        public static StackLayout CreateTransparentLayout()
        {
            // The container starts hidden, so the caller must set IsVisible to show it.
            return new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Padding = new Thickness(20, 30)
            };
        }

        /// <summary>
        /// Horizontal rule in the primary colour. The default margin is default(Thickness), which
        /// is zero on every side.
        /// </summary>
        public static BoxView CreateLine(int height = 1, Thickness margin = default)
        {
            return new BoxView
            {
                HeightRequest = height,
                BackgroundColor = ColorZALVERO.Primary,
                Margin = margin
            };
        }
        /// <summary>
        /// Pomoćna metoda za prelazak na novu stranicu te izbacuje prethodnu sa NavigationStack-a
        /// </summary>
        public static async Task PushAndPopPrevious(INavigation nav, Page newPage)
        {
            // Reads the current top page before pushing, because after PushAsync the last entry
            // would be newPage itself.
            var previousPage = nav.NavigationStack.LastOrDefault();

            // If the stack is empty, nothing is pushed at all and newPage is not shown.
            if (previousPage != null)
            {
                await nav.PushAsync(newPage);
                // Removing the old page after the push keeps the stack the same length. For
                // example, [A, B] becomes [A, B, C] and then [A, C], so Back from C returns to A.
                nav.RemovePage(previousPage);
            }
        }
        #endregion

        /// <summary>
        /// Vraća custom Frame Button
        /// </summary>
        public static Frame CustomFrameButton(string text, string textColor = "446e9b", string startIcon = "", string endIcon = "", IGestureRecognizer gesture = null)
        {
            // The icons are plain strings that convert implicitly to ImageSource.
            var iconStart = new Image { Source = startIcon, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            var textLabel = new Label
            {
                Text = text,
                TextColor = Color.FromHex(textColor),
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // EndAndExpand pushes the end icon to the right edge, after the label.
            var iconEnd = new Image { Source = endIcon, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 10),
                Children = { iconStart, textLabel, iconEnd }
            };
            // Flat white frame with no shadow, padding or margin, so it lines up edge to edge with
            // neighbouring rows.
            var frame = new Frame
            {
                HasShadow = false,
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Content = stack
            };

            // The gesture is optional. Without one, the frame looks like a button but does not
            // react to taps.
            if (gesture != null)
            {
                frame.GestureRecognizers.Add(gesture);
            }

            return frame;
        }
        /// <summary>
        /// Metoda za dinamički promjenu teksta uz ActivityIndicator
        /// </summary>
        public static void SetAIText(Page page, AbsoluteLayout layout, string text = "Molimo pričekajte...")
        {
            // Null, empty or whitespace text leaves the layout unchanged.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Assumes the overlay sits at index 1 of the layout. If there is more than one
                // child, that child is replaced; otherwise one is appended. For example, [content,
                // overlay] becomes [content, new overlay].
                if (layout.Children.Count > 1)
                {
                    layout.Children.RemoveAt(1);
                    // The replacement comes from the page-bound ObradaAI overload, so it still
                    // follows the page's IsBusy. It fills the layout through the proportional
                    // (0,0,1,1) rectangle and always uses the default blue text on white.
                    layout.Children.Add(ObradaAI(text, page, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                }
                else
                {
                    layout.Children.Add(ObradaAI(text, page, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                }
            }
        }
    }
}
