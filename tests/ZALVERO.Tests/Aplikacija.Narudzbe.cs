using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using ZALVERO.Models.ListViewItem;
using ZALVERO.Pages;

namespace ZALVERO.Tests
{
    /// <summary>Helpers for the order and stock-count jobs.</summary>
    public sealed partial class Aplikacija
    {
        /// <summary>From the main menu: "Narudžba", then waits until the partner list is filled.</summary>
        public ListView OtvoriPartnere()
        {
            Klik("Narudžba");
            CekajStranicu<IzborPartneraPage>();
            var lista = Na(() => Nadji<ListView>(Vrh));
            Cekaj(() => !Vrh.IsBusy && Redovi<PartnerItem>(lista).Any(), "popis partnera");
            return lista;
        }

        /// <summary>The partner list (from the main menu, unless it is open), then the partner's order page.</summary>
        public NarudzbaPage OtvoriNarudzbu(string partner)
        {
            var lista = Vrh is IzborPartneraPage ? Na(() => Nadji<ListView>(Vrh)) : OtvoriPartnere();
            Dodirni(lista, Redovi<PartnerItem>(lista).Single(p => p.PartnerNaziv == partner));
            return CekajStranicu<NarudzbaPage>();
        }

        /// <summary>On an open order page: "Dodaj", types the code, leaves the field, the quantity, "Dodaj stavku", back.</summary>
        public void DodajStavku(NarudzbaPage narudzba, string sifra, string kolicina)
        {
            var broj = Na(() => narudzba.KosaraObservable.Count);
            Klik("Dodaj");
            var unos = CekajStranicu<ZALVERO.Views.Narudzba.InputStavkeNarudzbeView>();
            Upisi(Unosi()[0], sifra);
            NapustiPolje(Unosi()[0]);
            Cekaj(() => !unos.IsBusy && Nadji<Button>(unos, b => b.Text == "Dodaj stavku").IsEnabled, "potvrdu stavke");
            Upisi(Unosi()[1], kolicina);
            Klik("Dodaj stavku");
            Cekaj(() => narudzba.KosaraObservable.Count == broj + 1, "stavku " + sifra);
            Natrag();
            CekajStranicu<NarudzbaPage>();
        }

        /// <summary>From the main menu: "Inventura", then waits until the warehouse list is filled.</summary>
        public ListView OtvoriSkladista()
        {
            Klik("Inventura");
            CekajStranicu<IzborSkladistaPage>();
            var lista = Na(() => Nadji<ListView>(Vrh));
            Cekaj(() => !Vrh.IsBusy && Redovi<object>(lista).Any(), "popis skladišta");
            return lista;
        }

        /// <summary>The warehouse list (from the main menu, unless it is open), then the warehouse's stock count.</summary>
        public InventuraPage OtvoriInventuru(string skladiste)
        {
            var lista = Vrh is IzborSkladistaPage ? Na(() => Nadji<ListView>(Vrh)) : OtvoriSkladista();
            Dodirni(lista, Redovi<object>(lista).Single(s => Polje(s, "Skladiste") == skladiste));
            return CekajStranicu<InventuraPage>();
        }

        /// <summary>Waits until the back-end has recorded a usage post (sent in the background) with this query and content.</summary>
        public void CekajUpotrebu(string upit, string sadrzaj) => Cekaj(() =>
        {
            lock (Stanje.Lock)
                return Stanje.Upotrebe.Any(u => u.Putanja == "/Osoba/SviParametriV1" && u.Upit == upit && u.Sadrzaj.Contains(sadrzaj));
        }, "zapis upotrebe " + upit);

        /// <summary>A text property of a row whose type the app keeps internal (SkladisteItem).</summary>
        public static string Polje(object redak, string ime) => (string)redak.GetType().GetProperty(ime).GetValue(redak);

        /// <summary>The rows a ListView shows now (its current ItemsSource).</summary>
        public static List<T> Redovi<T>(ListView lista) => Na(() => lista.ItemsSource?.Cast<T>().ToList() ?? new List<T>());

        /// <summary>The user leaves a field (what the renderer reports when focus moves away).</summary>
        public void NapustiPolje(Entry unos) => Na(() =>
        {
            unos.SetValue(VisualElement.IsFocusedPropertyKey, true);
            unos.SetValue(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>The order folder of the active profile (Personal/4DW/&lt;profile dir&gt;/&lt;partner&gt;).</summary>
        public static string MapaNarudzbe(string partner) =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "4DW", Na(() => App.CurrentProfil.GetCurrentNarudzbaDir()), partner);

        public static string MapaInventure(string skladiste) =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "4DW", Na(() => App.CurrentProfil.GetCurrentInventuraDir()), skladiste);
    }
}
