/*
 * Checks the meters section on the emulated phone: the meter list with its last readings and
 * chart, submitting a reading, refusals of bad values, the seals list, and the link from the
 * account screen. WaitFor keeps issuing one-second waits until the dump contains the expected
 * text. OpenMeters logs in and opens the section once the last-reading fields have appeared.
 * LastValues pulls each "Последние показания" value, in the form "value от date", in screen order.
 * The test that stores a reading stops and starts the server again in finally.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>Meters and readings section: the list with its chart, submitting a reading, seals.</summary>
    [Collection("phone")]
    public class MetersTests
    {
        readonly PhoneFixture _F;

        public MetersTests(PhoneFixture f)
        {
            _F = f;
            _F.ToStart();
        }

        static string[] LastValues(string screen) =>
            Regex.Matches(screen, "fieldLastValue[^\"]*\"Последние показания\"\\s+TextView#tvMain \"([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>Runs the phone until the screen shows <paramref name="what"/> (a cold first login outlasts one wait).</summary>
        string WaitFor(string s, string what)
        {
            // At most 20 extra waits are made. If the text never appears, the last dump is
            // returned anyway, and the caller's assertions fail on it.
            for (int i = 0; i < 20 && !s.Contains(what); i++)
                s = _F.Phone.Do("wait 1");
            return s;
        }

        string OpenMeters()
        {
            WaitFor(_F.LogIn("123456789", "123456"), "== MainActivity");
            return WaitFor(_F.Phone.Do("menu nav_main_meter"), "fieldLastValue");
        }

        [Fact]
        public void MetersSectionListsMetersWithLastReadingsAndChart()
        {
            var s = OpenMeters();

            Assert.Contains("tvMain \"СГМН-1 G6\"", s);
            Assert.Contains("tvMain \"87654321\"", s);
            // the seed takes a reading on the 25th of every month
            var last = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 25);
            // On the 25th itself, midnight is already past, so today's reading counts. Before the
            // 25th, the last reading is last month's.
            if (last > DateTime.Now)
                last = last.AddMonths(-1);
            var values = LastValues(s);
            // Exactly two last-reading fields are expected, each dated on that reading day.
            Assert.Equal(2, values.Length);
            Assert.All(values, v => Assert.Matches("^\\d+ от " + last.ToString("dd.MM.yyyy") + "$", v));

            var chart = Regex.Match(s, "MeterChartView#chartView draws (.*)").Groups[1].Value;
            // The chart labels months by the first three letters of the Russian month name,
            // followed by the year.
            var month = last.ToString("MMMM", new System.Globalization.CultureInfo("ru-RU")).Substring(0, 3);
            Assert.Contains("\"" + month + "\" \"" + last.Year + "\"", chart);
            // The volume axis must include zero.
            Assert.Contains("\"0 м³\"", chart);

            // a finger drags the chart back to earlier months; the phone turned keeps that range
            var dragged = Regex.Match(_F.Phone.Do("drag chartView 300"), "MeterChartView#chartView draws (.*)").Groups[1].Value;
            Assert.NotEqual(chart, dragged);
            // Recreating the activity stands in for turning the phone; the chart must redraw with
            // the dragged range.
            s = _F.Phone.Do("recreate");
            Assert.Equal(dragged, Regex.Match(s, "MeterChartView#chartView draws (.*)").Groups[1].Value);
        }

        [Fact]
        public void SubmittedReadingShowsSuccessThenInTheList()
        {
            // This takes the number before " от " in the first meter's last reading.
            var prev = int.Parse(LastValues(OpenMeters())[0].Split(' ')[0]);
            try
            {
                _F.Phone.Do("tap buttonSendValue");
                // Adding 7 keeps the new value above the previous one, so the server accepts it.
                _F.Phone.Do("type fieldValue " + (prev + 7));
                var s = WaitFor(_F.Phone.Do("tap Передать"), "== SuccessActivity");
                Assert.StartsWith("== SuccessActivity", s);
                var sent = Regex.Match(s, "successMessageView \"Показания счётчика СГМН-1 G6 переданы: (.+) м³\"").Groups[1].Value;
                // Non-digits are stripped because the message may group the digits with
                // separators.
                Assert.Equal((prev + 7).ToString(), Regex.Replace(sent, "\\D", ""));

                // the old meters screen closes while its chart still animates the new reading: the chart is disposed
                s = _F.Phone.Do("tap goMainButton");
                Assert.StartsWith("== MainActivity \"Главная\"", s);
                var expected = (prev + 7) + " от " + DateTime.Today.ToString("dd.MM.yyyy");
                // This waits until the reloaded list shows the new value dated today.
                s = WaitFor(_F.Phone.Do("menu nav_main_meter"), expected);
                Assert.Equal(expected, LastValues(s)[0]);
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void EmptyValueIsRefusedAndValueBelowPreviousShowsServersRefusal()
        {
            var before = LastValues(OpenMeters())[0];
            var prev = int.Parse(before.Split(' ')[0]);

            _F.Phone.Do("tap buttonSendValue");
            var s = _F.Phone.Do("tap Передать");
            // An empty value is refused on the phone with a snackbar, and no confirmation dialog
            // opens.
            Assert.Matches("snackbar \\d+: Введите показания счётчика", s);
            Assert.DoesNotContain("-- dialog", s);

            _F.Phone.Do("tap buttonSendValue");
            // A value one below the previous reading is sent to the server, which refuses it,
            // naming the previous value.
            _F.Phone.Do("type fieldValue " + (prev - 1));
            s = WaitFor(_F.Phone.Do("tap Передать"), "Показания меньше");
            Assert.Contains("Показания меньше предыдущих (" + prev + ")", s);

            _F.Phone.Do("swipe swipeRefreshLayout");
            s = _F.Phone.Do("wait 5");
            // After a pull-to-refresh the first reading is unchanged, so the refused value was not
            // stored.
            Assert.Equal(before, LastValues(s)[0]);
        }

        [Fact]
        public void MeterSealsOpenWithNumbersAndDatesByMonth()
        {
            OpenMeters();
            var s = WaitFor(_F.Phone.Do("tap buttonSeals"), "textNumber");

            Assert.StartsWith("== ActivitySealsList \"Пломбы СГМН-1 G6 12345678\"", s);
            // The alternation collects month headers and seal rows in screen order, so the
            // comparison checks both grouping and order.
            var rows = Regex.Matches(s, "tvMonth \"([^\"]+)\"|textDate \"([^\"]+)\" \\| \"№\" \\| textNumber \"([^\"]+)\"")
                .Select(m => m.Value).ToArray();
            // Seals are grouped by month, newest first, and each row shows the day, weekday and
            // seal number.
            Assert.Equal(new[]
            {
                "tvMonth \"июнь, 2019\"", "textDate \"01 июня, сб\" | \"№\" | textNumber \"А123456\"",
                "tvMonth \"май, 2014\"", "textDate \"20 мая, вт\" | \"№\" | textNumber \"А100200\"",
            }, rows);
        }

        [Fact]
        public void AccountMeterFieldLeadsToMetersSection()
        {
            WaitFor(_F.LogIn("123456789", "123456"), "== MainActivity");
            // " от " appears once the account's last reading has loaded.
            var s = WaitFor(_F.Phone.Do("menu nav_main_account"), " от ");
            var accountValue = Regex.Match(s, "\"Последние показания\"\\s+TextView#tvMain \"([^\"]+)\"").Groups[1].Value;

            s = WaitFor(_F.Phone.Do("tap fieldMeterModel"), "fieldLastValue");
            Assert.StartsWith("== MainActivity \"Счётчики и показания\"", s);
            // The account screen and the meters section must show the same last reading.
            Assert.Equal(accountValue, LastValues(s)[0]);
        }
    }
}
