/*
 * Logs in with an account number and an MD5 password hash, and keeps the resulting session id, a
 * login flag and a request id counter. A password must be set through SetPass or SetMd5Pass before
 * SendRequest builds the query. A successful Fill records the session and resets the counter to 1,
 * and Logout clears the session and the flag.
 */
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio.RequestAdapter
{
	class LoginRequestAdapter : RequestAdapter
	{
		private string Md5Password;
		public LoginRequestAdapter(Account accaunt, uint number)
			: base(accaunt, ERequestType.get)
		{
			Number = number;
		}

		public uint Number { get; private set; }

		public void SetPass(string pass)
		{
			// SetPass hashes plain text, while SetMd5Pass takes an already hashed value; each
			// overwrites the other.
			Md5Password = Utils.MD5(pass);
		}

		public void SetMd5Pass(string md5)
		{
			Md5Password = md5;
		}

		protected override async Task<string> SendRequest(CancellationToken token)
		{
			// Both values are inserted into the query string as they are.
			string request = string.Format("Authentificate?login={0}&password={1}", Number, Md5Password);
			return await AppLk.RequestManager.Get(request, EService.main, token);
		}

		protected override string Fill(JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill(root, cancellationToken);
			if (error != null)
				return error;

			// Unlike optional fields, the session id is read with ToObject directly, so a reply
			// without SessionId throws here.
			string sessionId = root["SessionId"].ToObject<string>();

			Interlocked.Exchange(ref _SessionId, sessionId);
			Interlocked.Exchange(ref _IsLogin, 1);

			// Each new session restarts request numbering at 1.
			Interlocked.Exchange(ref lastRequestId, 1);
			return null;
		}

		private int _IsLogin;
		public bool IsLogin
		{
			// The flag is an int so that Interlocked.Exchange can set it.
			get { return _IsLogin > 0; }
		}

		public void Logout()
		{
			Interlocked.Exchange(ref _SessionId, null);
			Interlocked.Exchange(ref _IsLogin, 0);
		}

		private string _SessionId;
		public string SessionId
		{
			get { return _SessionId; }
		}

		int lastRequestId = 1;
		public int GenerateRequestId()
		{
			// Returns the current value, then increments it: the first call after login gives 1
			// and the next gives 2.
			return lastRequestId++;
		}
	}
}
