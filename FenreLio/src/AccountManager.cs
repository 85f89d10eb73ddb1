/*
 * Keeps the login session. It tracks one main account that was logged in with a number and
 * password, the currently selected account, and a list of all opened accounts that share one
 * password hash. Login replaces the whole list with the new main account, and SelectAccount adds
 * or reuses accounts and switches the current one. StartLogout and then Logout tear the session
 * down. Save writes the login number, the hash and every account; Load rebuilds the list from
 * storage and starts a login for the current account. Account-level login events are re-raised as
 * manager events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenreLio.RequestAdapter;
using FenreLio.Store;

namespace FenreLio
{
    public class AccountManager : IStored
    {
        const string LOG_TAG = "AccountManager";

        /// <summary>
        /// Hash from Utils.MD5 of the last password. Every account in listAccaunts logs in with it,
        /// and Save persists it.
        /// </summary>
        string currentPasswordMd5 = "";
        List<Account> listAccaunts = new List<Account>();
        RecoverPasswordRequestAdapter recoverPasswordAdapter = new RecoverPasswordRequestAdapter();

        public AccountManager()
        {

        }

        public Account CurrentAccount { get; private set; }
        public Account MainAccount { get; private set; }

        
        /// <summary>
        /// Raises OnNeedRelogin whichever account asks.
        /// </summary>
        internal void NeedRelogin(Account accaunt)
        {
            OnNeedRelogin?.Invoke();
        }

        public event Action OnNeedRelogin;

        /// <summary>
        /// Returns null on success or an error text. On success the order matters. ClearAccaunts
        /// disposes every listed account, so it runs before the new account is added. Save runs
        /// before the network refreshes are awaited, so the login is stored even if they are slow.
        /// </summary>
        public async Task<string> Login(uint number, string pass)
        {
            // Refused between StartLogout and Logout.
            if (IsLogoutInProgress) return "Ошибка! Попробуйте позже!";
            currentPasswordMd5 = Utils.MD5(pass);
            CurrentAccount = new Account(this, number);
            CurrentAccount.OnLoginError += CurrentAccount_OnLoginError;
            CurrentAccount.OnLogin += CurrentAccount_OnLogin;
            var err = await CurrentAccount.Login(currentPasswordMd5);
            // The account can be disposed while its login is awaited; then it is dropped instead
            // of becoming the main account.
            if (CurrentAccount.IsDisposed)
            {
                CurrentAccount = null;
                return "Ошибка! Объект был удалён!";
            }
            if (err == null)
            {
                MainAccount = CurrentAccount;

                ClearAccaunts();
                listAccaunts.Add(CurrentAccount);
                AppLk.RegistrationManager.ResetState();


                Save();
                await Task.WhenAll(
                    CurrentAccount.RefreshAccountInfo(),
                    CurrentAccount.RefreshCalcState()
                    );
            }
            else
            {
                CurrentAccount.Dispose();
                CurrentAccount = null;
                return err;
            }
            return null;
        }

        public bool IsLogoutInProgress { get; private set; }

        /// <summary>
        /// First half of logout: sets the flag that makes Login refuse until Logout clears it.
        /// </summary>
        public void StartLogout()
        {
            CurrentAccount?.StartLogout();
            IsLogoutInProgress = true;
        }

        /// <summary>
        /// Drops all accounts and every stored record except registration data, then lets logins
        /// through again.
        /// </summary>
        public void Logout()
        {
            MainAccount = null;
            CurrentAccount = null;
            ClearAccaunts();
            AppLk.Storage.DropAllExceptRegistration();
            IsLogoutInProgress = false;
        }

        private void CurrentAccount_OnLogin()
        {
            OnLogin?.Invoke();
        }

        private void CurrentAccount_OnLoginError(string error)
        {
            OnLoginError?.Invoke(error);
        }

        public event Action<string> OnLoginError;
        public event Action OnLogin;

        public bool IsLoginInProgress
        {
            get
            {
                if (CurrentAccount == null)
                {
                    return false;
                }
                return CurrentAccount.IsLoginProgress;
            }
        }

        /// <summary>
        /// Returns null when the number is already current or an existing account is reused; only a
        /// newly created account returns its login task. The new account is saved, and its
        /// calculation state refresh starts without waiting for the login. The old account's event
        /// handlers are removed before OnAccountChange fires with the old and new accounts.
        /// </summary>
        public Task<string> SelectAccount(uint number)
        {
            if (CurrentAccount.Number == number)
            {
                return null;
            }

            Task<string> onLoginTask = null;
            var account = GetAccountByNumber(number);
            if (account == null)
            {
                account = new Account(this, number);
                listAccaunts.Add(account);

                onLoginTask = account.Login(currentPasswordMd5);

                account.Save();
                account.RefreshCalcState();
            }


            var oldAccount = CurrentAccount;
			oldAccount.RemoveEvents();
            CurrentAccount = account;
            OnAccountChange?.Invoke(oldAccount, CurrentAccount);

            return onLoginTask;
        }

        public delegate void AccountChangeDelegate(Account oldAcc, Account newAcc);
        public event AccountChangeDelegate OnAccountChange;

        /// <summary>
        /// Linear search: returns the first account with the number, or null.
        /// </summary>
        Account GetAccountByNumber(uint number)
        {
            foreach (var acc in listAccaunts)
            {
                if (acc.Number == number)
                {
                    return acc;
                }
            }
            return null;
        }

        public void ClearAccaunts()
        {
            foreach (var acc in listAccaunts)
            {
                acc.Dispose();
            }
            listAccaunts.Clear();
        }

        /// <summary>
        /// Replaces the shared hash, pushes it to every account with the flag set to true (Load
        /// passes false), and persists it.
        /// </summary>
        internal void PasswordUpdated(string newHash)
        {
            currentPasswordMd5 = newHash;
            foreach (var acc in listAccaunts)
            {
                acc.PasswordUpdated(currentPasswordMd5, true);
            }
            Save();
        }

        internal void EmailUpdated(string newEmail)
        {
            foreach (var acc in listAccaunts)
            {
                acc.EmailUpdated(newEmail);
            }
        }

        /// <summary>
        /// Hashes the input the same way Login does and compares it with the stored hash.
        /// </summary>
        public bool CheckPassword(string pass)
        {
            return Utils.MD5(pass) == currentPasswordMd5;
        }

        /// <summary>
        /// Handlers are attached for this one Refresh only and removed afterwards, so repeated
        /// calls don't stack them. The error event carries the adapter's ErrorCode together with
        /// the message.
        /// </summary>
        public async Task RecoverPassword(uint login)
        {
            recoverPasswordAdapter.SetLogin(login);
            OnErrorDelegate cbE = (m, e) =>
            {
                OnRecoverPasswordError?.Invoke(recoverPasswordAdapter.ErrorCode, e);
            };
            OnRefreshDelegate cbS = (m) =>
            {
                OnRecoverPasswordComplete?.Invoke();
            };
            recoverPasswordAdapter.OnError += cbE;
            recoverPasswordAdapter.OnRefresh += cbS;
            await recoverPasswordAdapter.Refresh();
            recoverPasswordAdapter.OnError -= cbE;
            recoverPasswordAdapter.OnRefresh -= cbS;
        }

        public event Action<int, string> OnRecoverPasswordError;
        public event Action OnRecoverPasswordComplete;
        


        //IStored
        public void Save()
        {
            // Without a main account nothing is written, not even the other accounts.
            if(MainAccount == null)
            {
                return;
            }
            // Not awaited; the main login number and the hash are stored in one record.
            AppLk.Storage.SaveAsync(new AccountManagerSave()
            {
                Login = MainAccount.Number,
                MD5_Secret = currentPasswordMd5
            });

            foreach(var account in listAccaunts)
            {
                account.Save();
            }
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Does nothing, and leaves IsLoaded false, when no manager record is stored. Each stored
        /// account is rebuilt with its saved Guid and given the hash. The one whose Number matches
        /// the stored login becomes both main and current. If none matches, a fresh account for
        /// that login is created and saved.
        /// </summary>
        public void Load()
        {
            var data = AppLk.Storage.Load<AccountManagerSave>();
            if(data != null)
            {
                currentPasswordMd5 = data.MD5_Secret;

                var accSaveArr = AppLk.Storage.LoadAll<AccountSave>();
                if (accSaveArr != null)
                {
                    foreach (var accSave in accSaveArr)
                    {
                        var acc = new Account(this, accSave.Number, accSave.Guid);
                        listAccaunts.Add(acc);
                        acc.Load();
                        acc.PasswordUpdated(currentPasswordMd5, false);
                        if (accSave.Number == data.Login)
                        {
                            MainAccount = acc;
                            CurrentAccount = acc;
                        }
                    }
                }

                if(MainAccount == null)
                {
                    CurrentAccount = new Account(this, data.Login);
                    MainAccount = CurrentAccount;
                    listAccaunts.Add(MainAccount);
                    MainAccount.Save();
                }
                // Login is started but not awaited, so Load returns before it finishes.
                CurrentAccount.Login(currentPasswordMd5);
                IsLoaded = true;
            }
        }

        /// <summary>
        /// Empty, because Save writes through Storage directly.
        /// </summary>
        public List<SaveOperation> GetSaveOperations()
        {
            return new List<SaveOperation>();
        }
    }
}
