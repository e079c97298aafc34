/*
 * Gates app entry behind a device PIN, with optional biometric sign-in. The constructor checks
 * permissions first; if they are missing it builds a permissions screen. Otherwise it copies
 * legacy ActiveData values into key-value storage, then reads the stored PIN to choose between a
 * setup screen (two entries that must match) and a login screen (one entry). FocusAuth then
 * focuses the right entry or starts a biometric prompt. Every successful path ends in
 * SetIzbornikPage, which replaces the application's MainPage, while PIN, EntryFocus and _createDB
 * carry state between these steps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Shared.Constants;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;

namespace ZALVERO
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Only FingerAuth assigns this, giving each biometric prompt a fresh source, so it stays
        /// null until the first prompt; the default status branch reads its cancellation flag.
        /// </summary>
        public CancellationTokenSource tokenSource;
        /// <summary>
        /// Built only by the login layout, and the setup entries only by the setup layout, so on
        /// any instance one set stays null.
        /// </summary>
        private Entry PinEntry { get; set; }
        private Entry PinEntry1 { get; set; }
        private Entry PinEntry2 { get; set; }
        /// <summary>
        /// Stored PIN from key-value storage; a null or whitespace value means no PIN exists yet
        /// and the page runs in setup mode.
        /// </summary>
        private string PIN { get; set; }
        /// <summary>
        /// True for both PIN layouts and false for the permissions screen; FocusAuth does nothing
        /// while it is false.
        /// </summary>
        private bool EntryFocus { get; set; }

        /// <summary>
        /// Holds the result of CreateDatabase; FirstEntry treats exactly "1" as success and
        /// otherwise shows this text as the error message.
        /// </summary>
        private string _createDB = string.Empty;

        public LoginPage()
        {
            var permissions = DependencyService.Get<IPermissions>();
            var pristupPrava = permissions.CheckAll();

            if (pristupPrava)
            {
                // DROP TABLEs (Migrate)
                MigrateActiveDataToKeyValueStorage();

                // zamjena ActiveData (SQLite DB via SQLite API) za Key-Value storage
                PIN = KeyValueHelper.GetValueByKey(TypeOfKey.PIN);
                if (string.IsNullOrWhiteSpace(PIN))
                {
                    InitializeNewPinPage();
                }
                else
                {
                    InitializatePinPage();
                }

                // Must follow the layout step because it focuses the entries that step just
                // created.
                FocusAuth();
            }
            else
            {
                InitializatePermissions();
            }            
        }

        /// <summary>
        /// Setup screen: two masked numeric entries plus a confirm button, all of which funnel into
        /// FirstEntry.
        /// </summary>
        void InitializeNewPinPage()
        {
            // Kept so FirstEntry can refuse to save the PIN when database creation did not report
            // success.
            _createDB = DependencyService.Get<IFileHelper>().CreateDatabase();
            EntryFocus = true;

            Title = "Setup";
            BackgroundColor = Color.FromHex("eee");

            //PIN
            PinEntry1 = new Entry
            {
                Text = "",
                IsPassword = true,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("e6e6e6"),
                FontSize = 20
            };

            PinEntry2 = new Entry
            {
                Text = "",
                IsPassword = true,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("e6e6e6"),
                FontSize = 20
            };

            var NewPin = new Label
            {
                Text = "Novi unos PIN-a:",
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ColorZALVERO.Primary
            };

            var PinRepeat = new Label
            {
                Text = "Ponovite unos PIN-a:",
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ColorZALVERO.Primary
            };

            var ChoosePIN = new Label
            {
                Text = "Zadajte proizvoljni 4-znamenkasti PIN koji će biti jedinstven za ulaz u Orbis ZALVERO mobilnu aplikaciju na ovom uređaju.",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.FromHex("aaa"),
                Margin = new Thickness(5, 5, 5, 1)
            };

            var ButtonConfirm = new Button
            {
                Text = "Potvrdi",
                FontSize = 17,
                WidthRequest = 150,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10),
                TextColor = Color.FromHex("fff"),
                BackgroundColor = ColorZALVERO.Primary
            };

            // Confirm button and Completed on either entry share one validation path, so all three
            // submit routes behave the same.
            ButtonConfirm.Clicked += (s, e) =>
            {
                FirstEntry();
            };

            PinEntry1.Completed += (s, e) =>
            {
                FirstEntry();
            };

            PinEntry1.TextChanged += (s, e) =>
            {
                // On reaching four characters, focus jumps to the other entry only if that one is
                // still short; e.g. finishing "1234" here while the repeat entry holds "12" moves
                // focus there.
                if (e.NewTextValue.Length == 4)
                {
                    if (PinEntry2.Text.Length < 4)
                    {
                        PinEntry2.Focus();
                    }
                }
                else if (e.NewTextValue.Length > 4)
                {
                    PinEntry1.Text = e.OldTextValue;
                    DependencyService.Get<IMessage>().ShortAlert("Za PIN su potrebne 4 znamenke.");
                }
            };

            PinEntry2.TextChanged += (s, e) =>
            {
                // Mirror of the first entry's handler: a full repeat entry sends focus back only
                // when the first entry is still incomplete.
                if (e.NewTextValue.Length == 4)
                {
                    if (PinEntry1.Text.Length < 4)
                    {
                        PinEntry1.Focus();
                    }
                }
                else if (e.NewTextValue.Length > 4)
                {
                    PinEntry2.Text = e.OldTextValue;
                    DependencyService.Get<IMessage>().ShortAlert("Za PIN su potrebne 4 znamenke.");
                }
            };

            PinEntry2.Completed += (s, e) =>
            {
                FirstEntry();
            };

            //StackLayout

            Content = new StackLayout
            {
                Children =
                {
                    ChoosePIN,
                    NewPin,
                    PinEntry1,
                    PinRepeat,
                    PinEntry2,
                    ButtonConfirm
                }
            };
        }

        /// <summary>
        /// Login screen: one masked entry checked against PIN both on every text change and on
        /// Completed.
        /// </summary>
        void InitializatePinPage()
        {
            EntryFocus = true;

            Title = "Login";
            BackgroundColor = Color.FromHex("eee");

            //kreiraj bazu ako ne postoji
            _createDB = DependencyService.Get<IFileHelper>().CreateDatabase();

            //PIN
            PinEntry = new Entry
            {
                Text = "",
                IsPassword = true,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 120,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("e6e6e6"),
                FontSize = 20
            };


            var Pinlabel = new Label
            {
                Text = "Unos PIN-a:",
                TextColor = ColorZALVERO.Primary,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };

            Content = new StackLayout
            {
                Padding = new Thickness(15),
                Children =
                {
                    Pinlabel,
                    PinEntry
                }
            };

            PinEntry.TextChanged += (s, e) =>
            {
                // Auto-submits at exactly four characters; clearing the entry after a wrong PIN
                // fires this handler again with length 0, which is ignored.
                if (e.NewTextValue.Length == 4)
                {
                    if (e.NewTextValue == PIN)
                    {
                        PinEntry.Unfocus();

                        SetIzbornikPage();
                    }
                    else
                    {
                        PinEntry.Text = "";
                        DisplayAlert("Pogrešan PIN", "Molimo pokušajte ponovno", "OK");
                        PinEntry.Focus();
                    }
                }
            };

            // Completed path compares whatever length is present, so submitting "12" is rejected
            // here instead of waiting for four digits.
            PinEntry.Completed += (s, e) =>
            {
                PinEnterance(PIN);
            };
        }

        /// <summary>
        /// Biometric sign-in; being async void, any exception is handled inside by falling back to
        /// the PIN entry.
        /// </summary>
        async void FingerAuth()
        {
            try
            {
                var availability = await CrossFingerprint.Current.GetAvailabilityAsync(true);
                if (availability == FingerprintAvailability.Available)
                {
                    var type = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                    // Prompt text is chosen from the authentication type: fingerprint gets the
                    // TouchID wording, every other type the FaceID wording.
                    string TypeTouchIDorFaceID = type == AuthenticationType.Fingerprint ? "Upotrijebite TouchID ili unesite lozinku" : "Upotrijebite FaceID ili unesite lozinku";
                    var request = new AuthenticationRequestConfiguration(TypeTouchIDorFaceID)
                    {
                        UseDialog = true,
                        AllowAlternativeAuthentication = App.IsiOS ? true : false
                    };

                    tokenSource = new CancellationTokenSource();
                    var result = await CrossFingerprint.Current.AuthenticateAsync(request, tokenSource.Token);
                    // Success navigates and returns at once, skipping the status handling below.
                    if (result.Authenticated)
                    {
                        SetIzbornikPage();
                        return;
                    }

                    switch (result.Status)
                    {
                        // A failed match only shows a toast; focus is left unchanged.
                        case FingerprintAuthenticationResultStatus.Failed:
                            DependencyService.Get<IMessage>().ShortAlert("Neispravna autentifikacija");
                            break;

                        // After too many attempts the toast is shown only off iOS, but the PIN
                        // entry gets focus on every platform.
                        case FingerprintAuthenticationResultStatus.TooManyAttempts:
                            if (!App.IsiOS)
                            {
                                DependencyService.Get<IMessage>().LongAlert("Previše neispravnih pokušaja. Pokušajte s unosom PIN-a.");
                            }
                            PinEntry.Focus();
                            break;

                        default:
                            // Other statuses refocus the PIN entry only while the token has not
                            // been cancelled.
                            if (!tokenSource.Token.IsCancellationRequested)
                            {
                                PinEntry.Focus();
                            }
                            break;
                    }
                    return;
                }

                // Reached when biometrics are not available, so the user falls back to typing the
                // PIN.
                PinEntry.Focus();
            }
            catch
            {
                // Focuses the entry only if it is not already focused, so an exception leaves the
                // user at the PIN prompt.
                if(!PinEntry.IsFocused)
                {
                    PinEntry.Focus();
                }
            }
        }

        /// <summary>
        /// Permissions screen; GrantAll is requested as soon as the screen is built, and EntryFocus
        /// is cleared so FocusAuth stays inactive.
        /// </summary>
        void InitializatePermissions()
        {
            EntryFocus = false;
            Title = "Prava pristupa";
            BackgroundColor = Color.FromHex("eee");
            DependencyService.Get<IPermissions>().GrantAll();

            var lblPermissions = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                FontAttributes = FontAttributes.Bold,
                Text = "Omogućite prava pristupa!"
            };

            var lblPermissions2 = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                Text = "Za ispravan rad mobilne aplikacije potrebno je omogućiti prava pristupa."
                    + "\n\nAko ste omogućili prava pristupa, kliknite tipku \"Nastavak\"."
            };

            var ButtonContinue = new Button
            {
                Text = "Nastavak",
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
                BackgroundColor = ColorZALVERO.Primary,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            ButtonContinue.Clicked += async (s, e) =>
            {
                var permissions = DependencyService.Get<IPermissions>();
                var pristupPrava = permissions.CheckAll();
                if (pristupPrava)
                {
                    // When permissions now pass, a brand-new LoginPage becomes the root, so the
                    // whole constructor flow (migration, PIN lookup, focus) runs again.
                    var navigation = new NavigationPage(new LoginPage())
                    {
                        BarBackgroundColor = ColorZALVERO.Primary,
                        BarTextColor = Color.FromHex("fff")
                    };
                    Application.Current.MainPage = navigation;
                    await Navigation.PopToRootAsync(true);
                }
                else
                {
                    // Permissions still missing: CheckAll runs once more and the screen stays as
                    // it is, so the button can be pressed again.
                    permissions.CheckAll();
                    return;
                }
            };

            // Three rows: heading and Continue button size to their content, while the explanation
            // row takes the remaining height.
            Content = new Grid
            {
                Padding = new Thickness(15, 15, 15, 25),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto}
                },
                Children =
                {
                    { lblPermissions, 0, 0 },
                    { lblPermissions2, 0, 1 },
                    { ButtonContinue, 0, 2}
                }
            };
        }

        /// <summary>
        /// Plain string comparison of the entry against the given PIN; a mismatch clears the entry
        /// and refocuses it after the alert.
        /// </summary>
        void PinEnterance(string pin)
        {
            if (PinEntry.Text == pin)
            {
                try
                {
                    if (PinEntry.IsFocused) PinEntry.Unfocus();

                    SetIzbornikPage();
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown while unfocusing or scheduling navigation land here,
                    // and the full exception text is shown.
                    DisplayAlert("Greška", $"Pokušajte ponovno.\r\nOpis:\r\n{ex}", "OK");
                }
            }
            else
            {
                PinEntry.Text = "";
                DisplayAlert("Pogrešan PIN", "Molimo pokušajte ponovno", "OK");
                PinEntry.Focus();
            }
        }

        /// <summary>
        /// Navigation is posted to the main thread because callers include the biometric
        /// continuation; after a 10 ms delay MainPage is replaced with a new navigation root around
        /// IzbornikPage.
        /// </summary>
        void SetIzbornikPage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(10);
                var navigation = new NavigationPage(new IzbornikPage())
                {
                    BarBackgroundColor = ColorZALVERO.Primary,
                    BarTextColor = Color.FromHex("fff")
                };
                Application.Current.MainPage = navigation;
                await Navigation.PopToRootAsync(true);
            });
        }

        /// <summary>
        /// Checks run in a fixed order: empty first entry, empty repeat entry, mismatch, then
        /// length. E.g. "1234" vs "1243" fails on mismatch, while "123" twice passes the mismatch
        /// check and fails on length; both failures clear both entries.
        /// </summary>
        void FirstEntry()
        {
            if (string.IsNullOrWhiteSpace(PinEntry1.Text))
            {
                PinEntry1.Focus();
                return;
            }

            if (string.IsNullOrEmpty(PinEntry2.Text))
            {
                PinEntry2.Focus();
                return;
            }

            if (PinEntry1.Text != PinEntry2.Text)
            {
                PinEntry1.Text = PinEntry2.Text = "";
                DisplayAlert("Pogrešan PIN", "PIN zaporke nisu usklađene.\n\nPokušajte ponovno.", "OK");
                PinEntry1.Focus();
                return;
            }

            // Because TextChanged caps input at four characters, a PIN that gets past this check
            // has exactly four characters.
            if (PinEntry1.Text.Length < 4 || PinEntry2.Text.Length < 4)
            {
                PinEntry1.Text = PinEntry2.Text = "";
                DisplayAlert("Pogrešan PIN", "PIN zahtjeva minimalno 4 znamenke.\n\nPokušajte ponovno.", "OK");
                PinEntry1.Focus();
                return;
            }

            try
            {
                if (PinEntry1.IsFocused) PinEntry1.Unfocus();
                if (PinEntry2.IsFocused) PinEntry2.Unfocus();

                // The PIN is saved and the user moves on only when database creation reported "1";
                // any other result is shown as text and nothing is stored.
                if (_createDB == "1")
                {
                    // zamjena ActiveData (SQLite DB via SQLite API) za Key-Value storage
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.PIN, PinEntry1.Text);

                    SetIzbornikPage();
                }
                else
                {
                    DisplayAlert("Greška", _createDB, "OK");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Greška", $"Pokušajte ponovno. {ex.Message}\n{ex.ToString()}", "OK");
            }
        }

        /// <summary>
        /// Public entry point for focus; it reloads PIN from storage instead of trusting the field,
        /// so a PIN saved since construction is seen.
        /// </summary>
        public void FocusAuth()
        {
            if (EntryFocus)
            {
                PIN = KeyValueHelper.GetValueByKey(TypeOfKey.PIN);
                if (string.IsNullOrWhiteSpace(PIN))
                {
                    // Setup mode: the first entry is unfocused, then refocused 128 ms later on the
                    // main thread.
                    if (PinEntry1 != null && PinEntry1.IsFocused) PinEntry1.Unfocus();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(128);
                        PinEntry1.Focus();
                    });

                    return;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (PinEntry != null && PinEntry.IsFocused) PinEntry.Unfocus();

                    // A missing or unparsable BiometricAuthentication value leaves bioAuth at 0,
                    // which means PIN entry; e.g. "1" starts FingerAuth, while "true" fails to
                    // parse and falls back to the PIN.
                    byte.TryParse(KeyValueHelper.GetValueByKey(TypeOfKey.BiometricAuthentication), out byte bioAuth);
                    await Task.Delay(128);
                    if (bioAuth == 0)
                    {
                        PinEntry.Focus();
                        return;
                    }
                    FingerAuth();
                });
            }
        }

        /// <summary>
        /// Copies four legacy settings into key-value storage, each only when its key is blank, so
        /// values already present are never overwritten; the legacy tables are dropped afterwards.
        /// </summary>
        void MigrateActiveDataToKeyValueStorage()
        {
            var activeData = ActiveData.GetActiveData();

            if (activeData != null)
            {
                if (string.IsNullOrWhiteSpace(KeyValueHelper.GetValueByKey(TypeOfKey.PIN)))
                {
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.PIN, activeData.PIN);
                }

                if (string.IsNullOrWhiteSpace(KeyValueHelper.GetValueByKey(TypeOfKey.ScanOnDemand)))
                {
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.ScanOnDemand, activeData.ScanOnDemand.ToString());
                }

                if (string.IsNullOrWhiteSpace(KeyValueHelper.GetValueByKey(TypeOfKey.DefaultKolicina)))
                {
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.DefaultKolicina, activeData.DefaultKolicina);
                }

                if (string.IsNullOrWhiteSpace(KeyValueHelper.GetValueByKey(TypeOfKey.AktivniProfil)))
                {
                    KeyValueHelper.InsertOrUpdate(TypeOfKey.AktivniProfil, activeData.AktivniProfil.ToString());
                }

                // Runs only when legacy data was found, after every copy, so the values are in
                // key-value storage before their source tables are removed.
                ActiveData.DropTabeleFromDb();
            }
        }
    }
}
