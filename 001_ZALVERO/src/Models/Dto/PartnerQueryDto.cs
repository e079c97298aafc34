/*
 * Partner search request that extends Poruka with a search value and a search type name. An enum
 * and its string form convert both ways, and OIB is the fallback for anything unrecognised.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using ZALVERO.Models.SolnevanJson;

namespace ZALVERO.Models.Dto
{
    [Preserve(AllMembers = true)]
    public class PartnerQueryDto : Poruka
    {
        [JsonProperty(PropertyName = "value")]
        public string Value { get; private set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; private set; }

        public PartnerQueryDto(string _value, PartnerQueryType _type)
        {
            Value = _value;
            Type = GetPartnerQueryTypeName(_type);
        }

        /// <summary>
        /// Any enum value other than OIB or Naziv serializes as "OIB".
        /// </summary>
        private string GetPartnerQueryTypeName(PartnerQueryType _type)
        {
            switch (_type)
            {
                case PartnerQueryType.OIB:
                    return "OIB";
                case PartnerQueryType.Naziv:
                    return "Naziv";
                default:
                    return "OIB";
            }
        }
        /// <summary>
        /// Only the exact, case-sensitive strings "OIB" and "Naziv" are recognised. Non-string
        /// input, null or any other text returns OIB.
        /// </summary>
        public static PartnerQueryType GetPartnerQueryTypeByObject(object input)
        {
            if (input is string)
            {
                switch (input as string)
                {
                    case "OIB":
                        return PartnerQueryType.OIB;
                    case "Naziv":
                        return PartnerQueryType.Naziv;
                }
            }
            return PartnerQueryType.OIB;
        }
    }
}
