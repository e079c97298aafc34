/*
 * Builds a white, padded list row that shows the bound item's Sifra in bold above its Naziv, both
 * in the primary color at size 14. The vertical naziviLayout is wrapped in a horizontal
 * StartAndExpand stack inside the outer layout, and the result becomes the cell's View; this cell
 * defines no context actions.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewCells
{
    [Preserve(AllMembers = true)]
    internal class SkladisteCell : ViewCell
    {
        public SkladisteCell()
        {
            Label sifra = new Label
            {
                TextColor = ColorZALVERO.Primary,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            sifra.SetBinding(Label.TextProperty, "Sifra");

            Label naziv = new Label
            {
                TextColor = ColorZALVERO.Primary,
                FontSize = 14,
            };
            naziv.SetBinding(Label.TextProperty, "Naziv");

            // Vertical orientation stacks Sifra directly above Naziv.
            StackLayout naziviLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    sifra,
                    naziv
                }
            };

            // The single number 15 converts to a uniform Thickness, padding all four sides
            // equally.
            StackLayout view = new StackLayout
            {
                BackgroundColor = Color.FromHex("fff"),
                Padding = 15,
                Children =
                {
                    new StackLayout
                    {
                        // The horizontal wrapper holds only naziviLayout; StartAndExpand keeps it
                        // left-aligned while taking the spare width.
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Children =
                        {
                            naziviLayout
                        }
                    },
                },
            };

            View = view;
        }
    }
}
