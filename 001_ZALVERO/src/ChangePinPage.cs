/*
 * Changes the stored PIN through a page with three masked numeric entries: current, new and
 * repeated. The toolbar check button reads the stored PIN from KeyValueHelper and validates the
 * input in a fixed order. Only if every check passes does it save the new PIN, pop the page and
 * show a short alert. Completed handlers move focus from one entry to the next, and OnAppearing
 * focuses the first entry after a short delay.
 */
using System;
using Xamarin.Forms;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using Xamarin.Forms.Xaml;
using ZALVERO.Shared.Constants;
using System.Threading.Tasks;

namespace ZALVERO
{
    public class ChangePinPage : ContentPage
    {
        Label trenutniLabel, noviLabel, ponoviLabel;
        Entry trenutniEntry, noviEntry, ponoviEntry;

        public ChangePinPage()
        {
            Title = "Promjena PIN-a";
            BackgroundColor = Color.FromHex("fff");

            ToolbarItems.Add(new ToolbarItem("Potvrdi", "check", () =>
            {
                // The stored PIN is read on each tap, so the comparison always uses the current
                // saved value.
                var pin = KeyValueHelper.GetValueByKey(TypeOfKey.PIN);
                // A wrong current PIN is reported first and clears nothing; the mismatch and
                // length checks run only after it passes.
                if (trenutniEntry.Text != pin)
                {
                    DisplayAlert("Greška", "Neispravni podaci.\nPokušajte ponovno.", "OK");
                }
                else if (noviEntry.Text != ponoviEntry.Text)
                {
                    DisplayAlert("Pogrešan PIN", "Nove PIN zaporke nisu usklađene.\nPokušajte ponovno.", "OK");
                    // Both new fields are cleared and focus returns to the first, so the pair has
                    // to be retyped together.
                    noviEntry.Text = "";
                    ponoviEntry.Text = "";
                    noviEntry.Focus();
                }
                else if (noviEntry.Text.Length < 4)
                {
                    DisplayAlert("Greška", "PIN zahtjeva minimalno 4 znamenke.\nPokušajte ponovno.", "OK");
                    noviEntry.Text = "";
                    ponoviEntry.Text = "";
                    noviEntry.Focus();
                }
                else
                {
                    // The PIN is saved before the page is popped, and PopAsync is not awaited, so
                    // the alert is requested while the pop is still running.
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.PIN, noviEntry.Text);
                    Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("Uspješna promjena PIN-a.");
                }
            },
            ToolbarItemOrder.Primary, 0));

            trenutniLabel = new Label() { Text = "Trenutni PIN:", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            trenutniLabel.HorizontalOptions = LayoutOptions.Center;
            trenutniLabel.TextColor = ColorZALVERO.Primary;

            trenutniEntry = new Entry { Text = "", IsPassword = true, Keyboard = Keyboard.Numeric, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, WidthRequest = 150 };
            trenutniEntry.TextColor = ColorZALVERO.Primary;
            trenutniEntry.BackgroundColor = Color.FromHex("e6e6e6");

            noviLabel = new Label() { Text = "Novi PIN:", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            noviLabel.HorizontalOptions = LayoutOptions.Center;
            noviLabel.TextColor = ColorZALVERO.Primary;

            noviEntry = new Entry { Text = "", IsPassword = true, Keyboard = Keyboard.Numeric, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, WidthRequest = 150 };
            noviEntry.TextColor = ColorZALVERO.Primary;
            noviEntry.BackgroundColor = Color.FromHex("e6e6e6");

            ponoviLabel = new Label() { Text = "Ponovite PIN:", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            ponoviLabel.HorizontalOptions = LayoutOptions.Center;
            ponoviLabel.TextColor = ColorZALVERO.Primary;

            ponoviEntry = new Entry { Text = "", IsPassword = true, Keyboard = Keyboard.Numeric, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, WidthRequest = 150 };
            ponoviEntry.TextColor = ColorZALVERO.Primary;
            ponoviEntry.BackgroundColor = Color.FromHex("e6e6e6");

            var layout = new StackLayout
            {
                Padding = new Thickness(0, 15),
                Orientation = StackOrientation.Vertical,
                Children =
                {trenutniLabel, trenutniEntry, noviLabel,noviEntry, ponoviLabel, ponoviEntry }
            };

            Content=layout;

            // The repeat entry has no Completed handler, so the change is confirmed only through
            // the toolbar button.
            trenutniEntry.Completed += (s, e) =>
            {
                noviEntry.Focus();
            };
            noviEntry.Completed += (s, e) =>
            {
                ponoviEntry.Focus();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Focus is requested 250 ms after appearing, posted to the main thread, rather
                // than directly inside OnAppearing.
                await Task.Delay(250);
                trenutniEntry.Focus();
            });
        }
    }
}
