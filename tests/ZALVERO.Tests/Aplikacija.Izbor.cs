/*
 * Selects a warehouse on the choice page: waits for its list, selects the row with the given code
 * in either selection mode, then taps the button whose text starts with "Izbor".
 */
using System.Linq;
using Xamarin.Forms;
using ZALVERO.Models;
using ZALVERO.Views.General;

namespace ZALVERO.Tests
{
    public sealed partial class Aplikacija
    {
        /// <summary>SelectSkladistaView (Taskmania.SelectSkladiste): the warehouse's row is selected, then "Izbor".</summary>
        public void IzaberiSkladiste(string sifra)
        {
            var izbor = CekajStranicu<SelectSkladistaView>();
            var lista = Na(() => Nadji<CollectionView>(izbor));
            // Without this wait the Cast below would throw on a null ItemsSource.
            Cekaj(() => lista.ItemsSource != null, "popis skladišta");
            Na(() =>
            {
                // Single throws on a missing or repeated code.
                var skl = lista.ItemsSource.Cast<Skladiste>().Single(s => s.Sifra == sifra);
                if (lista.SelectionMode == SelectionMode.Multiple)
                    lista.SelectedItems = new System.Collections.Generic.List<object> { skl };
                else
                    lista.SelectedItem = skl;
            });
            Klik(Na(() => Nadji<Button>(izbor, b => b.Text.StartsWith("Izbor")).Text));
        }
    }
}
