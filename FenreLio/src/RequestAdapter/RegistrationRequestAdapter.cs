/*
 * Creates or updates a registration request from a RegistrationInfo. SendRequest chooses the
 * server method from RequestGuid, and GetPostContent serialises the fields as JSON. Fill reads
 * Data.Guid and IsAutomaticApproved into temporary fields, and ApplyParseData writes them back
 * into registrationData. A later send therefore becomes an update.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FenreLio.Registration;
using System.Text;
using Newtonsoft.Json.Linq;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	public class RegistrationRequestAdapter : RequestAdapter
	{
		private RegistrationInfo registrationData;

		public RegistrationRequestAdapter (RegistrationInfo regInfo) : 
			base(null, RequestAdapter.ERequestType.get)
		{
			registrationData = regInfo;
		}

		public bool LastRequestWasCreate {
			get;
			private set;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			string method;
			// On the first send there is no GUID, so CreateRegistrationRequest is called and
			// LastRequestWasCreate is true. Once ApplyParseData stores the returned GUID, the next
			// send calls SpecifyRegistrationRequest.
			if (!registrationData.RequestGuid.HasValue) 
			{
				method = "CreateRegistrationRequest";
				LastRequestWasCreate = true;
			}
			else 
			{
				method = "SpecifyRegistrationRequest";
				LastRequestWasCreate = false;
			}
			return await AppLk.RequestManager.Post(method, GetPostContent(), EService.main, token);
		}

		private HttpContent GetPostContent()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder("{");
			if (registrationData.RequestGuid.HasValue) 
			{
				// requestGuid is included only for updates. Its trailing ", " is needed because
				// accountNumber always follows.
				s.Append(string.Format("\"requestGuid\": \"{0}\", ", registrationData.RequestGuid.Value));
			}
			s.Append(string.Format("\"accountNumber\": \"{0}\"", registrationData.AccountNumber.EscapeForJson()));

			s.Append(string.Format(", \"name\": \"{0}\"", registrationData.Name.EscapeForJson()));
			s.Append(string.Format(", \"email\": \"{0}\"", registrationData.Email.EscapeForJson()));

			// Phone, building, apartment and comment are left out when null or empty. The other
			// fields are always written.
			if (registrationData.Phone != null && registrationData.Phone.Length > 0) {
				s.Append(string.Format(", \"phone\": \"{0}\"", registrationData.Phone.EscapeForJson()));
			}
			// The numeric city and street ids are sent quoted, as JSON strings.
			s.Append(string.Format(", \"cityId\": \"{0}\"", registrationData.CityId));
			s.Append(string.Format(", \"streetId\": \"{0}\"", registrationData.StreetId));
			s.Append(string.Format(", \"house\": \"{0}\"", registrationData.House.EscapeForJson()));

			if (registrationData.Building != null && registrationData.Building.Length > 0) {
				s.Append(string.Format(", \"building\": \"{0}\"", registrationData.Building.EscapeForJson()));
			}
			if (registrationData.Apartment != null && registrationData.Apartment.Length > 0) {
				s.Append(string.Format(", \"appartment\": \"{0}\"", registrationData.Apartment.EscapeForJson()));
			}
			s.Append(string.Format(", \"passportNumber\": \"{0}\"", registrationData.PassNumber.EscapeForJson()));
			s.Append(string.Format(", \"passportSeries\": \"{0}\"", registrationData.PassSeries.EscapeForJson()));
			if (registrationData.PassIssueDate.HasValue) {
				// The issue date is sent as a year-month-day string and is left out when it has no
				// value.
				s.Append(string.Format(", \"passportIssueDateAsStr\": \"{0}\"", registrationData.PassIssueDate.Value.ToString("yyyy-MM-dd")));
			}
			s.Append(string.Format(", \"passportIssueManagement\": \"{0}\"", registrationData.PassIssueManagment.EscapeForJson()));

			if (registrationData.AbonentComment != null && registrationData.AbonentComment.Length > 0) {
				s.Append(string.Format(", \"abonentComment\": \"{0}\"", registrationData.AbonentComment.EscapeForJson()));
			}

			s.Append("}");
			HttpContent httpContent = new StringContent(s.ToString());
			httpContent.Headers.Clear();
			httpContent.Headers.Add("Content-Type", "application/json");
			return httpContent;
		}

		Guid? tmpGuid;
		bool tmpIsAutomaticApproved;

		protected override string Fill(JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;

			JToken data = root["Data"];
			if (data != null) 
			{
				// Guid.Parse throws FormatException on a malformed string. If Guid is absent,
				// tmpGuid keeps whatever it held before.
				string g = data ["Guid"].ToObjectOrDefault<string> ();
				if (g != null)
					tmpGuid = Guid.Parse (g);
				tmpIsAutomaticApproved = data ["IsAutomaticApproved"]. ToObjectOrDefault<bool> ();
			}
			else
			{
				return "Неправильный формат ответа сервера!";
			}
			return null;
		}

		/// <summary>
		/// This reads registrationData, so it reflects the server's answer only after
		/// ApplyParseData has run.
		/// </summary>
		public bool IsAutomaticApproverd {
			get { return registrationData.IsAutomaticApproved; }
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			// Storing the returned GUID is what switches later sends from create to specify.
			registrationData.RequestGuid = tmpGuid;
			registrationData.IsAutomaticApproved = tmpIsAutomaticApproved;
		}
		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpIsAutomaticApproved = false;
			tmpGuid = null;
		}
	}
}
