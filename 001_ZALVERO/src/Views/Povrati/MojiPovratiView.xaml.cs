/*
 * Shows the user's return documents in a Xamarin.Forms page, lets them start a new one and sends
 * every document in one batch. The constructor loads the documents, wraps them in a
 * PovratiViewModel and binds it to the page. Batch sending and deletion both work on that view
 * model's PovratCollection, so a sent document leaves the list. The page's IsBusy flag stops the
 * create and send handlers from starting again while one is still running. On iOS the toolbar is
 * replaced by one item whose action sheet leads to the same batch send.
 */
using ZALVERO.Models;
using ZALVERO.Models.Dto.Dokumenti;
using ZALVERO.Models.Povrati;
using ZALVERO.ViewModels.Povrati;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using ZALVERO.Helpers;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Views.Povrati
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MojiPovratiView : ContentPage
    {
        /// <summary>
        /// pSTO and pKOU are not used here and are passed unchanged to the view model.
        /// </summary>
        public MojiPovratiView(bool pSTO, bool pKOU)
        {
            this.InitializeComponent();

            var povratCollection = Povrat.GetPovratListByProfilIDAndSkladiste();

            this.ViewModel = new PovratiViewModel(this.Navigation, this, povratCollection, pSTO, pKOU);
            BindingContext = this.ViewModel;

            // Gives the page's MainLayout its initial waiting text through ViewHelper.
            ViewHelper.SetAIText(this, MainLayout, "Molimo pričekajte...");

            SetSecondaryToolbarForiOS();
        }

        private PovratiViewModel ViewModel { get; set; }

        private void SetSecondaryToolbarForiOS()
        {
            // Only on iOS are the existing toolbar items cleared and replaced.
            if (App.IsiOS == true)
            {
                ToolbarItems.Clear();

                ToolbarItems.Add(new ToolbarItem("Više", "more", new Action(async () =>
                {
                    // The sheet returns the tapped button's text, so cancelling with "Izlaz"
                    // matches nothing and does nothing.
                    string action = await DisplayActionSheet(null, "Izlaz", null, "Pošalji sve dokumente");

                    if (action == "Pošalji sve dokumente")
                    {
                        await Send_ALL_Items();
                    }
                }), ToolbarItemOrder.Primary, 1));
            }
        }

        #region Povrati

        private async void CreatePovrat_Clicked(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                // The short delay yields to the UI loop before the work that follows.
                await Task.Delay(10);

                var skladistaList = await SolnevanHelper.DohvatiSkladista(this);
                await Navigation.PushAsync(new CreatePovratView(ViewModel, skladistaList), true);

                IsBusy = false;
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Removes the document only if that exact item is in the list, then deletes it through its
        /// own Delete. A false result tells the sender to skip the email.
        /// </summary>
        public bool DeletePovrat(Povrat povrat)
        {
            if (ViewModel.PovratCollection.Any(p => p == povrat))
            {
                ViewModel.PovratCollection.Remove(povrat);
                povrat.Delete();

                return true;
            }

            return false;
        }
        #endregion

        #region Send

        private async void ToolbarSend_Clicked(object sender, EventArgs e)
        {
            await Send_ALL_Items();
        }

        private async Task Send_ALL_Items()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                await Task.Delay(10);

                if (ViewModel.PovratCollection.Any())
                {
                    var action = await DisplayAlert("Slanje svih dokumenta", "Jeste li sigurni da želite poslati SVE dokumente?" +
                        "\n\nNapomena: Poslat će se samo dokumenti koji imaju stavke.", "DA", "NE");

                    if (action == false)
                    {
                        IsBusy = false;
                        return;
                    }

                    // Only documents with at least one item are sent. ToList takes a snapshot, so
                    // removing sent documents from PovratCollection inside the loop does not
                    // disturb the iteration.
                    var povratCollection = ViewModel.PovratCollection.Where(p => p.BrojStavki > 0).ToList();

                    foreach (var povrat in povratCollection)
                    {
                        // The lot check runs for every document. A flagged document gets a message
                        // and is skipped, and it stays in the list.
                        if (povrat.Stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Lot))
                        {
                            await DisplayAlert($"{povrat.GetTypeName()}", "Dokument nema usklađene količine s lot brojevima." +
                                $"\n\nPartner: {povrat.PartnerNaziv}" +
                                $"\nSkladište: {povrat.Skladiste}" +
                                $"\nKreirano: {povrat.Datum}" +
                                $"\n\nUskladite količine lot brojeva s količinama stavki da biste mogli poslati navedeni dokument.", "OK");

                            continue;
                        }

                        // Serial-number checks run only for document classes listed in
                        // App.ObavezanUnosSerijskih.
                        if (App.ObavezanUnosSerijskih.Contains(povrat.GetKlasaNameByTipDok()))
                        {
                            if (povrat.Stavke.Any(s => s.SerijskiLotColor == ColorZALVERO.Alert && s.SerijskiLot == VodenjeRobe.Serijski))
                            {
                                await DisplayAlert($"{povrat.GetTypeName()}", "Dokument nema usklađene količine sa serijskim brojevima." +
                                $"\n\nPartner: {povrat.PartnerNaziv}" +
                                $"\nSkladište: {povrat.Skladiste}" +
                                $"\nKreirano: {povrat.Datum}" +
                                $"\n\nUskladite količine serijskih brojeva s količinama stavki da biste mogli poslati navedeni dokument.", "OK");

                                continue;
                            }
                        }

                        string aiText = $"Šaljem {povrat.GetTypeName()}" +
                            $"\nPartner: {povrat.PartnerNaziv}";

                        ViewHelper.SetAIText(this, MainLayout, aiText);

                        var dokument = new DokumentDto(povrat);
                        // On a true result the document is removed and deleted, and the email is
                        // sent only when that removal succeeded. Any other result leaves the
                        // document listed so it can be sent later.
                        var sendDokumentResult = await dokument.PosaljiDokument(this);

                        if (sendDokumentResult == true)
                        {
                            bool povratDeleted = DeletePovrat(povrat);

                            if (povratDeleted == true)
                            {
                                await EmailHelper.SendDokument(povrat);
                            }
                        }
                    }
                }
                // Also reached when the list is empty, in which case nothing is shown.
                IsBusy = false;
            }
        }
        #endregion
    }
}
