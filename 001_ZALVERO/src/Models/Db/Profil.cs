/*
 * Holds a connection profile as a SQLite row, built empty, from a name and address, or from
 * scanned QR settings. UpdateToCurrentProfil reloads an instance from the active profile, whose
 * position is stored through KeyValueHelper, and refreshes the menu label. The two directory
 * methods build per-profile storage paths from ProfilHelper.GetCurrentProfil rather than from the
 * instance they are called on.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Models.Db
{
    [Preserve(AllMembers = true)]
    public class Profil
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Naziv { get; set; }
        public string UrlAdresa { get; set; }
        public string WebSifra { get; set; }
        public string Sifra { get; set; }
        public string Ime { get; set; }
        public string Prezime { get; set; }
        public bool Bljeskalica { get; set; }
        public int DefaultKolicina { get; set; }
        public bool ScanOnDemand { get; set; }
        public string Login { get; set; }
        public string WandSifra { get; set; }
        public string Password { get; set; }
        public int TipNazivaArtikla { get; set; }

        public Profil() { }

        /// <summary>
        /// Copies every field, Id included.
        /// </summary>
        private Profil(Profil profil)
        {
            this.Id = profil.Id;
            this.Naziv = profil.Naziv;
            this.UrlAdresa = profil.UrlAdresa;
            this.WebSifra = profil.WebSifra;
            this.Sifra = profil.Sifra;
            this.Ime = profil.Ime;
            this.Prezime = profil.Prezime;
            this.Bljeskalica = profil.Bljeskalica;
            this.DefaultKolicina = profil.DefaultKolicina;
            this.ScanOnDemand = profil.ScanOnDemand;
            this.Login = profil.Login;
            this.WandSifra = profil.WandSifra;
            this.Password = profil.Password;
            this.TipNazivaArtikla = profil.TipNazivaArtikla;
        }

        public Profil(string naziv = "", string urladresa = "")
        {
            this.Naziv = naziv;
            this.UrlAdresa = urladresa;
            this.TipNazivaArtikla = 0; //1 = DodatniNaziv, 0 = kao do sad;
        }

        public Profil(PostavkeProfilaScan qrPostavke)
        {
            this.UrlAdresa = qrPostavke.WebAdresa;
            this.Ime = qrPostavke.Ime;
            this.Prezime = qrPostavke.Prezime;
            this.WebSifra = qrPostavke.WebSifra;
            this.Login = qrPostavke.WandUser;

            int indeksPocetka = UrlAdresa.IndexOf("://") + 3;
            int indeksZavrsetka = UrlAdresa.IndexOf(".");

            if (indeksPocetka < indeksZavrsetka) 
                this.Naziv = UrlAdresa.Substring(indeksPocetka, indeksZavrsetka - indeksPocetka);
            else
                this.Naziv = $"{qrPostavke.NazivProfila}{qrPostavke.Prezime.FirstOrDefault()}";
        }


        /// <summary>
        /// Compares eight fields by value and ignores Id, Sifra, Password, Bljeskalica,
        /// DefaultKolicina and ScanOnDemand, so rows that differ only in those count as equal.
        /// </summary>
        public bool IsEqual(Profil _profil)
        {
            return (this.Naziv == _profil.Naziv) &&
                (this.UrlAdresa == _profil.UrlAdresa) &&
                (this.Ime == _profil.Ime) &&
                (this.Prezime == _profil.Prezime) &&
                (this.WebSifra == _profil.WebSifra) &&
                (this.Login == _profil.Login) &&
                (this.WandSifra == _profil.WandSifra) &&
                (this.TipNazivaArtikla == _profil.TipNazivaArtikla);
        }

        public void UpdateToCurrentProfil()
        {
            try
            {
                // The stored value serves as an index into the list from SelectAllProfil and is
                // not matched against Id; -1 means no profile is active.
                int currentProfilId = KeyValueHelper.GetIntByKey(ZALVERO.Shared.Constants.TypeOfKey.AktivniProfil);

                if (currentProfilId != -1)
                {
                    IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
                    Profil profil = fileHelper.SelectAllProfil()[currentProfilId];
                    // Sifra, Password, Bljeskalica and DefaultKolicina are not copied and keep
                    // their current values.
                    this.Id = profil.Id;
                    this.Naziv = profil.Naziv;
                    this.UrlAdresa = profil.UrlAdresa;
                    this.WebSifra = profil.WebSifra;
                    this.Ime = profil.Ime;
                    this.Prezime = profil.Prezime;
                    this.ScanOnDemand = profil.ScanOnDemand;
                    this.Login = profil.Login;
                    this.WandSifra = profil.WandSifra;
                    this.TipNazivaArtikla = profil.TipNazivaArtikla;

                    IzbornikPage.UpdateProfilLabel(profil);
                }
                else
                {
                    // With no active profile, the text fields are blanked and TipNazivaArtikla is
                    // reset, but Id and ScanOnDemand keep their values.
                    this.Naziv = string.Empty;
                    this.UrlAdresa = string.Empty;
                    this.WebSifra = string.Empty;
                    this.Ime = string.Empty;
                    this.Prezime = string.Empty;
                    this.Login = string.Empty;
                    this.WandSifra = string.Empty;
                    this.TipNazivaArtikla = 0;

                    IzbornikPage.UpdateProfilLabel(null);
                }
            }
            catch
            {
                // Any exception, such as a stored index with no matching profile, clears the same
                // fields but leaves the menu label as it was.
                this.Naziv = string.Empty;
                this.UrlAdresa = string.Empty;
                this.WebSifra = string.Empty;
                this.Ime = string.Empty;
                this.Prezime = string.Empty;
                this.Login = string.Empty;
                this.WandSifra = string.Empty;
                this.TipNazivaArtikla = 0;
            }
        }

        public string GetCurrentNarudzbaDir()
        {
            Profil currentProfil = ProfilHelper.GetCurrentProfil();
            if (currentProfil == null) return null;

            string subDir1 = currentProfil.UrlAdresa.Replace("https://", string.Empty).Replace("http://", string.Empty);
            string subDir2 = currentProfil.Ime + "_" + currentProfil.Prezime;
            return Path.Combine("NAR/", subDir1, subDir2);
        }

        /// <summary>
        /// Uses the same layout as GetCurrentNarudzbaDir, rooted at "INV/".
        /// </summary>
        public string GetCurrentInventuraDir()
        {
            Profil currentProfil = ProfilHelper.GetCurrentProfil();
            if (currentProfil == null) return null;

            string subDir1 = currentProfil.UrlAdresa.Replace("https://", string.Empty).Replace("http://", string.Empty);
            string subDir2 = currentProfil.Ime + "_" + currentProfil.Prezime;
            return Path.Combine("INV/", subDir1, subDir2);
        }

    }
}
