/*
 * Drives the feedback section on the emulated phone and checks three things: the operator chat, a
 * new work request, and a new declaration with attached documents. Each test starts from the start
 * screen. OpenSection logs in with the seeded account and opens the section from the navigation
 * menu, returning that screen's dump. Gallery writes zero-filled files into the phone's home
 * folder and registers them as gallery images; the tests pass the returned number to the "answer"
 * command to pick that file. The chat test changes server data, so it stops and starts the server
 * in a finally block whether or not its assertions pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidStandIn;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>The "Обратная связь" section: the chat with the operator, work requests, declarations with documents.</summary>
    [Collection("phone")]
    public class FeedbackTests
    {
        /// <summary>
        /// Tests in the same xUnit collection never run in parallel, so they can share this
        /// fixture's phone and server.
        /// </summary>
        readonly PhoneFixture _F;

        public FeedbackTests(PhoneFixture f)
        {
            _F = f;
            // xUnit builds a new instance for each test, so every test begins at the start screen,
            // whatever the previous test left open.
            _F.ToStart();
        }

        string OpenSection()
        {
            _F.LogIn("123456789", "123456");
            // The wait lets the login replies arrive before the menu command, otherwise the
            // section may open with an empty screen.
            _F.Phone.Do("wait 3");
            return _F.Phone.Do("menu nav_main_callback");
        }

        [Fact]
        public void ChatShowsAnswersLoadsOlderMessagesAndSendsAQuestion()
        {
            try
            {
                OpenSection();
                _F.Phone.Do("tap buttonCallback");
                var s = _F.Phone.Do("wait 3");
                Assert.StartsWith("== ActivityCallback", s);
                Assert.Contains("textMessage \"Прошу проверить начисление за прошлый месяц\"", s);
                Assert.Contains("textMessage \"Начисление проверено, ошибок нет: объём рассчитан по вашим показаниям.\"", s);

                // This counts the message rows before anything is sent, so the next sends can be
                // measured against it.
                int rows = Regex.Matches(s, "textMessage").Count;
                // The field is typed with no text, so the send that follows must add no row, as
                // the count check confirms.
                _F.Phone.Do("type newMessageText");
                s = _F.Phone.Do("tap buttonSend");
                Assert.Equal(rows, Regex.Matches(s, "textMessage").Count);

                // more than the 30 messages of one page, so that the seeded ones are older than the first page
                for (int i = 1; i <= 30; i++)
                {
                    _F.Phone.Do("type newMessageText Вопрос " + i);
                    s = _F.Phone.Do("tap buttonSend");
                }
                // The extra wait lets the last send finish, so its row already shows the
                // "Отправлено" status.
                s = _F.Phone.Do("wait 2");
                Assert.Matches("textMessage \"Вопрос 30\" \\| textDate \"[^\"]+\" \\| textStatus \"Отправлено\"", s);

                // logged in anew, the chat comes from the server: the newest page, then the older one as its top row shows
                _F.ToStart();
                OpenSection();
                _F.Phone.Do("tap buttonCallback");
                s = _F.Phone.Do("wait 3");
                Assert.Contains("textMessage \"Вопрос 30\"", s);
                // Index 0 is the top row; finding the oldest seeded message there proves the older
                // page was fetched and put above the newest one.
                Assert.Contains("[0] LinearLayout: textMessage \"Добрый день! Когда будет поверка счётчика?\"", s);
                // The expected count is the rows seen at first plus the 30 sent; the empty send
                // added none.
                Assert.Equal(rows + 30, Regex.Matches(s, "textMessage").Count);
            }
            finally
            {
                _F.StopServer();
                _F.StartServer();
            }
        }

        [Fact]
        public void NewWorkRequestIsListedReadyToSend()
        {
            OpenSection();
            _F.Phone.Do("tap buttonNewRequest");
            _F.Phone.Do("tap fieldRequestType");
            _F.Phone.Do("tap Повреждение пломб(ы)");
            _F.Phone.Do("tap fieldWorkDate");
            // The dialog's positive button accepts the date picker as it opened, which is why the
            // list caption expects today's date.
            _F.Phone.Do("tap android:button1");
            _F.Phone.Do("type fieldDescription Сорвана пломба на счётчике в кухне");
            var s = _F.Phone.Do("tap buttonSave");
            // A saved request goes to the top of the list, captioned with the date in dd.MM.yyyy
            // form and its status, with the type and description joined by a colon.
            Assert.Contains("[0] FieldInfo: tvCaption \"" + DateTime.Today.ToString("dd.MM.yyyy") + " Готово к отправке\""
                + " | tvMain \"Повреждение пломб(ы): Сорвана пломба на счётчике в кухне\"", s);
        }

        /// <summary>Puts a file of that name and size into the phone's gallery; returns its number there.</summary>
        string Gallery(string name, int size)
        {
            var path = Path.Combine(_F.Phone.Home, name);
            // The file holds only zero bytes, so just its name and size matter; the size is what
            // the declaration later shows in bytes.
            File.WriteAllBytes(path, new byte[size]);
            // The number is the last path segment of the registered image's URI.
            return Host.AddGalleryImage(path).ToString().Split('/').Last();
        }

        [Fact]
        public void NewDeclarationShowsItsTwoDocumentsAndRefusesATextFile()
        {
            // The text file is the one meant to be refused; the PDF and JPEG files are accepted.
            string contract = Gallery("contract.pdf", 700), note = Gallery("note.txt", 10), passport = Gallery("passport.jpg", 300);
            OpenSection();
            _F.Phone.Do("tap buttonNewDeclaration");
            _F.Phone.Do("type fieldWhom Начальнику абонентского отдела");
            _F.Phone.Do("type fieldText Прошу заключить договор газоснабжения");
            _F.Phone.Do("tap fieldDocumentType");
            _F.Phone.Do("tap Договор");
            _F.Phone.Do("tap fieldFile");
            _F.Phone.Do("answer " + contract);
            _F.Phone.Do("tap buttonAttach");

            _F.Phone.Do("tap fieldDocumentType");
            _F.Phone.Do("tap Документ, удостоверяющий личность");
            _F.Phone.Do("tap fieldFile");
            var s = _F.Phone.Do("answer " + note);
            Assert.Contains("Данный тип файлов не поддерживается!", s);
            s = _F.Phone.Do("tap buttonAttach");
            // After the refused file, Attach adds nothing, so the contract is still the only
            // attached document.
            Assert.Single(Regex.Matches(s, "FieldInfo: tvCaption"));

            _F.Phone.Do("tap fieldFile");
            _F.Phone.Do("answer " + passport);
            _F.Phone.Do("tap buttonAttach");
            s = _F.Phone.Do("tap buttonSave");
            // The saved declaration's text is the recipient and the body, then one line per
            // document in the form "type: file name (size Б)", in the order attached.
            Assert.Contains("[0] FieldInfo: tvCaption \"" + DateTime.Today.ToString("dd.MM.yyyy") + " Готово к отправке\""
                + " | tvMain \"Начальнику абонентского отдела: Прошу заключить договор газоснабжения\n"
                + "Договор: contract.pdf (700 Б)\nДокумент, удостоверяющий личность: passport.jpg (300 Б)\"", s);
        }
    }
}
