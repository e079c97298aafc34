/*
 * Request body for checking one serial or lot number. The constructor pairs the number with the
 * RobaId of whichever kind of line is passed and sends it as a one-element "serijskilotlista".
 */
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.PripremePrimki;
using ZALVERO.Models.Shared;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaValidateSerijskiLot : Poruka
    {
        [JsonProperty(PropertyName = "serijskilotlista")]
        public List<ValidateSerijskiLot> ListaSerijskiLot { get; set; }

        public PorukaValidateSerijskiLot(string broj, object stavka)
        {
            // Concrete line types are tested before StavkaBase. Any other object leaves
            // ListaSerijskiLot null, which serializes as null unless the serializer settings drop
            // null values.
            if (stavka is StavkaNalogaZaSlaganje slaganje)
            {
                ListaSerijskiLot = new List<ValidateSerijskiLot>()
                {
                    new ValidateSerijskiLot(broj, slaganje.RobaId)
                };
            }
            else if (stavka is StavkaPripremePrimke priprema)
            {
                ListaSerijskiLot = new List<ValidateSerijskiLot>()
                {
                    new ValidateSerijskiLot(broj, priprema.RobaId)
                };
            }
            else if (stavka is StavkaBase stavkaBase)
            {
                ListaSerijskiLot = new List<ValidateSerijskiLot>()
                {
                    new ValidateSerijskiLot(broj, stavkaBase.RobaId)
                };
            }
        }
    }
}
