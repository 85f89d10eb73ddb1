/*
 * Sends the four quick-registration fields (account number, email, phone and password) to the main
 * service as a JSON POST under the method name CompleteQuickRegistration. The constructor only
 * stores the values. SendRequest builds the body through GetPostContent at send time, so whatever
 * the properties hold at that moment is what gets posted. Fill adds no parsing of its own, so
 * success or failure is exactly what the base Fill reports.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json.Linq;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	public class CompleteQuickRegistrationRequestAdapter : RequestAdapter
	{
		public CompleteQuickRegistrationRequestAdapter (string accountNum, string email, string phone, string password) : 
			base(null, ERequestType.get)
		{
			AccountNumber = accountNum;
			Email = email;
			Phone = phone;
			Password = password;
		}

		public bool LastRequestWasCreate {
			get;
			private set;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			string method = "CompleteQuickRegistration";
			return await AppLk.RequestManager.Post(method, GetPostContent(), EService.main, token);
		}

		private HttpContent GetPostContent()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder("{");
			// The JSON is built by hand. The first field has no leading comma and every later
			// field starts with ", ", which keeps the object well formed.
			s.Append(string.Format("\"accountNumber\": \"{0}\"", AccountNumber.EscapeForJson()));
			s.Append(string.Format(", \"email\": \"{0}\"", Email.EscapeForJson()));
			s.Append(string.Format(", \"phone\": \"{0}\"", Phone.EscapeForJson()));
			s.Append(string.Format(", \"password\": \"{0}\"", Password.EscapeForJson()));
			s.Append("}");
			HttpContent httpContent = new StringContent(s.ToString());
			// Headers are cleared first so that StringContent's default Content-Type is replaced
			// by application/json instead of being added next to it.
			httpContent.Headers.Clear();
			httpContent.Headers.Add("Content-Type", "application/json");
			return httpContent;
		}

		public string AccountNumber {
			get;
			set;
		}

		public string Email {
			get;
			set;
		}

		public string Phone {
			get;
			set;
		}

		public string Password {
			get;
			set;
		}

		protected override string Fill(Newtonsoft.Json.Linq.JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;

			return null;
		}
	}
}
