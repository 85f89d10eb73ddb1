/*
 * Changes the account password by sending an MD5 hash of the new password as a JSON POST. After
 * success the account manager receives the same hash. SetNewPassword must be called before the
 * request is sent.
 */
using Newtonsoft.Json.Linq;

namespace FenreLio.RequestAdapter
{
	internal class PasswordChangeRequestAdapter : SessionRequestAdapter
	{
		private string newPasswordHash;
		public PasswordChangeRequestAdapter (Account accaunt)
			: base (accaunt, RequestAdapter.ERequestType.postJson)
		{
		}

		public void SetNewPassword (string newPassword)
		{
			newPasswordHash = Utils.MD5 (newPassword);
		}

		protected override string GetRequestName ()
		{
			return "ChangePassword";
		}

		protected override string GetRequestParams ()
		{
			// This is a JSON fragment with no braces. If SetNewPassword was never called, the hash
			// is null and formats as an empty string.
			return string.Format ("\"newPasswordHash\":\"{0}\"", newPasswordHash);
		}

		protected override void RefreshComplete ()
		{
			base.RefreshComplete ();
			AppLk.AccountManager.PasswordUpdated (newPasswordHash);
		}
	}
}
