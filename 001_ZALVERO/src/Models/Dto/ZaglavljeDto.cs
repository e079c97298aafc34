/*
 * Document header sent as the "zaglavlje" part of a DokumentDto: partner, document id, type,
 * warehouse and an optional note, under lowercase JSON names.
 */
using ZALVERO.Models.Shared;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Dto
{
    [Preserve(AllMembers = true)]
    public class ZaglavljeDto
    {
        [JsonProperty(PropertyName = "partnerid")]
        public int PartnerID { get; set; }
        [JsonProperty(PropertyName = "dokumentid")]
        public int DokumentId { get; set; }
        [JsonProperty(PropertyName = "tip")]
        public TipDokumenta Tip { get; set; }
        [JsonProperty(PropertyName = "skladiste")]
        public string Skladiste { get; set; }
        /// <summary>
        /// A null Napomena is omitted from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "napomena", NullValueHandling = NullValueHandling.Ignore)]
        public string Napomena { get; set; }

        /// <summary>
        /// Serializacija json objekta
        /// </summary>
        public ZaglavljeDto() { }

        /// <summary>
        /// Povrat POV/KOU
        /// </summary>
        /// <param name="dokument"></param>
        public ZaglavljeDto(DokumentBase dokument)
        {
            // Copies the header fields from the document; a null dokument throws. DokumentId may
            // later be overwritten with the server's id while chunks are sent.
            PartnerID = dokument.PartnerID;
            DokumentId = dokument.DokumentId;
            Tip = dokument.Tip;
            Skladiste = dokument.Skladiste;
            Napomena = dokument.Napomena;
        }
    }
}
