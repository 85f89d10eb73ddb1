/*
 * Exercises the logged-in area on the emulated phone: home tiles, a restart with a saved account
 * in a second process, linked accounts, the avatar, account fields, the balance history filter,
 * the payments report, VDGO dates, the About dialog and a forced logout. Do sends a command, then
 * a bare "wait", and returns that second dump, so network replies are already on screen. Server
 * and OtherPhoneSession call the server at FENRELIO_SERVER_URL directly. They act as a second
 * phone: they read the data the app should show, or change it behind the app's back. Field reads a
 * FieldInfo's value out of a dump by its caption. Tests that change server data stop and start the
 * server again in finally.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AndroidStandIn;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>The personal area's home, drawer and sections, as a user drives them on the device.</summary>
    [Collection("phone")]
    public class HomeTests
    {
        /// <summary>
        /// Expected month names and dates are built with this culture so they match the Russian
        /// text the app shows.
        /// </summary>
        static readonly CultureInfo Ru = new CultureInfo("ru-RU");
        readonly PhoneFixture _F;

        public HomeTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
        }

        /// <summary>A command, then the screen once the network replies are in.</summary>
        string Do(string command)
        {
            _F.Phone.Do(command);
            return _F.Phone.Do("wait");
        }

        void LogIn()
        {
            // The seeded login and password are typed into the app, then the wait lets the home
            // screen's replies arrive.
            _F.LogIn("123456789", "123456");
            _F.Phone.Do("wait");
        }

        /// <summary>A request to the server from elsewhere (another phone); its JSON reply.</summary>
        static JsonNode Server(string query)
        {
            // The environment value is joined to the query directly, and the queries start without
            // a slash, so the value must end with a path separator. The call blocks on the result.
            using (var http = new HttpClient())
                return JsonNode.Parse(http.GetStringAsync(Environment.GetEnvironmentVariable("FENRELIO_SERVER_URL") + query).Result);
        }

        /// <summary>
        /// The session is separate from the phone's, so changes made with it reach the app only
        /// through the server.
        /// </summary>
        static string OtherPhoneSession() => (string)Server("Authentificate?login=123456789&password=e14fcd72fc01736928c70c08a0328de5")["SessionId"];

        /// <summary>The value a FieldInfo with that caption shows.</summary>
        static string Field(string screen, string caption) => Regex.Match(screen, "tvCaption \"" + caption + "\"\\s*TextView#tvMain \"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// The base directory is bin/&lt;configuration&gt;/&lt;framework&gt; under the test
        /// project. Five parents up, through the configuration folder, bin, the project folder and
        /// tests, lead to the repository root.
        /// </summary>
        static string RepoDir => new DirectoryInfo(AppContext.BaseDirectory).Parent.Parent.Parent.Parent.Parent.FullName;

        [Fact]
        public void HomeShowsTilesAndATileOpensItsSection()
        {
            LogIn();
            var s = _F.Phone.Do("screen");
            Assert.Contains("== MainActivity \"Главная\"", s);
            foreach (var tile in new[] { "Лицевой счёт", "Баланс и начисления", "Счётчики и показания", "Оплатить", "ТО ВДГО", "Обратная связь", "Новости", "Настройки" })
                Assert.Contains("textView \"" + tile + "\"", s);

            s = Do("tap Баланс и начисления");
            Assert.StartsWith("== MainActivity \"Баланс и начисления\"", s);
            // The balance screen's progress view must have drawn, not just been laid out.
            Assert.Contains("BalanceProgressX0 draws", s);
            s = _F.Phone.Do("back");
            Assert.StartsWith("== MainActivity \"Главная\"", s);
        }

        [Fact]
        public void NextStartWithSavedAccountOpensPersonalAreaWithoutLogin()
        {
            // Logging in first leaves the account saved in the phone's data folder for the second
            // process to find.
            LogIn();
            // the app started anew on the same phone: another process reading the same data folder
            var device = Path.Combine(RepoDir, "stubs", "Device", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "Device.dll");
            var p = Process.Start(new ProcessStartInfo("dotnet", "\"" + device + "\" --home \"" + _F.Phone.Home + "\"")
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            // The script taps Personal Area, waits and quits; closing standard input ends it, so
            // ReadToEnd returns once the process has finished.
            p.StandardInput.Write("tap buttonPersonalArea\nwait\nquit\n");
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            // Only the output after the echoed tap is checked, so the start screen printed before
            // it does not count.
            var afterTap = output.Substring(output.IndexOf("> tap buttonPersonalArea"));
            Assert.Contains("== MainActivity \"Главная\"", afterTap);
            Assert.DoesNotContain("LoginActivity", afterTap);
            // The first process still shows the account holder's name in the drawer header, so its
            // session was not disturbed.
            Assert.Contains("txtNameNav \"Иванов Иван Иванович\"", Do("menu home"));
        }

        [Fact]
        public void SwitchingLinkedAccountReloadsTheOpenSection()
        {
            LogIn();
            Do("menu nav_main_account");
            Do("menu home");
            // Index 1 picks the second linked account. The open account section must reload with
            // that account's number and address, and the first number must be gone.
            var s = Do("select spinnerAccNumbers 1");
            Assert.Contains("tvMain \"123456780\"", s);
            Assert.Contains("tvMain \"Оренбургский р-н, с. Нежинка, ул. Сосновая, д. 3\"", s);
            Assert.DoesNotContain("123456789", s);
        }

        [Fact]
        public void AvatarFromGalleryRotatedAndSavedThenDefaultBringsInitialsBack()
        {
            var file = Path.Combine(_F.Phone.Home, "photo.png");
            // The PNG has a fixed size; the selection screen must show it as 30x20.
            File.WriteAllBytes(file, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAB4AAAAUCAIAAAAVyRqTAAAAH0lEQVR42mNocFCgEWIYNXrU6FGjR40eNXrU6KFoNACLgQ0fJJcxMAAAAABJRU5ErkJggg=="));
            var picture = Host.AddGalleryImage(file).ToString().Split('/').Last();
            LogIn();
            Do("menu home");
            Do("tap layImageNav");
            Do("tap Загрузить из галереи");
            // Picking from the gallery must go out as a PICK intent, which Host records.
            Assert.Equal("android.intent.action.PICK", Host.OutsideIntents.Last().Action);
            var s = Do("answer " + picture);
            Assert.StartsWith("== SelectPhotoActivity \"Фото профиля\"", s);
            Assert.Contains("ImageView bitmap 30x20", s);
            // One rotation swaps the bitmap's width and height.
            Assert.Contains("ImageView bitmap 20x30", Do("tap btRotate"));
            Do("tap btSave");

            s = Do("menu home");
            // After saving, the drawer shows a bitmap of any size with no edit badge, and a
            // miniature file exists for the main account.
            Assert.Matches("ImageView#imgNav bitmap \\d+x\\d+", s);
            Assert.DoesNotContain("imgNavEdit", s);
            Assert.True(File.Exists(AppLk.AccountManager.MainAccount.GetMiniature()));

            Do("tap layImageNav");
            Do("tap Стандартное изображение");
            s = Do("menu home");
            // Choosing the default image brings back the initials with the edit badge, and the
            // account has no miniature left.
            Assert.Contains("txtNavHeaderInitials \"ИИ\"\n        ImageView#imgNav\n        ImageView#imgNavEdit", s);
            Assert.Null(AppLk.AccountManager.MainAccount.GetMiniature());
        }

        [Fact]
        public void AccountShowsItsGroupsAndMenuRefreshBringsServersChange()
        {
            LogIn();
            var s = Do("menu nav_main_account");
            foreach (var group in new[] { "Лицевой счёт", "Расчёты", "Счётчик", "ВДГО" })
                Assert.Contains("TextView \"" + group + "\" *", s);
            Assert.Equal("123456789", Field(s, "Номер лицевого счёта"));
            Assert.Equal("ivanov@example.org", Field(s, "E-mail"));
            try
            {
                var session = OtherPhoneSession();
                // The e-mail is changed from the other session; ErrorCode 0 means the server
                // accepted it.
                Assert.Equal(0, (int)Server("ChangeEmail?sessionId=" + session + "&rId=1&newEmail=ivan%40example.net")["ErrorCode"]);
                // The menu refresh must fetch the account again; a cached copy would still show
                // the old e-mail.
                s = Do("menu menuRefresh");
                Assert.Equal("ivan@example.net", Field(s, "E-mail"));
                // the meter field leads to the meters section
                Assert.StartsWith("== MainActivity \"Счётчики и показания\"", Do("tap fieldMeterModel"));
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void BalanceHistoryFilterByMonthRangeOpensARowAndResets()
        {
            LogIn();
            Do("menu nav_main_balance");
            Do("tap ИСТОРИЯ");
            // The range spans three months, five to three months back from today.
            DateTime start = DateTime.Today.AddMonths(-5), end = DateTime.Today.AddMonths(-3);
            Assert.Contains("alertTitle \"Начало периода\"", Do("tap fab"));
            // The month picker counts from zero, so a March start selects 2.
            Do("select month " + (start.Month - 1));
            Do("select year " + start.Year);
            Do("tap android:button1");
            Assert.Contains("alertTitle \"Конец периода\"", Do("tap idTextViewDateEnd"));
            Do("select month " + (end.Month - 1));
            Do("select year " + end.Year);
            var s = Do("tap android:button1");

            Assert.Contains("idTextViewDateStart \"" + start.ToString("MM.yyyy") + "\"", s);
            Assert.Contains("idTextViewDateEnd \"" + end.ToString("MM.yyyy") + "\"", s);
            var months = Regex.Matches(s, "tvMonth \"([^\"]+)\"").Select(m => m.Groups[1].Value);
            // The list runs newest first from the end month down to the start month, exactly three
            // month headers.
            Assert.Equal(new[] { end, end.AddMonths(-1), start }.Select(d => d.ToString("MMMM, yyyy", Ru)), months);

            // The row at index 1 is the one opened next; its service, credited and paid values
            // must reappear in the details screen.
            var row = Regex.Match(s, "\\[1\\] LinearLayout \\*: tvService \"([^\"]+)\" \\| \"Начислено:\" \\| tvCredited \"([^\"]+)\" \\| \"Оплачено:\" \\| tvPaid \"([^\"]+)\"");
            var details = Do("select recyclerList 1");
            Assert.StartsWith("== BalanceActivityDetails \"Информация об услуге\"", details);
            Assert.Equal(end.ToString("MMMM, yyyy", Ru), Field(details, "Период"));
            Assert.Equal(row.Groups[1].Value, Field(details, "Услуга"));
            Assert.Equal(row.Groups[2].Value, Field(details, "Начислено"));
            // The volume is checked only for its form: digits, spaces and commas.
            Assert.Matches("^[\\d ,]+$", Field(details, "Объём начислений, м³"));
            Assert.Equal(row.Groups[3].Value, Field(details, "Оплачено"));

            _F.Phone.Do("back");
            // Closing the filter resets it: the range selector goes, the filter button returns,
            // and the first month header is the current month again.
            s = Do("tap imageViewClose");
            Assert.DoesNotContain("dateRangeSelector", s);
            Assert.Contains("FloatingActionButton#fab", s);
            Assert.Equal(DateTime.Today.ToString("MMMM, yyyy", Ru), Regex.Match(s, "tvMonth \"([^\"]+)\"").Groups[1].Value);
        }

        [Fact]
        public void PaymentsReportListsServersPaymentsNewestFirst()
        {
            // The expected list comes from the server before the app logs in, with each date
            // parsed invariantly and written the way the report writes it, followed by the place.
            var expected = Server("GetPaymentsInfo?sessionId=" + OtherPhoneSession() + "&rId=1")["Payments"].AsArray()
                .Select(p => DateTime.Parse((string)p["Date"], CultureInfo.InvariantCulture).ToString("dd MMMM yyyy г.", Ru) + " | " + (string)p["Location"]).ToList();
            LogIn();
            Do("menu nav_main_balance");
            var s = Do("tap buttonPaymentsReport");
            Assert.StartsWith("== ActivityPaymentsReport \"История платежей\"", s);
            var rows = Regex.Matches(s, "textViewDate \"([^\"]+)\" \\| textViewPlace \"([^\"]+)\"").Select(m => m.Groups[1].Value + " | " + m.Groups[2].Value);
            Assert.Equal(expected, rows);
            // More than ten rows are required so the order check covers a real list.
            Assert.True(expected.Count > 10);
        }

        [Fact]
        public void PaymentsReportRefreshedAfterANewPaymentLoadsTheOlderOnesOnce()
        {
            var session = OtherPhoneSession();
            // The list is fetched fresh on each call, so it always reflects the payments made so
            // far.
            Func<JsonArray> payments = () => Server("GetPaymentsInfo?sessionId=" + session + "&rId=1")["Payments"].AsArray();
            // payments from another phone: 31 before the report opens (more than its page of 30), one more before the refresh
            Action pay = () => new HttpClient().GetStringAsync(Environment.GetEnvironmentVariable("FENRELIO_SERVER_URL")
                + "PaymentPage/Pay?paymentId=" + (int)Server("GetNewPaymentLink?sessionId=" + session + "&rId=1&amount=100")["PaymentId"]).Wait();
            try
            {
                // This tops the history up to 31 payments, whatever count the server started with.
                for (int i = payments().Count; i < 31; i++)
                    pay();
                LogIn();
                Do("menu nav_main_balance");
                Do("tap buttonPaymentsReport");
                pay();
                Do("swipe SwipeRefreshLayout");
                var s = Do("wait");
                var expected = payments().Select(p => DateTime.Parse((string)p["Date"], CultureInfo.InvariantCulture).ToString("dd MMMM yyyy г.", Ru) + " | " + (string)p["Location"]);
                // After the refresh the report must list every payment exactly once, newest first:
                // the new payment on top and the older page not duplicated.
                Assert.Equal(expected, Regex.Matches(s, "textViewDate \"([^\"]+)\" \\| textViewPlace \"([^\"]+)\"").Select(m => m.Groups[1].Value + " | " + m.Groups[2].Value));
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void VdgoShowsItsDatesAndText()
        {
            LogIn();
            var s = Do("menu nav_main_VDGO");
            var last = DateTime.ParseExact(Field(s, "Дата последнего ТО ВДГО"), "dd.MM.yyyy", Ru);
            // The next maintenance date must fall exactly one year after the last one.
            Assert.Equal(last.AddYears(1), DateTime.ParseExact(Field(s, "Дата следующего ТО ВДГО"), "dd.MM.yyyy", Ru));
            Assert.StartsWith("Техническое обслуживание ВДГО", Field(s, "Информация"));
        }

        [Fact]
        public void AboutShowsTheManifestsVersion()
        {
            var manifest = XDocument.Load(Path.Combine(RepoDir, "FenreLio.Droid", "Properties", "AndroidManifest.xml"));
            // versionName is read from the manifest's Android namespace, so the dialog is checked
            // against the manifest and not a constant.
            var version = (string)manifest.Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            LogIn();
            var s = Do("menu nav_main_about");
            Assert.Contains("-- dialog AlertDialog\n  TextView#android:alertTitle \"О программе\"", s);
            Assert.Contains("dia_about_txtVersion \"Версия " + version + "\"", s);
            // The dialog's positive button closes it, leaving no dialog in the dump.
            Assert.DoesNotContain("-- dialog", Do("tap android:button1"));
        }

        [Fact]
        public void PasswordChangedElsewhereSendsTheUserBackToLogin()
        {
            LogIn();
            Do("menu nav_main_account");
            try
            {
                // the session is gone (a new server) and the password was restored from another phone
                _F.StopServer();
                _F.StartServer();
                Assert.Equal(0, (int)Server("RestorePassword?login=123456789")["ErrorCode"]);
                // The refresh meets both the lost session and the changed password, and must drop
                // the user back to the start screen with the server's message.
                var s = Do("menu menuRefresh");
                Assert.StartsWith("== GroStartActivity", s);
                Assert.Equal("Неверный номер лицевого счёта или пароль", Host.Snackbars.Last().Text);
                // No current account remains, so the next tap on Personal Area must open the login
                // screen.
                Assert.Null(AppLk.AccountManager.CurrentAccount);
                Assert.StartsWith("== LoginActivity", Do("tap buttonPersonalArea"));
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }
    }
}
