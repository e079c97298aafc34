/*
 * Builds a warning row for a Models.Kosara item in white on the alert colour. One horizontal line
 * shows the bound Index, SifraKosare and Kolicina, and a fixed two-line message sits below it. A
 * destructive context action sends the bound item to NarudzbaPage.ContextParam.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO.ViewCells.NAR
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class DangerDataCell : ViewCell
    {
        public DangerDataCell()
        {
            // The hex value "fff" expands to FFFFFF, which is white.
            Color TextColor = Color.FromHex("fff");

            Label indexLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = TextColor,
                Margin = new Thickness(5,0,0,0),
                WidthRequest = 150
            };
            // This label shows SifraKosare, not the index. It is placed second, and FillAndExpand
            // gives it the spare width.
            indexLabel.SetBinding(Label.TextProperty, "SifraKosare");

            Label kolLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                TextColor = TextColor,
                WidthRequest = 80,
                HorizontalTextAlignment = TextAlignment.End
            };
            kolLabel.SetBinding(Label.TextProperty, "Kolicina");

            Label skLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = TextColor,
                WidthRequest = 25
            };
            // This label shows Index and is placed first, at a width of 25 units.
            skLabel.SetBinding(Label.TextProperty, "Index");

            Label nazivLabel = new Label()
            {
                Text = "Upozorenje: Neispravna stavka!\nIspravite unos stavke ili ju obrišite.",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = TextColor,
                FontSize = 16
            };

            StackLayout stavkaLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            stavkaLayout.Children.Add(skLabel);
            stavkaLayout.Children.Add(indexLabel);
            stavkaLayout.Children.Add(kolLabel);

            // The alert background spans the code line and the message; the bottom padding is
            // zero.
            StackLayout stackLayout = new StackLayout()
            {
                Padding = new Thickness(15,5,15,0),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = ColorZALVERO.Alert
            };
            stackLayout.Children.Add(stavkaLayout);
            stackLayout.Children.Add(nazivLabel);

            MenuItem delete = new MenuItem()
            {
                Text = "Obriši",
                IsDestructive = true,
                IconImageSource = "delete"
            };
            // The "." path passes the whole bound item and follows context changes on reuse.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // The cast throws if the bound item is not a Models.Kosara.
            delete.Clicked += (sender, e) => {
                NarudzbaPage.ContextParam((Models.Kosara)((MenuItem)sender).CommandParameter);
            };

            View = stackLayout;
        }
    }
}
