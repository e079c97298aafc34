/*
 * Lets the user enter or edit one point-of-sale line, consisting of an item identifier and a
 * quantity. The constructor prefills the fields from an existing Stavke, then on the main thread
 * looks up the item and moves focus. ProvjeriArtikl resets the shown name, stock and price,
 * queries SolnevanHelper when the device is online, and keeps the item id, stock, price and stock
 * policy in private state. The caller is expected to call Validate, which checks the identifier,
 * quantity and stock policy, before GetStavkaResult builds the returned line from that same state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Models;
using ZALVERO.Models.Db;
using ZALVERO.Pages.POS;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Views.POS
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InputBoxPos : ContentPage
    {
        /// <summary>
        /// Zero means no known item has been looked up; Validate refuses to continue while it is
        /// zero, and only a successful lookup of a known item sets it.
        /// </summary>
        private int _robaId;
        /// <summary>
        /// Null for a new line; it is passed to the detail page's quantity sum and copied into the
        /// result.
        /// </summary>
        private int? StavkaId { get; set; }
        private decimal RobaZaliha { get; set; }
        private decimal MPCijena { get; set; }
        /// <summary>
        /// Starts as TipBlagajne.Minus, which KolicinaZaliheCheck's switch does not handle, so
        /// exceeding stock is accepted until a lookup supplies the real policy.
        /// </summary>
        private TipBlagajne ZalihaMinus { get; set; }

        public Button ConfirmButton { get; private set; }
        public ToolbarItem DeleteButton { get; private set; }

        public InputBoxPos(string _title = "InputBoxPos", Stavke stavka = null)
		{
			InitializeComponent();
		    Title = _title;
            ConfirmButton = BtnOK;
            DeleteButton = BtnDelete;
            ZalihaMinus = TipBlagajne.Minus;
            StavkaId = stavka?.Id;
            // Prefills only when stavka is non-null and not empty; otherwise the delete toolbar
            // item is disabled and its icon removed.
            if (!(stavka?.IsNullOrEmpty()??true))
            {
                IdInput.Text = stavka.Ident;
                nazivLabel.Text = stavka.Naziv;
                zalihaLabel.Text = stavka.Zaliha;
                mpCijenaValue.Text = stavka.MPCijenaPlusValuta;
                // Re-emits a parsable quantity in the current culture's format; unparsable text is
                // kept as given.
                NumInput.Text = decimal.TryParse(stavka.Kolicina, NumberStyles.Number, App.CurrentCulture.NumberFormat, out var d) ? d.ToString(App.CurrentCulture.NumberFormat) : stavka.Kolicina;
            }
            else
            {
                DeleteButton.IsEnabled = false;
                DeleteButton.IconImageSource = null;
            }

            // The lookup runs before the focus check so that a quantity filled in by the lookup
            // keeps focus off NumInput.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ProvjeriArtikl();
                await InputFocusCheck();
            });
		}

        private async Task InputFocusCheck()
        {
            await Task.Delay(10);
            if (string.IsNullOrWhiteSpace(IdInput.Text))
                IdInput.Focus();
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
                NumInput.Focus();
        }

        private async Task ProvjeriArtikl()
        {
            // IsBusy also guards against overlapping lookups; a blank identifier returns before
            // the reset, so earlier item state stays.
            if (string.IsNullOrWhiteSpace(IdInput.Text) || IsBusy)
                return;

            IsBusy = true;
            await Task.Delay(10);
            nazivLabel.TextColor = mpCijenaValue.TextColor = zalihaLabel.TextColor = Color.FromHex("666666");
            zalihaLabel.Text = nazivLabel.Text = mpCijenaValue.Text = "-";
            // Clearing the item state first means an offline, empty or unknown result leaves
            // _robaId at 0, which Validate rejects.
            _robaId = 0;
            RobaZaliha = MPCijena = 0;

            // When offline the socket is closed and the labels keep showing "-".
            if(!DependencyService.Get<IMessage>().IsOnline())
            {
                App.Solnevan.CloseSocket();
                IsBusy = false;
                return;
            }

            RobeWithParam rm;
            // The WandVersion check picks which of the two lookup calls is used.
            if (WandVersion.Check(WandVersion.PrikazMPCijena))
                rm = await SolnevanHelper.ProvjeraArtiklaPos(IdInput.Text, this, KeyValueHelper.GetValueByKey(TypeOfKey.PosIni));
            else
                rm = await SolnevanHelper.ProvjeraArtiklaIZaliheNaAktivnomSkladistuIPosZalihaParam(IdInput.Text, this, KeyValueHelper.GetValueByKey(TypeOfKey.PosIni));

            if (rm == null || !rm.Robe.Any())
            {
                IsBusy = false;
                return;
            }

            var roba = rm.Robe.FirstOrDefault();
            nazivLabel.Text = roba.Naziv;
            // A successful lookup fills in the quantity returned for the item only when no
            // quantity has been entered.
            if (string.IsNullOrWhiteSpace(NumInput.Text))
                NumInput.Text = $"{roba.Kolicina}";

            // This name marks an unknown item: the labels turn to the alert colour and _robaId
            // stays 0.
            if(roba.Naziv == "Nepoznati artikl")
            {
                zalihaLabel.Text = "N/A";
                nazivLabel.TextColor = zalihaLabel.TextColor = mpCijenaValue.TextColor = ColorZALVERO.Alert;
            }
            else
            {
                ZalihaMinus = rm.ZalihaMinus;
                _robaId = roba.RobaID;
                // Stock is either the available or the total quantity, depending on the display
                // mode returned with the lookup.
                RobaZaliha = rm.PrikazRaspoloziveZalihe == PrikazZalihePOS.Raspoloziva ? roba.Raspolozivo : roba.Zaliha;
                MPCijena = roba.MPCijena;
                // For example, 1234.5 shows as "1,234.50" in a culture that uses comma grouping.
                zalihaLabel.Text = RobaZaliha.ToString("#,##0.00#", App.CurrentCulture.NumberFormat);
                mpCijenaValue.Text = roba.AkcijaIndikator + roba.MPCijena.ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac;
                nazivLabel.TextColor = zalihaLabel.TextColor = mpCijenaValue.TextColor = Color.FromHex("666666");
            }

            IsBusy = false;
        }

        public async Task<bool> Validate(PosDetailPage page)
        {
            if (IsBusy) return false;

            // Semicolons are refused in the identifier, and GetStavkaResult strips them from the
            // name as well.
            if (string.IsNullOrWhiteSpace(IdInput.Text) || IdInput.Text.Contains(";"))
            {
                IdInput.Focus();
                return false;
            }

            if(_robaId==0)
            {
                await DisplayAlert("Upozorenje", "Nije moguće dodati nepoznati ili neprovjereni artikl.\n\nUpišite ispravan identifikator ili odaberite Prekid.", "OK");
                IdInput.Focus();
                return false;
            }

            // A blank result from ParseNumber counts as an invalid quantity.
            if (string.IsNullOrWhiteSpace(DataHelper.ParseNumber(NumInput.Text, "0.00#")))
            {
                NumInput.Focus();
                return false;
            }

            return await KolicinaZaliheCheck(page);
        }

        public Stavke GetStavkaResult()
		{
		    return new Stavke
		    {
		        Id = StavkaId,
                Ident = IdInput.Text.Trim(),
                MPCijena =  MPCijena,
                Kolicina = DataHelper.ParseNumber(NumInput.Text, "0.00#"),
                Naziv = string.IsNullOrWhiteSpace(nazivLabel.Text) ? string.Empty : nazivLabel.Text.Replace(";", string.Empty), 
                Zaliha = zalihaLabel.Text,
                RobaId = _robaId
		    };
		}

        private async Task<bool> KolicinaZaliheCheck(PosDetailPage page)
        {
            // If parsing fails, kol stays 0; AllowDecimalPoint does not accept group separators or
            // a sign.
            decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var kol);
            var stavkaKolFromDetailPage = page.GetKolicinaFromStavkeByRobaId(_robaId, StavkaId);
            // Adds the quantity already on the detail page for this item to the new quantity; for
            // example, 3 there plus 2 here gives 5, which is over a stock of 4.
            var ulaz = stavkaKolFromDetailPage + kol;

            if(ulaz > RobaZaliha)
            {
                // MinusUpozorenje returns the user's yes or no answer, BezMinusa always blocks,
                // and any other policy falls through and is accepted.
                switch (ZalihaMinus)
                {
                    case TipBlagajne.MinusUpozorenje:
                        return await DisplayAlert("Upozorenje", "Nedovoljna zaliha artikla!\n\n" +
                            $"Dostupna zaliha: {RobaZaliha}\n" +
                            $"Ukupna količina: {ulaz}\n\n" +
                            "Jeste li sigurni da želite dodati artikl?", "DA", "NE");
                    case TipBlagajne.BezMinusa:
                        await DisplayAlert("Upozorenje", "Nedovoljna zaliha artikla!\n\nNije dozvoljeno dodavanje količine artikla preko zalihe.\n\n" +
                            $"Dostupna zaliha: {RobaZaliha}\n" +
                            $"Ukupna količina: {ulaz}", "OK");
                        return false;
                }
            }

            return true;
        }

        #region EVENTS

        private void IdInput_Unfocused(object sender, FocusEventArgs e)
        {
            // The returned task is not awaited.
            ProvjeriArtikl();
        }

        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var kol))
            {
                // For example, 2.5 becomes 3.5.
                NumInput.Text = (kol + 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                // Blank text becomes 1; non-numeric text is left unchanged.
                NumInput.Text = "1";
            }
        }

        private void BtnMinus_Clicked(object sender, EventArgs e)
        {
            if (decimal.TryParse(NumInput.Text, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out var kol))
            {
                // Values below 1 are clamped to 0, so 0.5 becomes 0.
                NumInput.Text = kol < 1 ? "0" : (kol - 1).ToString(App.CurrentCulture.NumberFormat);
            }
            else if (string.IsNullOrWhiteSpace(NumInput.Text))
            {
                // Blank text becomes 1 here too.
                NumInput.Text = "1";
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            // Disabling the button first stops a repeated tap from popping the page a second time.
            BtnCancel.IsEnabled = false;
            Navigation.PopAsync();
        }

        #endregion
    }
}
