/*
 * Builds a list row in code. A white container holds the Skladiste and Naziv texts side by side,
 * the Adresa text beneath them in small type, and the bound image pushed to the right end.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    /// <summary>
    /// Keeps every member from being stripped by the linker, so the cell can still be created at
    /// run time.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class IzborSkladistaCell : ViewCell
    {
        public IzborSkladistaCell()
        {
            var image = new Image();
            var stackLayout = new StackLayout();
            var horizontalStackLayout = new StackLayout();
            var horizontalStackLayout2 = new StackLayout();
            var verticalStackLayout = new StackLayout();
            var textLabel = new Label();
            var textLabel1 = new Label();
            var idLabel = new Label();
            var ipLabel = new Label();

            // Each path is a property name on the row's binding context, and a missing property
            // leaves its label empty.
            textLabel.SetBinding(Label.TextProperty, "Skladiste");
            textLabel1.SetBinding(Label.TextProperty, "Warning");
            image.SetBinding(Image.SourceProperty, "Image");
            idLabel.SetBinding(Label.TextProperty, "Naziv");
            ipLabel.SetBinding(Label.TextProperty, "Adresa");

            stackLayout.BackgroundColor = Color.FromHex("fff");
            horizontalStackLayout.Orientation = StackOrientation.Horizontal;
            // The vertical stack puts the Skladiste/Naziv line above the address line.
            horizontalStackLayout2.Orientation = StackOrientation.Vertical;
            // Despite its name, this stack lays its children out horizontally, putting Skladiste
            // and Naziv on one line.
            verticalStackLayout.Orientation = StackOrientation.Horizontal;
            // The address expands to fill its line, so a short address doesn't shrink the text
            // column.
            ipLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            textLabel.TextColor = Shared.Constants.ColorZALVERO.Primary;
            ipLabel.TextColor = Shared.Constants.ColorZALVERO.Primary;
            idLabel.TextColor = Shared.Constants.ColorZALVERO.Primary;
            ipLabel.FontSize = 10;
            textLabel.FontSize = 14;
            idLabel.FontSize = 14;
            textLabel.FontAttributes = FontAttributes.Bold;
            image.HorizontalOptions = LayoutOptions.End;
            textLabel1.TextColor = Shared.Constants.ColorZALVERO.Alert;
            textLabel1.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            // Pads 10 units on the left and 5 on the right, with no vertical padding.
            horizontalStackLayout.Padding = new Thickness(10, 0, 5, 0);

            verticalStackLayout.Children.Add(textLabel);
            verticalStackLayout.Children.Add(idLabel);

            horizontalStackLayout2.Children.Add(verticalStackLayout);

            horizontalStackLayout2.Children.Add(ipLabel);

            // StartAndExpand lets the text column take the free width, which keeps the image at
            // the far right.
            horizontalStackLayout2.HorizontalOptions = LayoutOptions.StartAndExpand;

            horizontalStackLayout.Children.Add(horizontalStackLayout2);
            horizontalStackLayout.Children.Add(image);
            // Pads 5 units on the top, right and bottom and none on the left, because the inner
            // row already pads 10 on the left.
            stackLayout.Padding = new Thickness(0, 5, 5, 5);
            stackLayout.Children.Add(horizontalStackLayout);

            View = stackLayout;
        }
    }
}
