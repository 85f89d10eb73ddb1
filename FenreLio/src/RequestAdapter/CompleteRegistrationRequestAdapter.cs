/*
 * Finishes a registration by POSTing the request's GUID and a password as JSON to
 * CompleteRegistrationRequest on the main service. The RegistrationInfo passed in must already
 * hold a RequestGuid, because GetPostContent reads RequestGuid.Value. Password starts as null, and
 * the caller sets it before sending.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FenreLio.Registration;

namespace FenreLio.RequestAdapter
{
	public class CompleteRegistrationRequestAdapter : RequestAdapter
	{
		private readonly RegistrationInfo registrationInfo;

		public string Password {
			get;
			set;
		}

		public CompleteRegistrationRequestAdapter (RegistrationInfo info) : 
			base(null, RequestAdapter.ERequestType.get)
		{
			registrationInfo = info;
			Password = null;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			return await AppLk.RequestManager.Post("CompleteRegistrationRequest", GetPostContent(), EService.main, token);
		}
		private HttpContent GetPostContent()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder("{");
			// The GUID is written without escaping, since the default Guid format contains only
			// hex digits and hyphens.
			s.Append(string.Format("\"requestGuid\": \"{0}\"", registrationInfo.RequestGuid.Value));
			s.Append(string.Format(", \"password\": \"{0}\"", Password.EscapeForJson()));
			s.Append("}");
			HttpContent httpContent = new StringContent(s.ToString());
			httpContent.Headers.Clear();
			httpContent.Headers.Add("Content-Type", "application/json");
			return httpContent;
		}
	}
}
