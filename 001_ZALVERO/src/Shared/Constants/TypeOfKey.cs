/*
 * Gathers named string keys, grouped by feature under prefixes such as PRP_, POVRAT_, IOS_ and
 * Dospijeca_. Each key is a static readonly field rather than a const. Its value is therefore read
 * at run time and cannot serve as a switch case label or an attribute argument.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public static class TypeOfKey
	{
		/// <summary>
		/// Most keys equal their field name. Renaming a field leaves the key text unchanged, but
		/// editing the string produces a different key.
		/// </summary>
		public static readonly string AktivnoSkladisteSifra = "AktivnoSkladisteSifra";

		public static readonly string SifraPOS = "SifraPOS";
		public static readonly string SkladistePOS = "SkladistePOS";
		public static readonly string PosIni = "PosIni";

		public static readonly string BiometricAuthentication = "BiometricAuthentication";

		public static readonly string SortStavkiNaloga = "SortStavkiNaloga";
		public static readonly string SortSveStavke = "SortSveStavke";
		public static readonly string SortNaloga = "SortNaloga";

		public static readonly string SlozenoChecked = "SlozenoChecked";
		public static readonly string NeslozenoChecked = "NeslozenoChecked";
		public static readonly string DjelomicnoChecked = "DjelomicnoChecked";
		public static readonly string BulkScan = "BulkScan";

		/// <summary>
		/// Here the value differs from the field name and puts the prefix first. Any lookup must
		/// match NAR_Skladista_Zalihe, not SkladistaZaliheNAR.
		/// </summary>
		public static readonly string SkladistaZaliheNAR = "NAR_Skladista_Zalihe";
		public static readonly string AutoProvjeraArtikla = "AutoProvjeraArtikla";
		public static readonly string DefaultKolicina = "DefaultKolicina";
		public static readonly string ScanOnDemand = "ScanOnDemand";

		public static readonly string PIN = "PIN";

		public static readonly string AktivniProfil = "AktivniProfil";

		/// <summary>
		/// Both INFO keys likewise carry an INFO_ prefix and reorder the words, so their key text
		/// differs from the field names.
		/// </summary>
		public static readonly string RadnoSkladisteInfo = "INFO_RadnoSkladiste";
		public static readonly string SkladistaZaliheInfo = "INFO_Skladista_Zalihe";

		public static readonly string AutoCompleteUnosArtikla = "AutoCompleteUnosArtikla";

		public static readonly string SLA_PretragaOrUnos = "SLA_PretragaOrUnos";

		public static readonly string SamoDospjeleStavke = "SamoDospjeleStavke";

		public static readonly string IOS_KontoPotrazivanja = "IOS_KontoPotrazivanja";
		public static readonly string IOS_KontoDugovanja = "IOS_KontoDugovanja";

		public static readonly string Dospijeca_KontoPotrazivanja = "Dospijeca_KontoPotrazivanja";
		public static readonly string Dospijeca_KontoDugovanja = "Dospijeca_KontoDugovanja";

		public static readonly string DnevniPrometi_Sort = "DnevniPrometi_Sort";

		public static readonly string PRP_Sort = "PRP_Sort";
		public static readonly string PRP_SortStavki = "PRP_SortStavki";
		public static readonly string PRP_AktivnoSkladisteSifra = "PRP_AktivnoSkladisteSifra";
		public static readonly string PRP_PretragaOrUnos = "PRP_PretragaOrUnos";
		public static readonly string PRP_PretragaOrUnosScan = "PRP_PretragaOrUnosScan";

		public static readonly string POVRAT_PartnerQueryType = "POVRAT_PartnerQueryType";
		public static readonly string POVRAT_DefaultSkladiste = "POVRAT_DefaultSkladiste";
		public static readonly string POVRAT_DefaultTip = "POVRAT_DefaultTip";
	}
}
