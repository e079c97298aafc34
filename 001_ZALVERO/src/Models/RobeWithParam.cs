/*
 * List form of RobaWithParam: several Roba items that share the same two settings.
 */
using ZALVERO.Shared.Constants;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class RobeWithParam
    {
        public List<Roba> Robe { get; set; }
        public TipBlagajne ZalihaMinus { get; set; }
        public PrikazZalihePOS PrikazRaspoloziveZalihe { get; set; }
        /// <summary>
        /// Leaves Robe null.
        /// </summary>
        public RobeWithParam() { }
        public RobeWithParam(RobaWithParam input)
        {
            // A null input still yields one placeholder item with a fixed name plus the Minus and
            // Zaliha settings, so this constructor always produces a one-item list.
            if (input == null)
            {
                Robe = new List<Roba>() { new Roba() { Naziv = "Nepoznati artikl" } };
                ZalihaMinus = TipBlagajne.Minus;
                PrikazRaspoloziveZalihe = PrikazZalihePOS.Zaliha;
            }
            else
            {
                // The list holds input.Roba exactly as passed.
                Robe = new List<Roba>() { input.Roba };
                ZalihaMinus = input.ZalihaMinus;
                PrikazRaspoloziveZalihe = input.PrikazRaspoloziveZalihe;
            }
        }
    }
}
