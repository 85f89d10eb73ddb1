/*
 * Logs in with a wrong password, then the right one, then exits, checking the screen dumps and the
 * account manager after each step.
 */
using AndroidStandIn;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>Logging in to the personal area and out again, against the server replacement.</summary>
    [Collection("phone")]
    public class LoginTests
    {
        readonly PhoneFixture _F;

        public LoginTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
        }

        [Fact]
        public void WrongPasswordShowsServersErrorThenRightOneOpensAccountAndExitLogsOut()
        {
            _F.Phone.Do("tap buttonPersonalArea");
            _F.Phone.Do("type etLogin 123456789");
            _F.Phone.Do("type etPassword 000000");
            var s = _F.Phone.Do("tap btLogin");
            Assert.Contains("snackbar", s);
            Assert.Contains("Неверный номер лицевого счёта или пароль", s);
            // The refused login leaves LoginActivity current, so the back command returns to the
            // start screen before the fixture's login.
            Assert.IsType<FenreLio.Droid.LoginActivity>(Host.CurrentActivity);

            _F.Phone.Do("back");
            s = _F.LogIn("123456789", "123456");
            Assert.StartsWith("== MainActivity", s);
            // The successful login must mark the current account as logged in.
            Assert.True(AppLk.AccountManager.CurrentAccount.IsLogin);

            _F.Phone.Do("menu nav_main_exit");
            // Confirming the exit dialog returns to the start screen and clears the current
            // account.
            s = _F.Phone.Do("tap Да");
            Assert.StartsWith("== GroStartActivity", s);
            Assert.Null(AppLk.AccountManager.CurrentAccount);
        }
    }
}
