/*
 * Gates features on the installed 4D Wand version. Each property is a threshold compared against
 * App.WandVerzija, and the async helper warns the user when a threshold is not met.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public static class WandVersion
    {
		public static int PrikazMPCijena => 2203211;
        public static int PrikazViseKontaManager => 2206021;
        public static int PripremaPrimke => 2206271;
        public static int Povrati => 2208291;
        public static int StanjaPOS => 2209051;

        public static bool Check(int verzijaZaProvjeru)
        {
			// The comparison is inclusive: a WandVerzija equal to the threshold passes.
			return App.WandVerzija >= verzijaZaProvjeru;
        }

        public static async System.Threading.Tasks.Task<bool> ShowMessageIfOldVersion(Page page, int verzijaZaProvjeru)
        {
			bool versionCheck = Check(verzijaZaProvjeru);
			// The alert is awaited, so the caller receives false only after the user dismisses it.
			if (!versionCheck)
			{
				await page.DisplayAlert("Napomena", $"Vaš 4D Wand je na staroj verziji v.{App.WandVerzija}\n\n" +
                "Osvježite 4D Wand na zadnju verziju, kako biste mogli koristiti nove funkcionalnosti.",
                "OK");
			}
			return versionCheck;
        }
    }
}
