/*
 * Builds a warning row for a Models.Kosara item: white text on an alert-coloured background, with
 * the bound Index, SifraKosare and Kolicina in one line above a fixed warning message. No field in
 * this row shows the item's name or note. A destructive context action passes the bound item to
 * InventuraPage.ContextParam.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO.ViewCells.INV
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class InvDangerDataCell : ViewCell
    {
        public InvDangerDataCell()
        {
            // The three-digit hex expands to FFFFFF, so all text is white.
            Color TextColor = Color.FromHex("fff");

            Label indexLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = TextColor,
                Margin = new Thickness(5, 0, 0, 0),
                WidthRequest = 150
            };
            // Despite its name, this label shows SifraKosare. It fills the space between the
            // 25-unit Index label and the 80-unit quantity label.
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
            // Despite its name, this label shows the Index. It comes first in the horizontal
            // stack.
            skLabel.SetBinding(Label.TextProperty, "Index");

            // Fixed text with no binding, so every row built from this cell shows the same
            // message.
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

            // The padding is 15 left and right, 5 on top and none at the bottom, and the alert
            // background covers both lines.
            StackLayout stackLayout = new StackLayout()
            {
                Padding = new Thickness(15, 5, 15, 0),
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
            // The "." path makes the parameter the whole bound item, and it tracks context changes
            // when cells are reused.
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            ContextActions.Add(delete);

            // The cast throws if the bound item is not a Models.Kosara.
            delete.Clicked += (sender, e) => {
                InventuraPage.ContextParam((Models.Kosara)((MenuItem)sender).CommandParameter);
            };

            View = stackLayout;
        }
    }
}
