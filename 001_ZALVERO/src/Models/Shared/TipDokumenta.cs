namespace ZALVERO.Models.Shared
{
    /// <summary>
    /// Sparse explicit codes; the default value 0 is none of them, so check for unset values.
    /// </summary>
    public enum TipDokumenta
    {
        /// <summary>
        /// Narudzba dobavljaču
        /// </summary>
        PRP = 15,
        /// <summary>
        /// Narudžba kupca
        /// </summary>
        STO = 59,
        /// <summary>
        /// Komisiona
        /// </summary>
        KOU = 68,
        /// <summary>
        /// POS dokument
        /// </summary>
        SLA = 122
    }
}
