using System.Collections.Generic;
using ZALVERO.Models.Manager;

namespace ZALVERO.Models.Dto
{
    /// <summary>
    /// Pairs the list with its Info. Both stay null until assigned.
    /// </summary>
    public class DnevniPrometiPOSDto
    {
        /// <summary>
        /// Lista artikala i pripadajućih prometa
        /// </summary>
        public List<PrometPOS> DnevniPrometi { get; set; }

        /// <summary>
        /// Info objekt sa datumom posljednjeg ažuriranja
        /// </summary>
        public InfoDto Info { get; set; }
    }
}
