/*
 * Drives payments on the shared phone against the server replacement and checks the payment page,
 * the success screen and the balance bars. Bar reads the amount one balance bar draws out of the
 * screen dump, Money formats an amount the way the success and history screens show it, and Until
 * re-reads the screen until a predicate holds or 40 s pass. The constructor returns to the
 * logged-out start screen before each test. Both tests that reach the payment page restart the
 * server in finally, so later tests see the seeded balance again.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>Paying through the payment page of the server replacement: the page, the success screen, the balance after.</summary>
    [Collection("phone")]
    public class PaymentTests
    {
        /// <summary>
        /// Russian number rules: a comma as the decimal separator and a space-like group separator.
        /// For example, "1 234,50" parses to 1234.50 once the spaces are removed.
        /// </summary>
        static readonly CultureInfo Ru = new CultureInfo("ru-RU");
        readonly PhoneFixture _F;

        public PaymentTests(PhoneFixture f)
        {
            _F = f;
            // xUnit builds a new instance for every test, so every test begins at the start
            // screen, logged out.
            _F.ToStart();
        }

        /// <summary>The amount a balance bar draws (X0 paid, X2 charged, X3 amount due), null if not on the screen.</summary>
        static decimal? Bar(string screen, string bar)
        {
            // Captures the last quoted value after the "₽" on the named bar's draw line. Only the
            // first match on the screen is used.
            var m = Regex.Match(screen, "BalanceProgress" + bar + " draws \"[^\"]*\" \"₽\" \"([^\"]+)\"");
            // The whitespace is stripped because the group separator is a (non-breaking) space. A
            // bar that is not drawn gives null, and a comparison such as null > 0 is then false.
            return m.Success ? decimal.Parse(Regex.Replace(m.Groups[1].Value, "\\s", ""), Ru) : (decimal?)null;
        }

        /// <summary>
        /// For example, 1234.5 becomes "1 234,50". The non-breaking group space is turned into a
        /// plain one so the text matches screens that went through Until.
        /// </summary>
        static string Money(decimal d) => d.ToString("#,0.00", Ru).Replace('\u00A0', ' ');

        /// <summary>The screen once it shows what is awaited (the server's reply may come after the phone settled, the payment's state is polled every 10 s).</summary>
        string Until(string screen, Func<string, bool> shown)
        {
            // The passed screen is tested first, so no command is sent if it already shows the
            // awaited state. 40 s covers several 10 s polls. On timeout the last screen is
            // returned without failing, and the assertions that follow report it.
            for (var clock = Stopwatch.StartNew(); !shown(screen) && clock.Elapsed < TimeSpan.FromSeconds(40); )
            {
                Thread.Sleep(500);
                screen = _F.Phone.Do("wait");
            }
            // Non-breaking spaces become plain ones, so assertions built with Money match.
            return screen.Replace('\u00A0', ' ');
        }

        string LogInToBalance()
        {
            // The screen returned after login is discarded. The wait only ensures the main screen
            // is up with no dialog open.
            Until(_F.LogIn("123456789", "123456"), s => s.StartsWith("== MainActivity") && !s.Contains("-- dialog"));
            // A positive charged bar (X2) means the balance data has arrived. A missing bar gives
            // null, so the loop keeps waiting.
            return Until(_F.Phone.Do("menu nav_main_balance"), s => Bar(s, "X2") > 0);
        }

        [Fact]
        public void PayFromTheDrawerShowsSuccessThenHomeAndTheBalanceAndHistoryShowThePayment()
        {
            var s = LogInToBalance();
            // .Value throws when a bar is missing, which fails the test at this point.
            decimal paid = Bar(s, "X0").Value, due = Bar(s, "X3").Value;
            try
            {
                s = _F.Phone.Do("menu nav_main_pay");
                // The amount field shows the amount due without a group separator, for example
                // 1234.5 as "1234,50".
                Assert.Contains("ti_main [" + due.ToString("0.00", Ru) + " ₽]", s);
                s = Until(_F.Phone.Do("tap paymentButton"), x => x.Contains("[Оплатить]"));
                Assert.StartsWith("== ActivityPaymentBrowser", s);
                // The payment page shows the amount in invariant form with a dot, for example
                // "1234.50".
                Assert.Contains("сумма " + due.ToString("0.00", CultureInfo.InvariantCulture) + " руб.", s);

                s = Until(_F.Phone.Do("tap Оплатить"), x => x.StartsWith("== SuccessActivity"));
                Assert.Contains("successMessageView \"Платёж на сумму " + Money(due) + " ₽ принят\"", s);
                s = _F.Phone.Do("tap goMainButton");
                Assert.StartsWith("== MainActivity \"Главная\"", s);

                // The server records the payment after the phone has settled, so this waits until
                // the paid bar differs from its value before paying.
                s = Until(_F.Phone.Do("menu nav_main_balance"), x => Bar(x, "X0") != paid);
                // For example, with 1000 paid and 250 due, the paid bar must read 1250 and the
                // amount due 0.
                Assert.Equal(paid + due, Bar(s, "X0"));
                Assert.Equal(0m, Bar(s, "X3"));
                s = Until(_F.Phone.Do("tap buttonPaymentsReport"), x => x.Contains("Онлайн-оплата"));
                Assert.Contains("textViewPlace \"Онлайн-оплата (приложение)\" | textViewSum \"" + Money(due) + " ₽\"", s);
            }
            finally
            {
                // Stopping and starting the server reseeds its state, so the payment made here
                // does not affect later tests.
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void CancelOnThePageLeavesTheBalanceUnchanged()
        {
            var s = LogInToBalance();
            // This stays nullable and is compared with Bar's nullable result below.
            var due = Bar(s, "X3");
            try
            {
                _F.Phone.Do("tap wayPay");
                _F.Phone.Do("type sumPayView 100");
                s = Until(_F.Phone.Do("tap paymentButton"), x => x.Contains("[Отменить]"));
                // The typed 100 is shown in invariant form on the payment page.
                Assert.Contains("сумма 100.00 руб.", s);

                // Waits until the payment browser has been left, whatever screen follows.
                s = Until(_F.Phone.Do("tap Отменить"), x => !x.StartsWith("== ActivityPaymentBrowser"));
                Assert.StartsWith("== MainActivity \"Баланс и начисления\"", s);
                // A pull-to-refresh reloads the balance. Waiting for a positive X2 ensures the
                // reloaded bars are drawn before the comparison.
                s = Until(_F.Phone.Do("swipe swipeRefreshLayout"), x => Bar(x, "X2") > 0);
                Assert.Equal(due, Bar(s, "X3"));
            }
            finally
            {
                // Reseeds the server even though the payment was cancelled.
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void ZeroOrEmptyAmountIsRefusedAndNoPaymentIsCreated()
        {
            // This test has no server restart: it expects both amounts to be refused on the phone.
            Until(_F.LogIn("123456789", "123456"), s => s.StartsWith("== MainActivity") && !s.Contains("-- dialog"));
            _F.Phone.Do("menu nav_main_pay");
            // A zero amount must produce the first message, and an empty field the second one.
            _F.Phone.Do("type sumPayView 0");
            var s = _F.Phone.Do("tap paymentButton");
            Assert.Contains(": Введите сумму для пополнения", s);
            _F.Phone.Do("type sumPayView ");
            s = _F.Phone.Do("tap paymentButton");
            Assert.Contains(": Сумма должна быть положительным числом", s);
            // Both refusals leave the phone on the payment screen.
            Assert.StartsWith("== ActivityPayment ", s);
        }
    }
}
