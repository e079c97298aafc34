/*
 * Lays out one detail row of a history entry on three lines: a counter, a code and a quantity; a
 * fixed title with the name; and a fixed title with the note. Every value comes from a binding on
 * the row's context object, and the titles are literal text. Only the note line changes
 * orientation by platform, and its bottom margin is what separates consecutive rows.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class HistoryDetailCell : ViewCell
    {
        public HistoryDetailCell()
        {
            StackLayout horizontalScanLayout = new StackLayout(); //prvi stacklayout horizontalni sa konotacijama
            StackLayout horizontalScanLayout2 = new StackLayout(); //drugi stacklayout horivotalni sa konotacijama
            StackLayout verticalScannLayout = new StackLayout();

            // The 35-unit left margin leaves a gap after the 25-wide counter. StartAndExpand lets
            // this label take the free width, so the quantity sits at the right edge.
            Label IndexLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Shared.Constants.ColorZALVERO.Primary };
            IndexLabel.Margin = new Thickness(35, 0, 0, 0);
            IndexLabel.SetBinding(Label.TextProperty, "SifraKosare");

            Label KolicinaLabel = new Label { HorizontalOptions = LayoutOptions.End, TextColor = Shared.Constants.ColorZALVERO.Primary };
            KolicinaLabel.SetBinding(Label.TextProperty, "Kolicina");
            // This label shows the Index property, and its fixed WidthRequest of 25 keeps the code
            // column after it aligned across rows for short index values.
            Label Kol = new Label { HorizontalOptions = LayoutOptions.Start, TextColor = Shared.Constants.ColorZALVERO.Primary, WidthRequest = 25 };
            Kol.SetBinding(Label.TextProperty, "Index");

            // MinimumWidthRequest keeps the bold title from being squeezed when the bound name is
            // long. The note title below does the same with a width of 75.
            Label NazivText = new Label { Text = "Naziv: ", HorizontalOptions = LayoutOptions.Start, TextColor = Shared.Constants.ColorZALVERO.Primary, FontAttributes = FontAttributes.Bold, MinimumWidthRequest = 54, FontSize = 14 };
            Label NazivLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Shared.Constants.ColorZALVERO.Primary, FontSize = 14 };
            NazivLabel.SetBinding(Label.TextProperty, "Naziv");

            Label NapomenaTitleLabel = new Label { Text = "Napomena: ", HorizontalOptions = LayoutOptions.Start, TextColor = Shared.Constants.ColorZALVERO.Primary, FontAttributes = FontAttributes.Bold, MinimumWidthRequest = 75, FontSize = 14 };
            Label NapomenaLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = Shared.Constants.ColorZALVERO.Primary, FontSize = 14 };
            NapomenaLabel.SetBinding(Label.TextProperty, "Napomena");

            horizontalScanLayout.Orientation = StackOrientation.Horizontal;
            horizontalScanLayout.Children.Add(Kol);
            horizontalScanLayout.Children.Add(IndexLabel);
            horizontalScanLayout.Children.Add(KolicinaLabel);

            horizontalScanLayout2.Orientation = StackOrientation.Horizontal;
            horizontalScanLayout2.Children.Add(NazivText);
            horizontalScanLayout2.Children.Add(NazivLabel);

            // On iOS the note title and the note text stack vertically, and on other platforms
            // they share one line.
            verticalScannLayout.Orientation = (App.IsiOS) ? StackOrientation.Vertical : StackOrientation.Horizontal;
            verticalScannLayout.Margin = new Thickness(0, 0, 0, 10);
            verticalScannLayout.Children.Add(NapomenaTitleLabel);
            verticalScannLayout.Children.Add(NapomenaLabel);

            // The padding has no bottom inset, so the only vertical space between rows is the note
            // line's 10-unit bottom margin.
            StackLayout _viewWithlayout = new StackLayout
            {
                Padding = new Thickness(15, 5, 15, 0),
                Orientation = StackOrientation.Vertical,
                Children = {
                    horizontalScanLayout,
                    horizontalScanLayout2,
                    verticalScannLayout
                }
            };
            View = _viewWithlayout;
        }
    }
}
