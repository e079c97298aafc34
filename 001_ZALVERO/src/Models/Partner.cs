/*
 * Builds a tree of partners from a flat DTO list, placing each partner under the one whose
 * PartnerID equals its CentralaID. GetHierarchyFromDtoList starts from partners with CentralaID 0
 * and calls SetChildren. SetChildren recurses and returns every ID it placed, so the caller can
 * collect the partners it did not place and add them at the top level.
 */
using ZALVERO.Models.Dto;
using System.Collections.Generic;
using System.Linq;

namespace ZALVERO.Models
{
    public class Partner : PartnerDto
    {
        public List<Partner> Children { get; set; }

        /// <summary>
        /// Copies the DTO fields; Children stays null until SetChildren finds at least one child.
        /// </summary>
        public Partner(PartnerDto partner)
        {
            PartnerID = partner.PartnerID;
            Naziv = partner.Naziv;
            CentralaID = partner.CentralaID;
            OIB = partner.OIB;
            Adresa1 = partner.Adresa1;
            Adresa2 = partner.Adresa2;
            Grad = partner.Grad;
            PostanskiBroj = partner.PostanskiBroj;
        }

        /// <summary>
        /// Returns the IDs of all descendants placed under this partner, depth first; a centralaId
        /// of 0 or an empty list gives an empty result.
        /// </summary>
        public IEnumerable<int> SetChildren(int centralaId, IEnumerable<PartnerDto> partneri)
        {
            var addedPartners = new List<int>();

            if (centralaId != 0 && partneri != null && partneri.Any())
            {
                List<PartnerDto> children = partneri.Where(p => p.CentralaID == centralaId).ToList();
                if (children != null && children.Any())
                {
                    Children = new List<Partner>();
                    foreach (var item in children)
                    {
                        var p = new Partner(item);
                        addedPartners.Add(item.PartnerID);
                        addedPartners.AddRange(p.SetChildren(item.PartnerID, partneri));
                        Children.Add(p);
                    }
                }
            }
            return addedPartners;
        }

        /// <summary>
        /// Example: A(1, CentralaID 0), B(2, 1), C(3, 2), D(4, 9) gives [A &gt; B &gt; C, D]; D's
        /// parent is absent, so D is added flat.
        /// </summary>
        public static IEnumerable<Partner> GetHierarchyFromDtoList(IEnumerable<PartnerDto> source)
        {
            if (source == null || !source.Any())
            {
                return Enumerable.Empty<Partner>();
            }

            var roditeljskiPartneri = source.Where(p => p.CentralaID == 0);
            var addedPartners = roditeljskiPartneri.Select(p => p.PartnerID).ToList();

            var result = new List<Partner>();
            foreach (var roditeljski in roditeljskiPartneri)
            {
                var partner = new Partner(roditeljski);
                // The filter is lazy and reads addedPartners when SetChildren enumerates it, so
                // partners placed under earlier roots are skipped.
                addedPartners.AddRange(partner.SetChildren(roditeljski.PartnerID, source.Where(p => !addedPartners.Contains(p.PartnerID))));
                result.Add(partner);
            }

            var djecaPartneri = source.Where(o => !addedPartners.Contains(o.PartnerID));
            if (djecaPartneri != null && djecaPartneri.Any())
            {
                foreach (var dijete in djecaPartneri)
                {
                    var partner = new Partner(dijete);
                    result.Add(partner);
                }
            }

            return result;
        }
    }
}
