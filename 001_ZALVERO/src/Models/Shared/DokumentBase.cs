/*
 * Holds the header fields that every document kind shares, with a local row key kept apart from
 * DokumentId. Three switches turn the Tip value into text: one gives a short class code and two
 * give the same display names, one for this instance and one static for any type. Napomena raises
 * change notification so a bound view refreshes when the note is edited.
 */
using Xamarin.Forms.Internals;
using PropertyChanged;

using System;
using SQLite;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.Shared
{
    /// <summary>
    /// Preserve keeps every member from being stripped by the linker, because the SQLite and JSON
    /// mapping find properties by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public abstract class DokumentBase : BaseModel
    {
        /// <summary>
        /// SQLite assigns this key on insert because of AutoIncrement, while DokumentId is a
        /// separate value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public int DokumentId { get; set; }
        public int ProfilId { get; set; }
        public int PartnerID { get; set; }


        public string PartnerNaziv { get; set; }

        public int RedniBroj { get; set; }
        public TipDokumenta Tip { get; set; }
        public string Skladiste { get; set; }
        private string _napomena;
        public string Napomena
        {
            get { return _napomena; }
            set
            {
                _napomena = value;
                OnPropertyChanged(nameof(Napomena));
            }
        }
        /// <summary>
        /// The timestamp defaults to local time when the object is built, and later assignments
        /// overwrite it.
        /// </summary>
        public DateTime DateCreated { get; set; } = DateTime.Now;


        /// <summary>
        /// The four known types return their own code, and any other enum value returns "UNKNOWN"
        /// rather than throwing.
        /// </summary>
        public string GetKlasaNameByTipDok()
        {
            switch (Tip)
            {
                case TipDokumenta.KOU:
                    return "KOU";
                case TipDokumenta.STO:
                    return "STO";
                case TipDokumenta.PRP:
                    return "PRP";
                case TipDokumenta.SLA:
                    return "SLA";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Gives the same texts as GetNameByType but for this document's own Tip, so a wording
        /// change has to be made in both switches.
        /// </summary>
        public string GetTypeName()
        {
            switch (Tip)
            {
                case TipDokumenta.KOU:
                    return "Povrat robe izdane na komisiju (KOU)";
                case TipDokumenta.STO:
                    return "Povrat robe od kupca (STO)";
                case TipDokumenta.PRP:
                    return "Priprema primke";
                case TipDokumenta.SLA:
                    return "Nalog za slaganje";
                default:
                    return "Nedefinirani tip dokumenta";
            }
        }


        /// <summary>
        /// For example PRP gives "Priprema primke", and a value not listed falls through to
        /// "Nedefinirani tip dokumenta".
        /// </summary>
        public static string GetNameByType(TipDokumenta type)
        {
            switch (type)
            {
                case TipDokumenta.KOU:
                    return "Povrat robe izdane na komisiju (KOU)";
                case TipDokumenta.STO:
                    return "Povrat robe od kupca (STO)";
                case TipDokumenta.PRP:
                    return "Priprema primke";
                case TipDokumenta.SLA:
                    return "Nalog za slaganje";
                default:
                    return "Nedefinirani tip dokumenta";
            }
        }
    }
}
