/*
 * Shows an editable form for one stored profile and lets the user save it, delete it or leave the
 * page. The constructor fills the entries and a picker from the given Profil, keeps references to
 * them in private properties, and wires Completed handlers that move focus along the form. Saving
 * checks the fields in a fixed order, builds a new Profil with the same Id, stores it through
 * IFileHelper and passes it to ProfilPage before popping the page. Leaving by the back button
 * builds the same kind of Profil, compares it with the original and asks whether to save when they
 * differ. Delete and save share ExitFlag, so a repeated tap is ignored while one of them is in
 * progress.
 */
using System;
using System.Threading.Tasks;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models.Db;
using ZALVERO.Shared.Constants;
using Xamarin.Forms;

namespace ZALVERO
{
    public class SettingsPage : ContentPage
    {
        /// <summary>
        /// Bindable flag, false by default and two-way, that decides whether the constructor
        /// installs CustomBackButtonAction. The constructor sets it to App.IsiOS, so it starts true
        /// only on iOS.
        /// </summary>
        public static readonly BindableProperty EnableBackButtonOverrideProperty = BindableProperty
            .Create("EnableBackButtonOverride", typeof(bool), typeof(SettingsPage), false, BindingMode.TwoWay);

        /// <summary>
        /// Fixed width of 90 given to every field label, so all the captions share one width.
        /// </summary>
        private readonly int paraLabelWidth;

        /// <summary>
        /// podaci is the profile being edited. It is kept as EntryProfil and also read directly to
        /// fill each control, so it must not be null.
        /// </summary>
        public SettingsPage(Profil podaci)
        {
            paraLabelWidth = 90;
            Title = "Postavke profila";
            BackgroundColor = Color.FromHex("fff");

            this.EntryProfil = podaci;
            EnableBackButtonOverride = App.IsiOS;
            // Starts cleared so the first delete or save tap goes through.
            ExitFlag = false;
            
            // The Save toolbar item, with order 1, runs the same SaveSettings path that the
            // unsaved-changes prompt uses.
            ToolbarItems.Add(new ToolbarItem("Spremi", "save", async () => { await SaveSettings(); },
                ToolbarItemOrder.Primary, 1));
            // Delete asks for confirmation, then passes the original profile to ProfilPage with
            // "delete" and pops this page. The toast shows EntryProfil.Naziv, the stored name, not
            // any edited text.
            ToolbarItems.Add(new ToolbarItem("Delete", "delete", async () =>
            {
                try
                {
                    // A second tap while a confirmation or a save is pending returns here without
                    // opening another dialog.
                    if (ExitFlag)
                    {
                        return;
                    }

                    ExitFlag = true;

                    var confirm = await DisplayAlert("Brisanje profila",
                        "Jeste li sigurni da želite obrisati profil?", "DA", "NE");
                    
                    if (confirm)
                    {
                        // The delete request reaches ProfilPage before the pop is queued on the
                        // main thread.
                        ProfilPage.ContextParam(EntryProfil, "delete");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("Profil \"" + EntryProfil.Naziv +
                                                                         "\" izbrisan.");
                        });
                    }

                    // Reached whether or not the user confirmed, so delete can be tapped again
                    // afterwards. On confirm, the page is already being popped.
                    ExitFlag = false;
                }
                catch (Exception ex)
                {
                    // Clearing the flag on failure keeps the delete button usable after the error
                    // alert.
                    ExitFlag = false;
                    await DisplayAlert("Greška", ex.Message, "OK");
                }
                
            }, ToolbarItemOrder.Primary, 2));

