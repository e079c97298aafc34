/*
 * Builds a menu page of tappable rows in three sections, each of which fetches data through
 * SolnevanHelper and opens a detail page. The balance and POS rows fetch a snapshot and push
 * KontaPage or DnevniPrometiPOSView; the four report rows first pick an account with
 * GetKontoPotraznaAsync or GetKontoDugovnaAsync and then hand over to ReportiAsync, which chooses
 * between regenerating and loading the report and pushes IOSPage. The page's IsBusy is the shared
 * guard: handlers return at once while it is set and set it before starting work. MainLayout keeps
 * the menu at child index 0 and an overlay at index 1 that SetAIText replaces.
 */
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Manager;
using ZALVERO.Shared.Constants;
using ZALVERO.Views.Manager;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZALVERO.Pages
{
    public class ManagerPage : ContentPage
    {
        /// <summary>
        /// Child 0 is the menu content and child 1 the ObradaAI overlay; SetAIText depends on that
        /// order.
        /// </summary>
        AbsoluteLayout MainLayout { get; set; }
        public ManagerPage()
        {
            Title = "Manager";
            BackgroundColor = Color.FromHex("fff");

            var statistikeLine = ViewHelper.TopBreakLine("STATISTIKE", 16);
            statistikeLine.Padding = new Thickness(0, 0);

            var stanjeRacunaTap = new TapGestureRecognizer();
            stanjeRacunaTap.Tapped += StanjeRacunaTap_Tapped;
            var stanjeRacunaBtn = ViewHelper.CustomFrameButton("Stanje Računa", "333", "money_4d", "chevron_right_4d", stanjeRacunaTap);

            var prometPOSGesture = new TapGestureRecognizer();
            prometPOSGesture.Tapped += PrometPOSGesture_Tapped;
            var prometPOSBtn = ViewHelper.CustomFrameButton("Stanje POS Blagajni", "333", "pos_4d", "chevron_right_4d", prometPOSGesture);

            var iosLine = ViewHelper.TopBreakLine("IOS", 16);
            iosLine.Padding = new Thickness(0, 15, 0, 0);
            var iosPotGesture = new TapGestureRecognizer();
            iosPotGesture.Tapped += IosPotGesture_Tapped;
            var iosPotBtn = ViewHelper.CustomFrameButton("Potraživanja", "333", "chart_bar_4d", "chevron_right_4d", iosPotGesture);

            var iosDugGesture = new TapGestureRecognizer();
            iosDugGesture.Tapped += IosDugGesture_Tapped;
            var iosDugBtn = ViewHelper.CustomFrameButton("Dugovanja", "333", "chart_bar_4d", "chevron_right_4d", iosDugGesture);

            var dospLine = ViewHelper.TopBreakLine("DOSPIJEĆA", 16);
            dospLine.Padding = new Thickness(0, 15, 0, 0);
            var dospPotGesture = new TapGestureRecognizer();
            dospPotGesture.Tapped += DospPotGesture_Tapped;
            var dospPotBtn = ViewHelper.CustomFrameButton("Potraživanja", "333", "finance_4d", "chevron_right_4d", dospPotGesture);

            var dospDugGesture = new TapGestureRecognizer();
            dospDugGesture.Tapped += DospDugGesture_Tapped;
            var dospDugBtn = ViewHelper.CustomFrameButton("Dugovanja", "333", "finance_4d", "chevron_right_4d", dospDugGesture);

            // Children order is the display order, with CreateLine separators only between rows of
            // the same section.
            var content = new StackLayout { Padding = new Thickness(15), Spacing = 0, Children = { statistikeLine, stanjeRacunaBtn, ViewHelper.CreateLine(), prometPOSBtn, iosLine, iosPotBtn, ViewHelper.CreateLine(), iosDugBtn, dospLine, dospPotBtn, ViewHelper.CreateLine(), dospDugBtn } };

            MainLayout = new AbsoluteLayout();
            MainLayout.Children.Add(content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Called after the content is added, so the overlay lands at index 1 above the menu.
            SetAIText("Dohvaćam podatke...");

            Content = MainLayout;
        }

        private async void StanjeRacunaTap_Tapped(object sender, System.EventArgs e)
        {
            // Same pattern in every handler: leave if busy, set busy, then yield briefly before
            // the fetch.
            if (IsBusy) return;
            IsBusy = true;

            await Task.Delay(10);

            SetAIText("Dohvaćam podatke...");

            var stanje = await SolnevanHelper.DohvatStanjaRacuna(this);
            // A null snapshot leaves the user on this page; IsBusy is still cleared below.
            if (stanje != null)
            {
                await Navigation.PushAsync(new KontaPage(stanje));
            }

            IsBusy = false;
        }


        private async void PrometPOSGesture_Tapped(object sender, System.EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;

            await Task.Delay(10);

            SetAIText("Dohvaćam podatke...");

            // When the version check returns false the handler clears IsBusy and stops without
            // fetching.
            if (!await WandVersion.ShowMessageIfOldVersion(this, WandVersion.StanjaPOS))
            {
                IsBusy = false;
                return;
            }

            var stanja = await SolnevanHelper.GetPrometPOS(this);

            if (stanja != null)
            {
                await Navigation.PushAsync(new DnevniPrometiPOSView(stanja), true);
            }

            IsBusy = false;
        }

        private async void IosPotGesture_Tapped(object sender, System.EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;

            await Task.Delay(10);

            var konto = "";
            // The account is chosen only when WandVersion.Check passes; otherwise konto stays ""
            // and the report is requested with an empty account.
            if (WandVersion.Check(WandVersion.PrikazViseKontaManager))
            {
                konto = await GetKontoPotraznaAsync(TypeOfKey.IOS_KontoPotrazivanja);
                // Every path in GetKontoPotraznaAsync and GetKontoDugovnaAsync that yields null
                // has already set IsBusy to false, so returning here leaves the page usable.
                if (konto == null)
                    return;
            }

            // ReportiAsync clears IsBusy on each of its return paths, which is why no reset
            // follows here.
            await ReportiAsync(TypeOfReport.IOS, TypeOfKonto.Potrazna, konto, "IOS");
        }

        private async void IosDugGesture_Tapped(object sender, System.EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;

            await Task.Delay(10);

            // Unlike the receivables row, the debts row is blocked entirely on an old version
            // instead of falling back to an empty account.
            if (!await WandVersion.ShowMessageIfOldVersion(this, WandVersion.PrikazViseKontaManager))
            {
                IsBusy = false;
                return;
            }

            var konto = await GetKontoDugovnaAsync(TypeOfKey.IOS_KontoDugovanja);
            if (konto == null)
                return;
            await ReportiAsync(TypeOfReport.IOS, TypeOfKonto.Dugovna, konto, "IOS");

            IsBusy = false;
        }

        private async void DospPotGesture_Tapped(object sender, System.EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;

            if (!await WandVersion.ShowMessageIfOldVersion(this, WandVersion.PrikazViseKontaManager))
            {
                IsBusy = false;
                return;
            }

            var konto = await GetKontoPotraznaAsync(TypeOfKey.Dospijeca_KontoPotrazivanja);
            if (konto == null)
                return;

            await ReportiAsync(TypeOfReport.Dospijeca, TypeOfKonto.Potrazna, konto, "Dospijeća");

            IsBusy = false;
        }

        private async void DospDugGesture_Tapped(object sender, System.EventArgs e)
        {
            if (IsBusy) return;
            IsBusy = true;

            var konto = "";
            if (WandVersion.Check(WandVersion.PrikazViseKontaManager))
            {
                konto = await GetKontoDugovnaAsync(TypeOfKey.Dospijeca_KontoDugovanja);
                if (konto == null)
                    return;
            }

            await ReportiAsync(TypeOfReport.Dospijeca, TypeOfKonto.Dugovna, konto, "Dospijeća");

            IsBusy = false;
        }

        /// <summary>
        /// Replaces the overlay by removing child 1 and adding a new ObradaAI view with the given
        /// text, or just adds it when only the menu is present.
        /// </summary>
        public void SetAIText(string text)
        {
            if (MainLayout.Children.Count > 1)
            {
                MainLayout.Children.RemoveAt(1);
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
            else
                MainLayout.Children.Add(ViewHelper.ObradaAI(text, this, "446e9b", "fff"), new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        /// <summary>
        /// Fetches the report's generation info, regenerates or loads the report, warns if its
        /// statistics are empty and pushes IOSPage with the given title; a null info or null report
        /// stops the flow with IsBusy cleared.
        /// </summary>
        async Task ReportiAsync(TypeOfReport report, TypeOfKonto kontoType, string konto, string title)
        {
            IsBusy = true;

            //get report generated info
            var info = await SolnevanHelper.GetReportInfo(this, report, konto);
            if (info == null)
            {
                IsBusy = false;
                return;
            }

            ReportIOS result;

            //try generate if not valid timestamp
            if (GenerateReport(info))
                result = await SolnevanHelper.GenerateReportIOS(this, report, konto, info);
            //try get local (if same)
            else
                result = await SolnevanHelper.GetReportIOS(this, report, konto);

            if (result == null)
            {
                IsBusy = false;
                return;
            }
            else if (result.Statistika == null || !result.Statistika.Any())
                await DisplayAlert("Napomena", "Statistika je prazna.", "OK");

            // An empty statistics list still opens the page after the alert.
            await Navigation.PushAsync(new IOSPage(result, report, kontoType, konto) { Title = title });

            IsBusy = false;
        }

        /// <summary>
        /// Parses DateTimeCached as "dd.MM.yyyy HH:mm:ss" with the current culture; an unparseable
        /// value means regenerate. Under one elapsed day with TimeCached "00:00:00" also
        /// regenerates; otherwise only more than 23 hours regenerates: cached 10 hours ago at
        /// 08:15:00 gives Days 0 and 10 &gt; 23 false, so load; cached 30 hours ago gives Days 1
        /// and 30 &gt; 23, so regenerate.
        /// </summary>
        bool GenerateReport(InfoDto info)
        {
            if (DateTime.TryParseExact(info.DateTimeCached, "dd.MM.yyyy HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeLocal, out var result))
                return (DateTime.Now - result).Days != 0 || info.TimeCached.Trim() != "00:00:00" ? (DateTime.Now - result).TotalHours > 23 : true;

            return true;
        }

        /// <summary>
        /// Returns null if the account list cannot be fetched, the konto argument ("" by default)
        /// if there are no receivable accounts, the stored value for key if it is still in the
        /// list, and otherwise the only account or the user's choice, which is then stored under
        /// key.
        /// </summary>
        private async Task<string> GetKontoPotraznaAsync(string key, string konto = "")
        {
            var konta = await SolnevanHelper.GetKontaManager(this);
            if (konta == null)
            {
                IsBusy = false;
                return null;
            }

            if (konta != null && konta.Potrazna != null && konta.Potrazna.Any())
            {
                konto = KeyValueHelper.GetValueByKey(key);
                // A blank stored value, or one no longer among the fetched accounts, forces a new
                // choice.
                if (string.IsNullOrWhiteSpace(konto) || !konta.Potrazna.Any(k => k.Konto == konto))
                {
                    IsBusy = false;

                    // The list is known to be non-empty, so no second element means exactly one
                    // account, which is taken without prompting.
                    if (!konta.Potrazna.Skip(1).Any())
                    {
                        konto = konta.Potrazna.FirstOrDefault().Konto;
                    }
                    else
                    {
                        var selectedKonto = await App.Taskmania.SelectKonto(Navigation, konta.Potrazna);
                        konto = selectedKonto;
                    }

                    // A blank result, such as a cancelled choice, is not stored, so the prompt
                    // appears again next time.
                    if (!string.IsNullOrWhiteSpace(konto))
                    {
                        KeyValueHelper.InsertOrUpdate(key, konto);
                    }
                }
            }

            return konto;
        }

        /// <summary>
        /// Same selection rules as GetKontoPotraznaAsync, applied to konta.Dugovna.
        /// </summary>
        private async Task<string> GetKontoDugovnaAsync(string key, string konto = "")
        {
            var konta = await SolnevanHelper.GetKontaManager(this);
            if (konta == null)
            {
                IsBusy = false;
                return null;
            }

            if (konta.Dugovna != null && konta.Dugovna.Any())
            {
                konto = KeyValueHelper.GetValueByKey(key);
                if (string.IsNullOrWhiteSpace(konto) || !konta.Dugovna.Any(k => k.Konto == konto))
                {
                    IsBusy = false;

                    if (!konta.Dugovna.Skip(1).Any())
                    {
                        konto = konta.Dugovna.FirstOrDefault().Konto;
                    }
                    else
                    {
                        var selectedKonto = await App.Taskmania.SelectKonto(Navigation, konta.Dugovna);
                        konto = selectedKonto;
                    }

                    if (!string.IsNullOrWhiteSpace(konto))
                    {
                        KeyValueHelper.InsertOrUpdate(key, konto);
                    }
                }
            }

            return konto;
        }
    }
}
