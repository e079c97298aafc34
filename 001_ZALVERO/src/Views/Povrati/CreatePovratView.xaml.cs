using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Povrati;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using ZALVERO.ViewModels.Povrati;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Constants = ZALVERO.Shared.Constants;

namespace ZALVERO.Views.Povrati {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePovratView : ContentPage {

        #region Properies

        PartnerDto Partner { get; set; }
        Skladiste Skladiste { get; set; }

        IEnumerable<Skladiste> PopisSkladista { get; set; }
        TipDokumenta Tip { get; set; }
        PovratiViewModel ViewModel { get; set; }

        #endregion Properies

        #region Constructors

        public CreatePovratView(PovratiViewModel _viewModel, IEnumerable<Skladiste> popisSkl) {
            InitializeComponent();

            ViewModel = _viewModel;
            // A null list becomes empty so Any and ToList never see null.
            PopisSkladista = popisSkl ?? Enumerable.Empty<Skladiste>();

            SetDefaultValues();
            ViewHelper.SetAIText(this, MainLayout, "Molimo pričekajte...");
        }

        #endregion Constructors

        #region Set Default values

        void SetDefaultValues() {
            if (ViewModel.Pravo_STO)
                TipPicker.Items.Add(DokumentBase.GetNameByType(TipDokumenta.STO));

            if (ViewModel.Pravo_KOU)
                TipPicker.Items.Add(DokumentBase.GetNameByType(TipDokumenta.KOU));

            if (TipPicker.Items != null && TipPicker.Items.Count > 0) {
                if (TipPicker.Items.Count == 1) {
                    TipPicker.SelectedIndex = 0;
                }
                else {
                    // The stored default applies only when both types are offered. Its index must
                    // match the order the items were added above: STO at 0, KOU at 1.
                    var type = KeyValueHelper.GetIntByKey(Constants.TypeOfKey.POVRAT_DefaultTip);
                    switch (type) {
                        case (int)TipDokumenta.STO:
                            TipPicker.SelectedIndex = 0;
                            break;

                        case (int)TipDokumenta.KOU:
                            TipPicker.SelectedIndex = 1;
                            break;

                        default: TipPicker.SelectedIndex = 0; break;
                    }
                }
            }

            // A saved warehouse is restored only if it is still in the offered list. Otherwise the
            // label stays empty and ValidateInputs asks for one.
            if (DataHelper.TryParseStringToSkladiste(KeyValueHelper.GetValueByKey(Constants.TypeOfKey.POVRAT_DefaultSkladiste), out Skladiste skl)) {
                if (PopisSkladista.Any(x => x.Sifra == skl.Sifra))
                    SetSkladiste(skl);
            }
        }

        #endregion Set Default values

        #region Select Partner

        async void PartnerButton_Clicked(object sender, EventArgs e) {
            // IsBusy blocks repeated taps from opening a second picker.
            if (!IsBusy) {
                IsBusy = true;
                await Task.Delay(1);

                await SelectPartner();

                IsBusy = false;
            }
        }

        async Task SelectPartner() {
            var p = await App.Taskmania.SelectPartner(Navigation);
            // A null result keeps the previous partner.
            if (p != null) {
                partnerLabel.Text = p.Naziv;
                Partner = p;
            }
        }

        #endregion Select Partner

        #region Select Skladiste

        async void SkladisteButton_Clicked(object sender, EventArgs e) {
            if (!IsBusy) {
                IsBusy = true;
                await Task.Delay(10);

                await SelectSkladiste();

                IsBusy = false;
            }
        }

        async Task SelectSkladiste() {
            // Only warehouses from PopisSkladista are offered. An empty or unparseable result
            // keeps the current choice.
            if (DataHelper.TryParseStringToSkladiste(await App.Taskmania.SelectSkladiste(Navigation, false, predskl: PopisSkladista.ToList()), out Skladiste skl)) {
                SetSkladiste(skl);
            }
        }

        void SetSkladiste(Skladiste _skl) {
            skladisteLabel.Text = _skl.Sifra + " " + _skl.Naziv;
            Skladiste = _skl;
        }

        #endregion Select Skladiste

        #region Select Tip Dokumenta

        void TipButton_Clicked(object sender, EventArgs e) {
            if (!IsBusy) {
                IsBusy = true;

                SelectTipDokumenta();

                IsBusy = false;
            }
        }

        void SelectTipDokumenta() {
            if (!TipPicker.IsFocused) {
                TipPicker.Focus();
            }
        }

        /// <summary>
        /// Maps the picker position back to a type by the order items were added in
        /// SetDefaultValues: position 0 is KOU when it is the only type offered.
        /// </summary>
        void UpdateTip() {
            if (TipPicker.SelectedIndex == 0)
                Tip = ViewModel.Pravo_STO ? TipDokumenta.STO : TipDokumenta.KOU;
            else if (TipPicker.SelectedIndex == 1)
                Tip = TipDokumenta.KOU;
        }

        #endregion Select Tip Dokumenta

        #region Confirmation

        async void ConfirmButton_Clicked(object sender, EventArgs e) {
            if (!IsBusy) {
                IsBusy = true;
                await Task.Delay(1);

                var valid = await ValidateInputs();

                if (valid) {
                    // With 3 documents already in the collection, the new one gets 4.
                    var count = ViewModel.PovratCollection.Count + 1;
                    var povrat = new Povrat(Partner, Tip, Skladiste.Sifra, count);
                    ViewModel.AddCommand.Execute(povrat);
                    povrat.InsertOrUpdate();

                    // Defaults are stored only after a document is created. The type is saved as
                    // its integer text, which GetIntByKey reads back.
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.POVRAT_DefaultSkladiste, JsonConvert.SerializeObject(Skladiste));
                    KeyValueHelper.InsertOrUpdate(Constants.TypeOfKey.POVRAT_DefaultTip, $"{(int)Tip}");

                    // This page is popped first so the new document opens above the list rather
                    // than above this page.
                    await Navigation.PopAsync();

                    if (ViewModel.TapCommand.CanExecute(povrat)) {
                        ViewModel.TapCommand.Execute(povrat);
                    }
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the picker for the first missing field, in the order type, warehouse, partner, and
        /// returns false. The user must press confirm again even after choosing.
        /// </summary>
        async Task<bool> ValidateInputs() {
            if (TipPicker.SelectedIndex == -1) {
                SelectTipDokumenta();
            }
            else if (Skladiste == null) {
                await SelectSkladiste();
            }
            else if (Partner == null) {
                await SelectPartner();
            }
            else {
                UpdateTip();
                return true;
            }

            return false;
        }

        #endregion Confirmation

    }

}
