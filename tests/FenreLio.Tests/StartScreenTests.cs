/*
 * Exercises the start screen's buttons, the office and emergency directories, the site link and
 * leaving the app. The constructor returns to the start screen and clears the recorded outside
 * intents, so each test checks only the intents it caused itself.
 */
using System.Linq;
using AndroidStandIn;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>The jobs of the start screen, driven as a user drives them on the device.</summary>
    [Collection("phone")]
    public class StartScreenTests
    {
        readonly PhoneFixture _F;

        public StartScreenTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
            Host.OutsideIntents.Clear();
        }

        [Fact]
        public void LauncherOpensStartScreenWithoutError()
        {
            // The fixture captured this screen at launch, so it is checked whatever order the
            // tests run in.
            var s = _F.FirstScreen;
            Assert.StartsWith("== GroStartActivity", s);
            // The screen dump must contain no "!" at all.
            Assert.DoesNotContain("!", s);
            foreach (var id in new[] { "#buttonSingleWindow", "#buttonEmergency", "#buttonPersonalArea", "#linkSite" })
                Assert.Contains(id, s);
        }

        [Fact]
        public void OfficesDirectoryShowsDistrictOfficeAndItsLinks()
        {
            _F.Phone.Do("tap buttonSingleWindow");
            // Tapping the location field opens a dialog that lists the districts.
            var dialog = _F.Phone.Do("tap fieldInputLocation");
            Assert.Contains("Адамовский район", dialog);
            var s = _F.Phone.Do("tap Адамовский район");
            Assert.StartsWith("== GroSingleWindowActivity", s);
            Assert.Contains("#tvMain \"г. Гай, ул. Примерная, д. 8\"", s);
            Assert.Contains("#tvMain \"+7 (000) 000-00-15\"", s);

            _F.Phone.Do("tap fieldInfoPhone1");
            _F.Phone.Do("tap buttonSendRequest");
            // Intents are recorded in order. The dialled number is written differently from the
            // number shown on the screen.
            Assert.Equal(new[] { "android.intent.action.DIAL tel:+7 000 0000015", "android.intent.action.VIEW https://regional-gas.example/services/zayavki/index.php" },
                Host.OutsideIntents.Select(i => i.Action + " " + i.Data));
        }

        [Fact]
        public void EmergencyShowsNumberLocalServiceAndWhatToDo()
        {
            var s = _F.Phone.Do("tap buttonEmergency");
            Assert.Contains("#textViewPhone \"104\"", s);
            _F.Phone.Do("tap fieldInputLocation");
            s = _F.Phone.Do("tap Орск");
            Assert.Contains("#tvMain \"ул. Примерная, д. 9\"", s);
            Assert.Contains("#tvMain \"+7 (000) 000-00-50\"", s);
            _F.Phone.Do("tap textViewPhone");
            _F.Phone.Do("tap fieldPhone");
            // The emergency number comes first, then the local service's phone.
            Assert.Equal(new[] { "android.intent.action.DIAL tel:104", "android.intent.action.DIAL tel:+7 000 000-00-50" },
                Host.OutsideIntents.Select(i => i.Action + " " + i.Data));

            s = _F.Phone.Do("tap textViewUserOrder");
            Assert.StartsWith("== GroEmergencyUserInfoActivity", s);
            Assert.Contains("газ", s);
        }

        [Fact]
        public void SiteLinkOpensBrowserAndBackTwiceLeavesTheApp()
        {
            _F.Phone.Do("tap linkSite");
            Assert.Equal("android.intent.action.VIEW https://regional-gas.example/", Host.OutsideIntents.Select(i => i.Action + " " + i.Data).Single());

            // The first back only shows the exit hint and stays on the start screen.
            var s = _F.Phone.Do("back");
            Assert.Contains("Нажмите «Назад» ещё раз, чтобы выйти", s);
            Assert.IsType<FenreLio.Droid.GroStartActivity>(Host.CurrentActivity);
            _F.Phone.Do("back");
            // The second back closes the app. The next test's ToStart relaunches it because no
            // activity is left.
            Assert.Null(Host.CurrentActivity);
        }

        [Fact]
        public void PersonalAreaOpensLoginScreen()
        {
            var s = _F.Phone.Do("tap buttonPersonalArea");
            Assert.StartsWith("== LoginActivity", s);
            Assert.Contains("#etLogin", s);
            Assert.Contains("#etPassword", s);
        }
    }
}
