#region
using System;
using Newtonsoft.Json.Linq;
#endregion

namespace FenreLio.RequestAdapter
{
    /// <summary>
    /// Sends "ChangeEmail" with the address set through SetNewEmail. After the request completes,
    /// the account manager is given that address.
    /// </summary>
    class EmailChangeRequestAdapter : SessionRequestAdapter
    {

        IRequestAdapter accountRequestAdapter;
        public EmailChangeRequestAdapter(Account accaunt, IRequestAdapter accountRequestAdapter)
            : base(accaunt)
        {
            this.accountRequestAdapter = accountRequestAdapter;
        }

        string newEmail;

         public void SetNewEmail(string newEmail)
        {
            this.newEmail = newEmail;
        }

        protected override string GetRequestName()
        {
            return "ChangeEmail";
        }

        protected override string GetRequestParams()
        {
            return string.Format("newEmail={0}", Uri.EscapeDataString(newEmail ?? string.Empty));
        }


        protected override void RefreshComplete()
        {
            base.RefreshComplete();

            AppLk.AccountManager.EmailUpdated(newEmail);
        }
    }
}
