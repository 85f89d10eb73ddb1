/*
 * Checks settings against the server replacement: receipt delivery by e-mail, password change and
 * e-mail change. LogIn and ChangePassword append a wait so that late server replies are part of
 * the returned text. SoftCopyChecked reads the toggle straight from the view tree instead of the
 * screen dump. Each test restarts the server in finally, so changed settings do not leak into
 * later tests.
 */
using Android.Widget;
using AndroidStandIn;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>Settings: receipt delivery, password and e-mail change, against the server replacement.
    /// Each test that changes the server's state starts a new (reseeded) server at its end.</summary>
    [Collection("phone")]
    public class SettingsTests
    {
        readonly PhoneFixture _F;

        public SettingsTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
        }

        /// <summary>Logs in and waits for the replies (the first login of a run may take longer than a command's settling).</summary>
        string LogIn(string number, string password)
        {
            // Both screens are concatenated, so assertions see text from either one.
            return _F.LogIn(number, password) + _F.Phone.Do("wait");
        }

        void OpenSettings(string number, string password)
        {
            Assert.Contains("== MainActivity", LogIn(number, password));
            _F.Phone.Do("menu nav_main_settings");
            _F.Phone.Do("wait");
        }

        void SwitchSoftCopy()
        {
            _F.Phone.Do("tap fieldSoftCopy");
            _F.Phone.Do("wait");
        }

        bool SoftCopyChecked()
        {
            // The path addresses the switch inside the fieldSoftCopy row. The cast throws if that
            // view is not a CompoundButton.
            return ((CompoundButton)_F.Phone.FindById("fieldSoftCopy/swToggle")).Checked;
        }

        void LogOut()
        {
            _F.Phone.Do("menu nav_main_exit");
            // Confirming the exit dialog must land on the start screen.
            Assert.StartsWith("== GroStartActivity", _F.Phone.Do("tap Да"));
        }

        string ChangePassword(string oldPassword, string newPassword)
        {
            _F.Phone.Do("tap fieldChangePassword");
            _F.Phone.Do("type etOldPassword " + oldPassword);
            _F.Phone.Do("type etNewPassword " + newPassword);
            // The OK output and the screen after the wait are joined, so a message shown after the
            // reply is still caught.
            return _F.Phone.Do("tap OK") + _F.Phone.Do("wait");
        }

        [Fact]
        public void ReceiptByEmailSwitchedOffAndBackIsKeptByTheServer()
        {
            try
            {
                OpenSettings("20030040", "qwerty");
                Assert.True(SoftCopyChecked());
                SwitchSoftCopy();
                Assert.False(SoftCopyChecked());
                // Logging out and back in shows the state the server returns, not just the local
                // toggle.
                LogOut();

                OpenSettings("20030040", "qwerty");
                Assert.False(SoftCopyChecked());
                SwitchSoftCopy();
                Assert.True(SoftCopyChecked());
                LogOut();

                OpenSettings("20030040", "qwerty");
                Assert.True(SoftCopyChecked());
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void ChangedPasswordLogsInAndTheOldOneIsRefused()
        {
            try
            {
                OpenSettings("123456789", "123456");
                Assert.Contains("Пароль изменён", ChangePassword("123456", "654321"));
                LogOut();

                // The old password is refused and the phone stays on the login screen. Back then
                // leaves the error before the new password is tried.
                var s = LogIn("123456789", "123456");
                Assert.Contains("Неверный номер лицевого счёта или пароль", s);
                Assert.IsType<FenreLio.Droid.LoginActivity>(Host.CurrentActivity);
                _F.Phone.Do("back");
                Assert.Contains("== MainActivity", LogIn("123456789", "654321"));
                LogOut();
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void ChangedEmailShowsInAccountDetails()
        {
            try
            {
                OpenSettings("123456789", "123456");
                _F.Phone.Do("tap fieldChangeEmail");
                _F.Phone.Do("type etNewEmail ivan.new@example.org");
                // the phone turned: the dialog comes back with the typed address
                Assert.Contains("EditText#etNewEmail [ivan.new@example.org]", _F.Phone.Do("recreate"));
                // The confirmation may arrive after the reply, hence the joined wait.
                Assert.Contains("Адрес e-mail изменён", _F.Phone.Do("tap OK") + _F.Phone.Do("wait"));
                // The account details screen must show the new address.
                Assert.Contains("\"ivan.new@example.org\"", _F.Phone.Do("menu nav_main_account"));
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void WrongCurrentPasswordIsRefusedAndNothingIsSent()
        {
            try
            {
                OpenSettings("123456789", "123456");
                var s = ChangePassword("111111", "654321");
                Assert.Contains("Неверный текущий пароль", s);
                // The refused change must leave no dialog open.
                Assert.DoesNotContain("-- dialog", s);
                LogOut();
                // The old password still logs in, showing that nothing was changed on the server.
                Assert.Contains("== MainActivity", LogIn("123456789", "123456"));
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }
    }
}
