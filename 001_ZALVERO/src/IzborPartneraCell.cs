/*
 * Builds a list row that shows a partner record, with the partner's name above a smaller address
 * line on the left and a bound image on the right. All content comes from bindings on the row's
 * context object. Colours follow the shared ZALVERO palette.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers=true)]
	public class IzborPartneraCell : ViewCell
	{
		public IzborPartneraCell()
		{
			Image slika = new Image();

			StackLayout _viewWithlayout = new StackLayout(); 
			StackLayout horizontalScanLayout = new StackLayout(); 

            StackLayout NazivWarrningLayout = new StackLayout();

            Label NazivLabel = new Label();
			Label warrningLabel = new Label();
			Label AdresaLabel = new Label();

			NazivLabel.SetBinding(Label.TextProperty, "PartnerNaziv");
            warrningLabel.SetBinding(Label.TextProperty, "Warning");
            // The image source is bound, so each partner row can show a different picture.
            slika.SetBinding(Image.SourceProperty, "Image");
            AdresaLabel.SetBinding(Label.TextProperty, "AdresaMjesto");


			_viewWithlayout.BackgroundColor = Color.FromHex("fff");
            horizontalScanLayout.Orientation = StackOrientation.Horizontal;

            NazivWarrningLayout.Orientation = StackOrientation.Vertical;


            NazivLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            NazivLabel.TextColor = AdresaLabel.TextColor = ZALVERO.Shared.Constants.ColorZALVERO.Primary;
            AdresaLabel.FontSize = 10;

            slika.HorizontalOptions = LayoutOptions.End;
			warrningLabel.TextColor = ZALVERO.Shared.Constants.ColorZALVERO.Alert;
            warrningLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));


            horizontalScanLayout.Padding = new Thickness(10, 0, 5, 0);
			NazivWarrningLayout.Children.Add(NazivLabel);
			NazivWarrningLayout.Children.Add(AdresaLabel);
            // The name and address column takes the free width, which keeps the image, set to End,
            // against the right edge.
            NazivWarrningLayout.HorizontalOptions = LayoutOptions.StartAndExpand;

            horizontalScanLayout.Children.Add(NazivWarrningLayout);
			horizontalScanLayout.Children.Add(slika);

			// There is no left padding here, because the inner row's 10-unit left padding supplies
			// the indent.
			_viewWithlayout.Padding = new Thickness(0, 5, 5, 5);
			_viewWithlayout.Children.Add(horizontalScanLayout);
			View = _viewWithlayout;
		}
	}

}