            var urlLabel = new Label
            {
                Text = "URL Adresa:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            var urlEntry = new Entry
            {
                Text = podaci.UrlAdresa,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Keyboard = Keyboard.Url,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")
            };

            var webSifraLabel = new Label
            {
                Text = "Web šifra:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            // Masked entry. Its text is copied into WebSifra of the saved profile exactly as
            // typed, with no trimming.
            var webSifraEntry = new Entry
            {
                Text = podaci.WebSifra,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsPassword = true,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")
            };

            var imeLabel = new Label
            {
                Text = "Ime:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            var imeEntry = new Entry
            {
                Text = podaci.Ime,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")

            };

            var prezimeLabel = new Label
            {
                Text = "Prezime:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            var prezimeEntry = new Entry
            {
                Text = podaci.Prezime,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")
            };

            var nazivLabel = new Label
            {
                Text = "Naziv:",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            var nazivEntry = new Entry
            {
                Text = podaci.Naziv,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")
            };

            var loginWandLabel = new Label
            {
                Text = "Korisnik: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            var loginWandEntry = new Entry
            {
                Text = podaci.Login,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")
            };

            var passwordWandLabel = new Label
            {
                Text = "Wand šifra: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            var passwordWandEntry = new Entry
            {
                Text = podaci.WandSifra,
                IsPassword = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("eee")
            };

            var tipNazivaLabel = new Label
            {
                Text = "Tip naziva: ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = paraLabelWidth,
                TextColor = Color.FromHex("333")
            };
            // Offers three name types. The selected position (0, 1 or 2) is stored as
            // TipNazivaArtikla, so the item order must match the stored index values.
            var tipNazivaArtikla = new Picker
            {
                Title = "Tip naziva artikla",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = ColorZALVERO.Primary,
                BackgroundColor = Color.FromHex("f0f0f0")
            };
            TipNazivaArtiklaPicker = tipNazivaArtikla;
            TipNazivaArtiklaPicker.Items.Add("Naziv");
            TipNazivaArtiklaPicker.Items.Add("Drugi naziv");
            TipNazivaArtiklaPicker.Items.Add("Treći naziv");
            // Restores the saved choice by index. Saving and comparison read SelectedIndex back,
            // so an untouched picker yields the same number it was given.
            TipNazivaArtiklaPicker.SelectedIndex = podaci.TipNazivaArtikla;
            
            // Enter on the URL moves focus to Ime, Ime to Prezime, Prezime to the web password,
            // and the Wand login to the Wand password. Naziv and both password entries have no
            // Completed handler.
            urlEntry.Completed += UrlAdresa_Completed;
            imeEntry.Completed += Ime_Completed;
            prezimeEntry.Completed += Prezime_Completed;
            loginWandEntry.Completed += LoginWand_Completed;

            // Later methods reach these controls only through these private properties, so they
            // must be set before any handler or save can run.
            Prezime = prezimeEntry;
            Ime = imeEntry;
            UrlAdresa = urlEntry;
            WebSifra = webSifraEntry;
            Naziv = nazivEntry;
            LoginWand = loginWandEntry;
            PasswordWand = passwordWandEntry;
            TipNazivaArtiklaPicker = tipNazivaArtikla;
            
            // The sections appear as general data, web user, 4D Wand user and 4D Komunikator. Each
            // label sits above its control because a StackLayout is vertical by default.
            var stackLayout = new StackLayout
            {
                Margin = new Thickness(15, 5),
                Children =
                {
                    ViewHelper.TopBreakLine("Opći podaci"),
                    nazivLabel, nazivEntry,
                    urlLabel, urlEntry,
                    ViewHelper.TopBreakLine("WEB korisnik"),
                    imeLabel, imeEntry,
                    prezimeLabel, prezimeEntry,
                    webSifraLabel, webSifraEntry,
                    ViewHelper.TopBreakLine("4D Wand korisnik"),
                    loginWandLabel, loginWandEntry,
                    passwordWandLabel, passwordWandEntry,
                    ViewHelper.TopBreakLine("4D Komunikator"),
                    tipNazivaLabel, tipNazivaArtikla
                }
            };
            
            // Bottom padding inside the scroll view is 30 on iOS and 256 elsewhere, which adds
            // blank scrollable space below the picker.
            var enableAddHeight = App.IsiOS ? 30 : 256;
            Content = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, enableAddHeight),
                Content = stackLayout
            };
            
            
            //override back button on ios
            if (EnableBackButtonOverride && App.IsiOS)
            {
                // Assigned only when the override flag is true on iOS, so the property stays null
                // otherwise. It mirrors OnBackButtonPressed, but when nothing changed it pops the
                // page itself instead of returning false.
                CustomBackButtonAction = (async () =>
                {
                    // Uses the same field mapping as SaveSettings and OnBackButtonPressed: the URL
                    // is lowercased and trimmed, other text is taken as typed, and the Id comes
                    // from the original profile.
                    var profil = new Profil
                    {
                        Id = EntryProfil.Id,
                        Naziv = Naziv.Text,
                        UrlAdresa = UrlAdresa.Text.ToLower().Trim(),
                        WebSifra = WebSifra.Text,
                        Ime = Ime.Text,
                        Prezime = Prezime.Text,
                        Login = LoginWand.Text,
                        WandSifra = PasswordWand.Text,
                        TipNazivaArtikla = TipNazivaArtiklaPicker.SelectedIndex
                    };

                    // Profil.IsEqual decides whether anything changed. An unchanged form pops
                    // straight away.
                    if (EntryProfil.IsEqual(profil))
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // DA saves through SaveSettings, which pops only if validation passes. NE
                        // discards the edits and pops.
                        bool result =
                            await DisplayAlert("Izlaz", "Postavke nisu spremljene.\n\nŽelite ih spremiti?", "DA", "NE");
                        if (result)
                        {
                            await SaveSettings();
                        }
                        else
                        {
                            await Navigation.PopAsync();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Back-navigation hook built in the constructor on iOS; it is null on other platforms.
        /// </summary>
        public Action CustomBackButtonAction { get; set; }
        

        private Entry Prezime { get; set; }
        private Entry Ime { get; set; }
        private Entry UrlAdresa { get; set; }
        private Entry WebSifra { get; set; }
        private Entry Naziv { get; set; }
        private Entry LoginWand { get; set; }
        private Entry PasswordWand { get; set; }
        private Picker TipNazivaArtiklaPicker { get; set; }
        /// <summary>
        /// The original profile as passed in. This page never modifies it and uses it for the Id,
        /// the change comparison and the delete request.
        /// </summary>
        private Profil EntryProfil { get; set; }
        
        /// <summary>
        /// Guard shared by delete and save. Save sets it and clears it only when an exception is
        /// caught.
        /// </summary>
        private bool ExitFlag { get; set; }



        /// <summary>
        /// The focus change is posted to the main thread after a 128 ms delay instead of being
        /// called directly inside the Completed event. The other three Completed handlers use the
        /// same pattern.
        /// </summary>
        private void LoginWand_Completed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(128);
                PasswordWand.Focus();
            });
        }

        private void UrlAdresa_Completed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(128);
                Ime.Focus();
            });
        }

        private void Ime_Completed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(128);
                Prezime.Focus();
            });
        }

