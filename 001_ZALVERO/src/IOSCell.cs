/*
 * Builds a row with a grey header grid showing the item's name and its Iznos12 amount, and beneath
 * it a second grid built by ViewHelper.GridIOSi from eleven title labels and eleven amount labels.
 * Amounts are bound through HRNumberValueConverter, and each title is bound to the matching
 * IznosNNTitle property, so the captions come from the item. The second grid's visibility follows
 * the item's IsVisible property, so the bound object can hide the detail block.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class IOSCell : ViewCell
    {
        public IOSCell()
        {
            // A MinimumWidthRequest of 200 keeps the name from being compressed below that width
            // next to the amount.
            var labelNaziv = new Label { TextColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.Start, FontSize = 14, MinimumWidthRequest = 200 };
            labelNaziv.SetBinding(Label.TextProperty, "Naziv");

            var labelUkupno = Helpers.ViewHelper.IznosiLabel();
            // The header shows Iznos12, which has no title label and does not appear in either of
            // the detail lists below.
            labelUkupno.SetBinding(Label.TextProperty, "Iznos12", converter: new Extensions.HRNumberValueConverter());

            // Unlike the other titles, this one is built directly, bold with a minimum width of
            // 150, and it is bound to Iznos11Title. Together with labelU11 it is the first entry
            // of both lists.
            var labelUkupnoTitle = new Label { TextColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold, FontSize = 14, MinimumWidthRequest = 150 };

            var labelIznos01Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos02Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos03Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos04Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos05Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos06Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos07Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos08Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos09Title = Helpers.ViewHelper.IznosiTitleLabel();
            var labelIznos10Title = Helpers.ViewHelper.IznosiTitleLabel();
            // The titles are bound from 11 down to 01, and the list that follows arranges them as
            // 11, then 01 through 10.
            labelUkupnoTitle.SetBinding(Label.TextProperty, "Iznos11Title");
            labelIznos10Title.SetBinding(Label.TextProperty, "Iznos10Title");
            labelIznos09Title.SetBinding(Label.TextProperty, "Iznos09Title");
            labelIznos08Title.SetBinding(Label.TextProperty, "Iznos08Title");
            labelIznos07Title.SetBinding(Label.TextProperty, "Iznos07Title");
            labelIznos06Title.SetBinding(Label.TextProperty, "Iznos06Title");
            labelIznos05Title.SetBinding(Label.TextProperty, "Iznos05Title");
            labelIznos04Title.SetBinding(Label.TextProperty, "Iznos04Title");
            labelIznos03Title.SetBinding(Label.TextProperty, "Iznos03Title");
            labelIznos02Title.SetBinding(Label.TextProperty, "Iznos02Title");
            labelIznos01Title.SetBinding(Label.TextProperty, "Iznos01Title");

            // Index i of this list and of the value list iznosi refer to the same IznosNN
            // property: 0 is Iznos11, 1 is Iznos01, and so on up to 10 for Iznos10. Keep both
            // lists in step when adding or reordering amounts.
            var liste = new List<Label>
            {
                labelUkupnoTitle,
                labelIznos01Title,
                labelIznos02Title,
                labelIznos03Title,
                labelIznos04Title,
                labelIznos05Title,
                labelIznos06Title,
                labelIznos07Title,
                labelIznos08Title,
                labelIznos09Title,
                labelIznos10Title
            };

            // Like its title, this value label is styled by hand rather than by ViewHelper, and
            // EndAndExpand aligns it to the end of the space it is given.
            var labelU11 = new Label { TextColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary, HorizontalOptions = LayoutOptions.EndAndExpand, FontAttributes = FontAttributes.Bold, FontSize = 14, MinimumWidthRequest = 150 };
            var labelU10 = Helpers.ViewHelper.IznosiLabel();
            var labelU09 = Helpers.ViewHelper.IznosiLabel();
            var labelU08 = Helpers.ViewHelper.IznosiLabel();
            var labelU07 = Helpers.ViewHelper.IznosiLabel();
            var labelU06 = Helpers.ViewHelper.IznosiLabel();
            var labelU05 = Helpers.ViewHelper.IznosiLabel();
            var labelU04 = Helpers.ViewHelper.IznosiLabel();
            var labelU03 = Helpers.ViewHelper.IznosiLabel();
            var labelU02 = Helpers.ViewHelper.IznosiLabel();
            var labelU01 = Helpers.ViewHelper.IznosiLabel();

            // Each binding gets its own HRNumberValueConverter instance, which turns the bound
            // amount into the label text.
            labelU11.SetBinding(Label.TextProperty, "Iznos11", converter: new Extensions.HRNumberValueConverter());
            labelU10.SetBinding(Label.TextProperty, "Iznos10", converter: new Extensions.HRNumberValueConverter());
            labelU09.SetBinding(Label.TextProperty, "Iznos09", converter: new Extensions.HRNumberValueConverter());
            labelU08.SetBinding(Label.TextProperty, "Iznos08", converter: new Extensions.HRNumberValueConverter());
            labelU07.SetBinding(Label.TextProperty, "Iznos07", converter: new Extensions.HRNumberValueConverter());
            labelU06.SetBinding(Label.TextProperty, "Iznos06", converter: new Extensions.HRNumberValueConverter());
            labelU05.SetBinding(Label.TextProperty, "Iznos05", converter: new Extensions.HRNumberValueConverter());
            labelU04.SetBinding(Label.TextProperty, "Iznos04", converter: new Extensions.HRNumberValueConverter());
            labelU03.SetBinding(Label.TextProperty, "Iznos03", converter: new Extensions.HRNumberValueConverter());
            labelU02.SetBinding(Label.TextProperty, "Iznos02", converter: new Extensions.HRNumberValueConverter());
            labelU01.SetBinding(Label.TextProperty, "Iznos01", converter: new Extensions.HRNumberValueConverter());

            // The values are added in the same order as liste: Iznos11 first, then Iznos01 through
            // Iznos10.
            List<Label> iznosi = new List<Label>();
            iznosi.Add(labelU11);
            iznosi.Add(labelU01);
            iznosi.Add(labelU02);
            iznosi.Add(labelU03);
            iznosi.Add(labelU04);
            iznosi.Add(labelU05);
            iznosi.Add(labelU06);
            iznosi.Add(labelU07);
            iznosi.Add(labelU08);
            iznosi.Add(labelU09);
            iznosi.Add(labelU10);


            // The grid has one auto-height row. The auto column keeps the amount at its natural
            // width, and the star column gives the name the rest.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            grid.Padding = new Thickness(5, 10);
            grid.BackgroundColor = Color.FromHex("e6e6e6");
            // Grid.Children.Add takes the column before the row, so the name lands in column 0 and
            // the amount in column 1 of row 0.
            grid.Children.Add(labelNaziv, 0, 0); //prvi red
            grid.Children.Add(labelUkupno, 1, 0); //prvi red

            Grid secondRow = Helpers.ViewHelper.GridIOSi(iznosi, liste);
            // Only the detail grid is bound to IsVisible, so hiding it leaves the row showing just
            // the name and the header amount.
            secondRow.SetBinding(Grid.IsVisibleProperty, "IsVisible");

            var _viewWithlayout = new StackLayout();
            _viewWithlayout.BackgroundColor = Color.FromHex("fff");
            _viewWithlayout.Padding = new Thickness(5);
            _viewWithlayout.Children.Add(grid);
            _viewWithlayout.Children.Add(secondRow);
            View = _viewWithlayout;
        }
    }
}
