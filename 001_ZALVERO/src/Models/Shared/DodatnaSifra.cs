/*
 * Stores an extra Sifra with a quantity for one document line. It is tied to that line by document
 * id, line id and document type, and both the line constructor and UskladiDokumentIdStavkaId set
 * all three.
 */
using ZALVERO.Models.PripremePrimki;
using SQLite;

namespace ZALVERO.Models.Shared
{
    public class DodatnaSifra : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public long? Id { get; set; }
        public int DokumentId { get; set; }
        public TipDokumenta TipDok { get; set; }
        public int StavkaId { get; set; }
        public string Sifra { get; set; }
        public decimal Kolicina { get; set; }

        public DodatnaSifra() { }

        /// <summary>
        /// When built from a StavkaPripremePrimke the type is always PRP, while Sifra stays null
        /// and Kolicina stays zero until set.
        /// </summary>
        public DodatnaSifra(StavkaPripremePrimke stavka)
        {
            this.DokumentId = stavka.PrpId;
            this.StavkaId = stavka.StavkaId;
            this.TipDok = TipDokumenta.PRP;
        }

        internal void UskladiDokumentIdStavkaId(int dokId, int stavkaId, TipDokumenta tip)
        {
            DokumentId = dokId;
            StavkaId = stavkaId;
            TipDok = tip;
        }

        public override string ToString()
        {
            // The quantity shows group separators and two to three decimals, so 1234.5 prints as
            // 1,234.50 with comma grouping.
            return $"{{ Šifra: {Sifra},\n  Količina: {Kolicina:#,##0.00#} }},";
        }
    }

}