        private void Prezime_Completed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(128);
                WebSifra.Focus();
            });
        }

        /// <summary>
        /// Platform back handling: returning true cancels the default pop, and returning false lets
        /// it proceed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Snapshot of the current control values, built the same way as in SaveSettings so it
            // can be compared with the stored profile.
            var profil = new Profil
            {
                Id = EntryProfil.Id,
                Naziv = Naziv.Text,
                UrlAdresa = UrlAdresa.Text.ToLower().Trim(),
                WebSifra = WebSifra.Text,
                Ime = Ime.Text,
                Prezime = Prezime.Text,
                Login = LoginWand.Text,
                WandSifra = PasswordWand.Text,
                TipNazivaArtikla = TipNazivaArtiklaPicker.SelectedIndex
            };

            // With unsaved changes, the dialog is queued on the main thread and true is returned
            // at once, so the page stays until the user answers.
            if (!EntryProfil.IsEqual(profil))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool result =
                        await DisplayAlert("Izlaz", "Postavke nisu spremljene.\n\nŽelite ih spremiti?", "DA", "NE");
                    if (result)
                    {
                        await SaveSettings();
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                });
                return true;
            }

            // With no changes, the default back navigation pops the page.
            return false;
        }

        public bool EnableBackButtonOverride
        {
            get => (bool) GetValue(EnableBackButtonOverrideProperty);
            set => SetValue(EnableBackButtonOverrideProperty, value);
        }
    

        private async Task SaveSettings()
        {
            // Takes focus off the active entry before the fields are read.
            UnfocusCheck();

            if (string.IsNullOrWhiteSpace(Naziv.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("Naziv je prazan!");
            }
            else if (string.IsNullOrWhiteSpace(UrlAdresa.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("URL Adresa je prazna!");
            }
            else if (!UrlAdresa.Text.Contains("http://") && !UrlAdresa.Text.Contains("https://"))
            {
                // A missing protocol blocks saving. The user must type it, because nothing is
                // added automatically.
                await DisplayAlert("Upozorenje",
                    "Za URL adresu nije naveden protokol (http:// ili https://)" +
                    "\n\nMolimo upišite ispravni protokol.",
                    "OK");
            }
            else if (!string.IsNullOrEmpty(LoginWand.Text) && string.IsNullOrEmpty(PasswordWand.Text))
            {
                // A Wand password is required only when a Wand login is entered, so leaving both
                // empty passes this check.
                await DisplayAlert("Upozorenje",
                    "Molimo upišite šifru za 4D Wand korisnika.",
                    "OK");
                
                // After the alert closes, focus moves to the Wand password entry, using the same
                // delay as the Completed handlers.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(128);
                    PasswordWand.Focus();
                });
            }
            else
            {
                try
                {
                    // If a save is already in progress or a delete dialog is pending, this tap
                    // does nothing.
                    if (ExitFlag)
                    {
                        return;
                    }

                    ExitFlag = true;
                    
                    // The new profile keeps the original Id; only the edited fields come from the
                    // controls.
                    var profil = new Profil
                    {
                        Id = EntryProfil.Id,
                        Naziv = Naziv.Text,
                        UrlAdresa = UrlAdresa.Text.ToLower().Trim(),
                        WebSifra = WebSifra.Text,
                        Ime = Ime.Text,
                        Prezime = Prezime.Text,
                        Login = LoginWand.Text,
                        WandSifra = PasswordWand.Text,
                        TipNazivaArtikla = TipNazivaArtiklaPicker.SelectedIndex
                    };

                    // ios https
                    if (App.IsiOS && !profil.UrlAdresa.Contains("https://"))
                    {
                        profil.UrlAdresa = profil.UrlAdresa.Replace("http", "https");
                    }

                    // clear filter properties
                    Application.Current.Properties["skladiste"] = "";
                    // Both stored filter values are reset to empty strings on every save that gets
                    // this far, before the profile is written.
                    Application.Current.Properties["partner"] = "";

                    // Stores the edited profile. If this throws, the catch clears ExitFlag and the
                    // page stays open.
                    DependencyService.Get<IFileHelper>().UpdateProfil(profil);

                    // ProfilPage receives the updated profile with "update" only after storing
                    // succeeded.
                    ProfilPage.ContextParam(profil, "update");

                    // The pop and the confirmation toast run on the main thread, with the pop
                    // first.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("Postavke spremljene.");
                    });
                }
                catch (Exception e)
                {
                    // Resetting the flag lets the user retry, and the toast appends the exception
                    // message.
                    ExitFlag = false;
                    DependencyService.Get<IMessage>().ShortAlert("Greška. Pokušajte ponovno.\r\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Checks the entries in form order and unfocuses only the first focused one. The picker is
        /// not checked, and nothing happens when no entry has focus.
        /// </summary>
        private void UnfocusCheck()
        {
            if (Naziv.IsFocused)
            {
                Naziv.Unfocus();
            }
            else if (UrlAdresa.IsFocused)
            {
                UrlAdresa.Unfocus();
            }
            else if (Ime.IsFocused)
            {
                Ime.Unfocus();
            }
            else if (Prezime.IsFocused)
            {
                Prezime.Unfocus();
            }
            else if (WebSifra.IsFocused)
            {
                WebSifra.Unfocus();
            }
            else if (LoginWand.IsFocused)
            {
                LoginWand.Unfocus();
            }
            else if (PasswordWand.IsFocused)
            {
                PasswordWand.Unfocus();
            }
        }
    }
}
