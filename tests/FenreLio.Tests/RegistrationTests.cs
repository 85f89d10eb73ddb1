/*
 * Runs password recovery, quick registration and the full registration request against the server
 * replacement. Until sends one command and then repeats "wait 2" up to 15 times until Shows finds
 * the text either on the screen or in the latest snackbar. OpenRequestForm reaches the request
 * form through quick registration of an account without contacts, and SendRequest fills and sends
 * it. Restore logs out, clears the app's registration state and restarts the server; each test
 * that changes state calls it in finally.
 */
using System.Linq;
using AndroidStandIn;
using FenreLio.Registration;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>Password recovery, quick and full registration, the request's status and its background check,
    /// against the server replacement (300400500 and 300400501 are not registered yet).</summary>
    [Collection("phone")]
    public class RegistrationTests
    {
        readonly PhoneFixture _F;

        public RegistrationTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
        }

        /// <summary>A command, then waits (bounded) until the screen or the last snackbar shows the text.</summary>
        string Until(string command, string text)
        {
            var s = _F.Phone.Do(command);
            // At most 16 reads in total: the command itself plus 15 waits.
            for (int i = 0; i < 15 && !Shows(s, text); i++)
                s = _F.Phone.Do("wait 2");
            // Fails with the whole last screen in the message, so a timeout shows what was on the
            // phone instead.
            Assert.True(Shows(s, text), "'" + text + "' is not shown:\n" + s);
            return s;
        }

        static bool Shows(string screen, string text)
        {
            // Host state is read on the UI loop through Invoke. An empty snackbar list yields "",
            // so the check is simply false.
            return screen.Contains(text) || UiLoop.Main.Invoke(() => Host.Snackbars.LastOrDefault()?.Text ?? "").Contains(text);
        }

        /// <summary>The request form, reached as a user does: quick registration of 300400501 (no phone or e-mail) offers it.</summary>
        void OpenRequestForm()
        {
            _F.Phone.Do("tap buttonPersonalArea");
            _F.Phone.Do("tap linkRegister");
            _F.Phone.Do("type etAccount 300400501");
            // The server's reply that this account has neither phone nor e-mail is what offers the
            // request form.
            Until("tap btNext", "В лицевом счёте нет телефона или e-mail");
            Until("tap Заявка", "== RegistrationActivity");
        }

        /// <summary>A request for 300400501 with that name, city and street picked from the look-up; the status screen after it.</summary>
        string SendRequest(string name)
        {
            OpenRequestForm();
            _F.Phone.Do("type fieldAccount 300400501");
            _F.Phone.Do("type fieldName " + name);
            _F.Phone.Do("type fieldEmail kuznetsova@example.org");
            // Typing two letters triggers the city look-up. The wait lasts until the drop-down
            // lists all three cities, and index 1 is picked next.
            Until("type cityView Бу", "drop-down: 0 Бугуруслан | 1 Бузулук | 2 Оренбург");
            _F.Phone.Do("select cityView 1");
            Until("type streetView Раб", "drop-down: 0 ул. Рабочая");
            _F.Phone.Do("select streetView 0");
            _F.Phone.Do("type fieldHouse 7");
            _F.Phone.Do("type fieldPassSeries 5301");
            _F.Phone.Do("type fieldPassNumber 123456");
            // The date is typed as bare digits, day, month and year.
            _F.Phone.Do("type fieldPassDate 15032010");
            _F.Phone.Do("type fieldPassOffice ОУФМС по Оренбургской обл.");
            return Until("tap btSend", "== RegistrationStatusActivity");
        }

        /// <summary>Logged out, the seeded server again, and no registration request in the app.</summary>
        void Restore()
        {
            try
            {
                // The reset and the restart sit in finally so they happen even if ToStart's
                // assertion fails.
                _F.ToStart();
            }
            finally
            {
                // The registration state is reset on the UI loop, like other reads of app state.
                UiLoop.Main.Invoke(() => AppLk.RegistrationManager.ResetState());
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void RecoverPasswordOfRegisteredAccountThenUnknownNumberShowsError()
        {
            try
            {
                _F.Phone.Do("tap buttonPersonalArea");
                _F.Phone.Do("type etLogin 123456789");
                // The number typed on the login screen must carry over to the recovery screen.
                var s = _F.Phone.Do("tap linkRecoveryPassword");
                Assert.Contains("etLogin [123456789]", s);
                Until("tap btRecover", "Новый пароль отправлен на e-mail");

                // The same field is retyped with a number the server does not know.
                _F.Phone.Do("type etLogin 999999999");
                Until("tap btRecover", "Лицевой счёт не найден");
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void QuickRegistrationWrongEmailShowsMessageThenRightOneLogsIn()
        {
            try
            {
                _F.Phone.Do("tap buttonPersonalArea");
                Assert.StartsWith("== QuickRegistrationActivity", _F.Phone.Do("tap linkRegister"));
                _F.Phone.Do("type etAccount 300400500");
                _F.Phone.Do("type etEmail petrov@example.org");
                _F.Phone.Do("type etPhone +7 903 555-77-88");
                // The e-mail does not match the one the server holds for the account, so
                // registration stops with a message.
                Until("tap btNext", "Адрес электронной почты не совпадает");

                _F.Phone.Do("type etEmail sidorov@example.org");
                // The password field appears once the e-mail matches.
                Until("tap btNext", "etPassword");
                _F.Phone.Do("type etPassword secret1");
                Until("tap btRegister", "== MainActivity");
                // The number is compared as a uint, hence the u suffix.
                Assert.Equal(300400500u, AppLk.AccountManager.CurrentAccount.Number);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void FullRequestMatchingAccountIsApprovedThenPasswordLogsIn()
        {
            try
            {
                // The full name matches the account's data, so the request is approved straight
                // away.
                var s = SendRequest("Кузнецова Мария Олеговна");
                Assert.Contains("Заявка одобрена", s);
                _F.Phone.Do("type etPassword secret1");
                Until("tap btComplete", "== MainActivity");
                Assert.Equal(300400501u, AppLk.AccountManager.CurrentAccount.Number);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void RequestNotMatchingAccountNeedsSpecificationThenSpecifiedIsApproved()
        {
            try
            {
                // A shortened name does not match, so the request waits, and a refresh reports
                // which field differs.
                var s = SendRequest("Кузнецова Мария");
                Assert.Contains("Заявка отправлена и ожидает рассмотрения", s);
                s = Until("tap btRefresh", "Заявку нужно уточнить");
                Assert.Contains("Не совпадают с данными лицевого счёта: ФИО", s);

                // The form opens again already filled with the earlier values.
                s = _F.Phone.Do("tap btSpecify");
                Assert.Contains("[Кузнецова Мария]", s);
                Assert.Contains("[ул. Рабочая]", s);
                _F.Phone.Do("type fieldName Кузнецова Мария Олеговна");
                s = Until("tap btSend", "== RegistrationStatusActivity");
                Assert.Contains("Заявка одобрена", s);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void AfterBootTheJobPostsTheNewStatusAndTheNotificationOpensStatusScreen()
        {
            try
            {
                SendRequest("Кузнецова Мария");
                // Two backs leave the status screens before the boot is simulated.
                _F.Phone.Do("back");
                _F.Phone.Do("back");
                _F.Phone.Do("boot");
                // Runs the scheduled jobs until the notification about the changed status appears.
                var s = Until("jobs", "Заявка на регистрацию требует уточнения данных.");
                // Index of the notification posted last.
                int n = UiLoop.Main.Invoke(() => Host.Notifications.Count) - 1;
                s = Until("notify " + n, "== RegistrationStatusActivity");
                Assert.Contains("Заявку нужно уточнить", s);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void EmptyRequiredFieldIsRefusedWithItsMessageAndNothingIsSent()
        {
            // This test has no Restore: nothing is sent, and the registration status must still be
            // unknown.
            OpenRequestForm();
            _F.Phone.Do("type fieldAccount 300400501");
            var s = _F.Phone.Do("tap btSend");
            Assert.Contains("Укажите ФИО", s);
            Assert.StartsWith("== RegistrationActivity", s);
            Assert.Equal(ERegistrationStatus.unknown, AppLk.RegistrationManager.Status);
        }
    }
}
