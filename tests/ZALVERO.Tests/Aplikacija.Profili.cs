using AndroidStandIn;

namespace ZALVERO.Tests
{
    public sealed partial class Aplikacija
    {
        /// <summary>The user closes the app and taps its icon again: the same data, a new start through MainActivity.</summary>
        public void PonovoPokreni()
        {
            Dialogs.Clear();
            Screen.Clear();
            Launcher.Start(typeof(ZALVERO.Droid.MainActivity).Assembly);
            CekajStranicu("Login");
        }
    }
}
