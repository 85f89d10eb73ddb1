/*
 * Checks sections of the personal area after logging in as the seeded account: balance history
 * month by month, history after a recreate, refresh during a server outage and after a restart,
 * and the news details. The constructor first returns to the logged-out start screen.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>Sections of the personal area, with the data the server replacement keeps.</summary>
    [Collection("phone")]
    public class PersonalAreaTests
    {
        readonly PhoneFixture _F;

        public PersonalAreaTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
        }

        [Fact]
        public void BalanceHistoryPagesThroughEveryMonthNewestFirst()
        {
            _F.LogIn("123456789", "123456");
            _F.Phone.Do("menu nav_main_balance");
            _F.Phone.Do("tap ИСТОРИЯ");
            var s = _F.Phone.Do("wait 5");

            // Month headers in the order they appear on the screen.
            var months = Regex.Matches(s, "tvMonth \"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
            var ru = new CultureInfo("ru-RU");
            var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // 18 months counting back from the current one. For example, starting in March of a
            // year, the list ends with October two years earlier.
            var expected = Enumerable.Range(0, 18).Select(i => first.AddMonths(-i).ToString("MMMM, yyyy", ru)).ToList();
            Assert.Equal(expected, months);
        }

        [Fact]
        public void BalanceHistoryLoadsWhenOpenedAfterThePhoneTurned()
        {
            _F.LogIn("123456789", "123456");
            _F.Phone.Do("menu nav_main_balance");
            // Recreates the activity as a screen rotation would before the history is opened.
            _F.Phone.Do("recreate");
            _F.Phone.Do("tap ИСТОРИЯ");
            var s = _F.Phone.Do("wait 5");

            // Only the current month's header is required here.
            Assert.Contains("tvMonth \"" + DateTime.Today.ToString("MMMM, yyyy", new CultureInfo("ru-RU")) + "\"", s);
        }

        [Fact]
        public void RefreshShowsServerDownThenLogsInAgainOnANewServer()
        {
            _F.LogIn("123456789", "123456");
            var s = _F.Phone.Do("menu nav_main_balance");
            // The whole draw line of the paid bar is kept so it can be compared with the same bar
            // after reconnecting.
            var paid = Regex.Match(s, "BalanceProgressX0 draws .*").Value;
            Assert.Contains("₽", paid);

            _F.StopServer();
            try
            {
                s = _F.Phone.Do("swipe swipeRefreshLayout");
                Assert.Contains("Сервер недоступен", s);
            }
            finally
            {
                // Restarted in finally so the rest of the run has a server even if the outage
                // assertion fails.
                _F.StartServer();
            }
            // the new server knows no session of the app: 101, a new Authentificate, then the request again
            s = _F.Phone.Do("swipe swipeRefreshLayout");
            Assert.DoesNotContain("snackbar", s);
            // The reseeded server holds the same data, so the paid bar must draw exactly as
            // before.
            Assert.Equal(paid, Regex.Match(s, "BalanceProgressX0 draws .*").Value);
        }

        [Fact]
        public void NewsListOpensItsDetails()
        {
            _F.LogIn("123456789", "123456");
            var s = _F.Phone.Do("menu nav_main_message");
            Assert.Contains("tvMain \"Начало отопительного сезона\"", s);
            // Index 1 selects the second item of the news list.
            s = _F.Phone.Do("select listNews 1");
            Assert.StartsWith("== ActivityNewsDetails \"03.09.2018 Личный кабинет в мобильном приложении\"", s);
        }
    }
}
