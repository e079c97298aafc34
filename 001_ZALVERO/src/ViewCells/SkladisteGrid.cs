/*
 * Lays out one item as a three-column grid with Sifra in bold, then Naziv and Adresa across the
 * top row. A one-unit line in the primary color spans all three columns underneath as a separator.
 * As a Grid rather than a cell, its bindings resolve against whatever binding context its host
 * gives it.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewCells
{
    [Preserve(AllMembers = true)]
    public class SkladisteGrid : Grid
    {
        public SkladisteGrid()
        {
            // The second row is fixed at 1 unit, matching the BoxView's HeightRequest, so the
            // separator stays one unit tall.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1) }
            };

            // Sifra and Adresa take their natural width in the Auto columns, and Naziv's star
            // column gets whatever width remains after them.
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
            };

            Label sifra = new Label
            {
                TextColor = ColorZALVERO.Primary,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            sifra.SetBinding(Label.TextProperty, "Sifra");
            Children.Add(sifra, 0, 0);

            Label naziv = new Label
            {
                TextColor = ColorZALVERO.Primary,
                FontSize = 14,
            };
            naziv.SetBinding(Label.TextProperty, "Naziv");
            Children.Add(naziv, 1, 0);

            Label adresa = new Label
            {
                TextColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
            };
            adresa.SetBinding(Label.TextProperty, "Adresa");
            Children.Add(adresa, 2, 0);

            BoxView line = new BoxView
            {
                BackgroundColor = ColorZALVERO.Primary,
                HeightRequest = 1
            };
            // The line goes in row 1 under the labels; without the span below it would only cover
            // the Sifra column.
            Children.Add(line, 0, 1);
            SetColumnSpan(line, 3);

            // Padding is applied around the whole grid, including the separator line.
            Padding = new Thickness(10);
        }
    }
}
