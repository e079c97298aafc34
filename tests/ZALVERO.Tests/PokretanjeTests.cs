/*
 * Runs the app's first start without a stored PIN. The Setup page shows two entries, the PIN and
 * its repeat. The tests check that PINs that differ keep the user on Setup, and that equal ones
 * open the Izbornik page and store the PIN under its key.
 */
using AndroidStandIn;
using Xunit;

namespace ZALVERO.Tests
{
    /// <summary>The start through MainActivity, the permissions page and the first-run PIN.</summary>
    public class PokretanjeTests
    {
        [Fact]
        public void FirstStartAsksForPermissionsThenForANewPin()
        {
            using var app = Aplikacija.Pokreni(saPinom: false);

            // The two entries are the PIN and its repeat; the next test types into them in that
            // order.
            Assert.Equal(2, app.Unosi().Count);
            Assert.True(Aplikacija.Na(() => App.Solnevan != null && App.Taskmania != null));
        }

        [Fact]
        public void DifferentPinsAreRefusedAndEqualOnesOpenTheMenu()
        {
            using var app = Aplikacija.Pokreni(saPinom: false);
            var unosi = app.Unosi();

            app.Upisi(unosi[0], "1234");
            app.Upisi(unosi[1], "4321");
            app.Klik("Potvrdi");
            app.CekajDijalog("PIN zaporke nisu usklađene.");
            Assert.Equal("Setup", app.Vrh.Title);

            // The same entry objects are reused after the refusal, which works only because the
            // Setup page stayed in place.
            app.Upisi(unosi[0], "1234");
            app.Upisi(unosi[1], "1234");
            app.Klik("Potvrdi");
            app.CekajStranicu("Izbornik");
            Assert.Equal("1234", Aplikacija.Na(() => Helpers.KeyValueHelper.GetValueByKey(Shared.Constants.TypeOfKey.PIN)));
        }
    }
}
