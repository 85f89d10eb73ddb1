/*
 * Runs a two-step quick registration through two request adapters. Start sends the account number,
 * e-mail and phone. Once the server accepts them, Complete sends the same three with a password.
 * The adapters' success and error events, subscribed once in the constructor, set the progress
 * flags or ErrorCode and ErrorMessage, and are raised again as OnRequestComplete and OnError.
 * Complete throws unless Start has succeeded, and either call returns silently while any request
 * is running.
 */
using FenreLio.RequestAdapter;
using System;
using System.Threading.Tasks;

namespace FenreLio.Registration
{
    /// <summary>
    /// быстрая регистрация: лицевой счёт, e-mail и телефон (Start), затем пароль (Complete)
    /// </summary>
    public class QuickRegistrationManager
    {
        private StartQuickRegistrationRequestAdapter startAdapter;
        private CompleteQuickRegistrationRequestAdapter completeAdapter;

        public QuickRegistrationManager()
        {
            // Each adapter is created once and reused; its fields are set through properties
            // before every Refresh.
            startAdapter = new StartQuickRegistrationRequestAdapter(null, null, null);
            startAdapter.OnError += Adapter_OnError;
            startAdapter.OnRefresh += StartAdapter_OnRefresh;

            completeAdapter = new CompleteQuickRegistrationRequestAdapter(null, null, null, null);
            completeAdapter.OnError += Adapter_OnError;
            completeAdapter.OnRefresh += CompleteAdapter_OnRefresh;
        }

        public string AccountNumber { get; private set; }
        public string Email { get; private set; }
        public string Phone { get; private set; }

        /// <summary>
        /// данные приняты сервером, можно задать пароль
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// пароль задан, можно входить
        /// </summary>
        public bool IsCompleted { get; private set; }

        public bool IsRequestInProgress
        {
            get
            {
                // Either adapter refreshing counts as busy, so a Start and a Complete can never
                // run at the same time.
                return startAdapter.Status == EDataStatus.refreshing || completeAdapter.Status == EDataStatus.refreshing;
            }
        }

        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public async Task Start(string accountNumber, string email, string phone)
        {
            // Returns without raising any event, so the caller gets neither a result nor an error.
            if (IsRequestInProgress)
            {
                return;
            }

            // The values are kept so Complete resends exactly what Start sent. The flags are reset
            // so that a new Start must succeed before Complete is allowed again.
            AccountNumber = accountNumber;
            Email = email;
            Phone = phone;
            IsStarted = false;
            IsCompleted = false;

            startAdapter.AccountNumber = accountNumber;
            startAdapter.Email = email;
            startAdapter.Phone = phone;
            // Success or failure is not returned. It arrives through StartAdapter_OnRefresh or
            // Adapter_OnError, and only the former sets IsStarted.
            await startAdapter.Refresh(null);
        }

        public async Task Complete(string password)
        {
            if (IsRequestInProgress)
            {
                return;
            }

            if (!IsStarted)
            {
                // Example: after a failed Start, IsStarted stays false and Complete throws here.
                throw new InvalidOperationException("Can't send complete request in this state!");
            }

            completeAdapter.AccountNumber = AccountNumber;
            completeAdapter.Email = Email;
            completeAdapter.Phone = Phone;
            completeAdapter.Password = password;
            await completeAdapter.Refresh(null);
        }

        private void StartAdapter_OnRefresh(IRequestAdapter ra)
        {
            // Clearing the error fields on success stops an earlier failure's message from
            // lingering.
            ErrorCode = 0;
            ErrorMessage = null;
            IsStarted = true;
            OnRequestComplete?.Invoke(ra);
        }

        private void CompleteAdapter_OnRefresh(IRequestAdapter ra)
        {
            ErrorCode = 0;
            ErrorMessage = null;
            IsCompleted = true;
            OnRequestComplete?.Invoke(ra);
        }

        /// <summary>
        /// Shared by both adapters, so ErrorCode and ErrorMessage describe whichever request failed
        /// last.
        /// </summary>
        private void Adapter_OnError(IRequestAdapter ra, string error)
        {
            ErrorCode = ra.ErrorCode;
            ErrorMessage = GetErrorText(ra.ErrorCode, error);
            OnError?.Invoke(ra, ErrorMessage);
        }

        private static string GetErrorText(int errorCode, string error)
        {
            // Codes from both adapters are read as
            // StartQuickRegistrationRequestAdapter.ErrorCodes. Any code not listed, including 0,
            // falls back to the server's text.
            switch ((StartQuickRegistrationRequestAdapter.ErrorCodes)errorCode)
            {
                case StartQuickRegistrationRequestAdapter.ErrorCodes.unknownAccount:
                    return "Лицевой счёт не найден";
                case StartQuickRegistrationRequestAdapter.ErrorCodes.wrongEmail:
                    return "Адрес электронной почты не совпадает с указанным в лицевом счёте";
                case StartQuickRegistrationRequestAdapter.ErrorCodes.wrongPassword:
                    return "Недопустимый пароль";
                case StartQuickRegistrationRequestAdapter.ErrorCodes.wrongPhone:
                    return "Номер телефона не совпадает с указанным в лицевом счёте";
                case StartQuickRegistrationRequestAdapter.ErrorCodes.numberNotFound:
                    return "В лицевом счёте нет телефона или e-mail для быстрой регистрации";
                case StartQuickRegistrationRequestAdapter.ErrorCodes.unavailable1C:
                    return "Информация сейчас недоступна. Попробуйте позже.";
                default:
                    return error;
            }
        }

        public event RegistrationManager.OnErrorDelegate OnError;

        public event RegistrationManager.OnRequestCompleteDelegate OnRequestComplete;
    }
}
