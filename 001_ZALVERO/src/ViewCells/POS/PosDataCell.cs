/*
 * Builds the standard list row for a Stavke item. The top line shows Index, Ident and Kolicina in
 * the Primary color, followed by a Naziv line and a grid of Zaliha, MP cijena and MP iznos in the
 * Info color, stacked with 3 units of spacing. Values come from runtime binding paths on the row's
 * BindingContext with no converter or StringFormat, so any formatting must already be in the bound
 * properties. The "Obriši" context action calls PosDetailPage.ContextParam with the item and
 * "delete", matching POSDangerCell.
 */
using ZALVERO.Pages.POS;
using ZALVERO.Models.Db;
using ZALVERO.Shared.Constants;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using PosDetailPage = ZALVERO.Pages.POS.PosDetailPage;

namespace ZALVERO.ViewCells.POS
{
    [Preserve(AllMembers = true)]
    public class POSDataCell : ViewCell
    {
        /// <summary>
        /// Primary colors the top line; Info colors the Naziv and price lines.
        /// </summary>
        readonly Color TextColor1 = ColorZALVERO.Primary;
        readonly Color TextColor2 = ColorZALVERO.Info;

        // Dobari ovo za razlicite velicine labela
        readonly int _mainFontSize = 15;
        /// <summary>
        /// These sizes apply to the captions and some of the values; the Zaliha and MP cijena
        /// values use a literal 14 instead, so changing these fields does not resize them.
        /// </summary>
        readonly int _nazivFontSize = 13;
        readonly int _infoFontSize = 13;

        public POSDataCell()
        {
            // WidthRequest 50 sizes the Auto Index column, so Ident starts at the same offset in
            // each row as long as the Index text fits.
            Label countLabel = new Label()
            {
                TextColor = TextColor1,
                FontSize = _mainFontSize,
                WidthRequest = 50
            };

            countLabel.SetBinding(Label.TextProperty, "Index");


            Label docLabel = new Label()
            {
                TextColor = TextColor1,
                FontSize = _mainFontSize
            };

            docLabel.SetBinding(Label.TextProperty, "Ident");



            Label qtyLabel = new Label()
            {
                TextColor = TextColor1,
                FontSize = _mainFontSize
            };

            qtyLabel.SetBinding(Label.TextProperty, "Kolicina");


            // The Star middle column takes the remaining width, which places Kolicina at the right
            // edge.
            Grid EntryGrid = new Grid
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
                }
            };

            EntryGrid.Children.Add(countLabel);
            EntryGrid.Children.Add(docLabel, 1, 0);
            EntryGrid.Children.Add(qtyLabel, 2, 0);

            // The caption sits in an Auto column and the Naziv value in a Star column, so long
            // names use the rest of the row width.
            Grid descriptionGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };


            Label nameLabel2 = new Label()
            {
                Text = "Naziv:",
                TextColor = TextColor2,
                FontSize = _nazivFontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start
            };

            Label nameLabel = new Label()
            {
                TextColor = TextColor2,
                FontSize = _nazivFontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            nameLabel.SetBinding(Label.TextProperty, "Naziv");

            descriptionGrid.Children.Add(nameLabel2);
            descriptionGrid.Children.Add(nameLabel, 1, 0);


            // This is a two-row, four-column grid. Row 0 holds Zaliha in columns 0–1 and MP cijena
            // in 2–3, while row 1 fills only columns 2–3 with MP iznos, directly under MP cijena.
            // The Star column 1 pushes both price pairs to the right.
            Grid grid = new Grid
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
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label zaliha2 = new Label()
            {
                Text = "Zaliha:",
                TextColor = TextColor2,
                FontSize = _infoFontSize,
                FontAttributes = FontAttributes.Bold
            };

            Label zaliha = new Label()
            {
                TextColor = TextColor2,
                FontSize = 14
            };

            zaliha.SetBinding(Label.TextProperty, "Zaliha");

            grid.Children.Add(zaliha2, 0, 0);
            grid.Children.Add(zaliha, 1, 0);

            Label MPCijena2 = new Label()
            {
                Text = "MP cijena:",
                TextColor = TextColor2,
                FontSize = _infoFontSize,
                FontAttributes = FontAttributes.Bold
            };

            // End alignment right-aligns the price inside its Auto column 3, which is as wide as
            // the wider of the two prices, so it lines up with MP iznos beneath.
            Label MPCijena = new Label() { 
                 TextColor = TextColor2,
                FontSize = 14,
                HorizontalOptions =  LayoutOptions.End
            };

            MPCijena.SetBinding(Label.TextProperty, "MPCijenaPlusValuta");

            grid.Children.Add(MPCijena2, 2, 0);
            grid.Children.Add(MPCijena, 3, 0);

            Label MPIznos2 = new Label()
            {
                Text = "MP iznos:",
                TextColor = TextColor2,
                FontSize = _infoFontSize,
                FontAttributes = FontAttributes.Bold
            };

            Label MPIznos = new Label() { 
                TextColor = TextColor2,
                FontSize = _infoFontSize,
                HorizontalOptions = LayoutOptions.End
            };

            MPIznos.SetBinding(Label.TextProperty, "MPIznosPlusValuta");

            grid.Children.Add(MPIznos2, 2, 1);
            grid.Children.Add(MPIznos, 3, 1);

            // Ovde pakuj sve u jedan prikaz
            StackLayout cellWrapper = new StackLayout
            {
                Padding = new Thickness(15, 5),
                Orientation = StackOrientation.Vertical,
                Spacing = 3,
                Children =
                {
                    EntryGrid,
                    descriptionGrid,
                    grid
                }
            };

            MenuItem delete = new MenuItem() { Text = "Obriši", IsDestructive = true, IconImageSource = "delete" };
            // Binding to "." hands the whole item to the action; the cast below requires a Stavke
            // and throws InvalidCastException for any other type.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);
            delete.Clicked += (sender, e) => {

                PosDetailPage.ContextParam((Stavke)((MenuItem)sender).CommandParameter, "delete");

            };
            View = cellWrapper;

        }


    }
}
