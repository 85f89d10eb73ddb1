/*
 * Fetches a full registration request by GUID with a GET to GetRegistrationRequest and copies the
 * server's Data object into the RegistrationInfo given to the constructor. Fill writes only into
 * tmpRegistrationInfo. ApplyParseData then copies every field across, so a failed or cancelled
 * parse leaves the caller's object untouched. ParseCancelled swaps in a fresh temporary object.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FenreLio.Registration;
using Newtonsoft.Json.Linq;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	public class GetRegistrationRequestAdapter : RequestAdapter
	{
		private readonly RegistrationInfo registrationInfo;
		private RegistrationInfo tmpRegistrationInfo = new RegistrationInfo();

		public GetRegistrationRequestAdapter (RegistrationInfo registrationInfo) : 
			base(null, RequestAdapter.ERequestType.get)
		{
			this.registrationInfo = registrationInfo;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			// The nullable RequestGuid is formatted directly. When it has no value, string.Format
			// writes empty text, so the query ends with "requestGuid=".
			string reqString = string.Format("GetRegistrationRequest?requestGuid={0}", registrationInfo.RequestGuid);
			return await AppLk.RequestManager.Get(reqString, EService.main, token);
		}

		protected override string Fill(JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;

			// A response without a Data member returns an error string, and none of the temporary
			// fields are filled.
			JToken data = root ["Data"];
			if (data != null) 
			{
				tmpRegistrationInfo.Id = data ["Id"].ToObjectOrDefault<int> ();
				tmpRegistrationInfo.Name = data ["AbonentName"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.AccountNumber = data ["AccountNumber"].ToObjectOrDefault<string> ();

				JToken oCreationDate = data ["CreationDate"];
				// CreationDate is set only when the token is a JSON date; otherwise the temporary
				// object keeps its earlier value. PassIssueDate, by contrast, is explicitly set to
				// null.
				if (oCreationDate != null && oCreationDate.Type == JTokenType.Date)
					tmpRegistrationInfo.CreationDate = oCreationDate.ToObjectOrDefault<DateTime> ();
				tmpRegistrationInfo.Email = data ["Email"].ToObjectOrDefault<string> ();

				JToken oAddress = data ["Address"];
				// Address and Passport are indexed with no null check, so Data must contain both
				// objects.
				tmpRegistrationInfo.CityId = oAddress ["CityOrSettlementId"].ToObjectOrDefault<int> ();
				tmpRegistrationInfo.CityName = oAddress ["CityOrSettlementName"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.StreetId = oAddress ["StreetId"].ToObjectOrDefault<int> ();
				tmpRegistrationInfo.StreetName = oAddress ["StreetName"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.House = oAddress ["House"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.Building = oAddress ["Building"].ToObjectOrDefault<string> ();
				// The key Appartment matches the spelling used in RegistrationRequestAdapter's
				// request body.
				tmpRegistrationInfo.Apartment = oAddress ["Appartment"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.AddressStr = data ["AddressStr"].ToObjectOrDefault<string> ();

				JToken oPassport = data ["Passport"];
				tmpRegistrationInfo.PassSeries = oPassport ["SeriesPart"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.PassNumber = oPassport ["NumberPart"].ToObjectOrDefault<string> ();

				JToken oPassIssueDate = oPassport ["IssueDate"];
				if (oPassIssueDate != null && oPassIssueDate.Type == JTokenType.Date)
					tmpRegistrationInfo.PassIssueDate = oPassIssueDate.ToObjectOrDefault<DateTime> ();
				else
					tmpRegistrationInfo.PassIssueDate = null;
				tmpRegistrationInfo.PassIssueManagment = oPassport ["IssueManagement"].ToObjectOrDefault<string> ();

				// The integer is cast straight to ERegistrationStatus, so a number with no
				// matching enum member still converts without an error.
				tmpRegistrationInfo.Status = (ERegistrationStatus)data ["Status"].ToObjectOrDefault<Int32>();
				tmpRegistrationInfo.IsAutomaticApproved = data ["IsAutomaticApproved"].ToObjectOrDefault<bool> ();
				tmpRegistrationInfo.AbonentComment = data ["AbonentComment"].ToObjectOrDefault<string> ();
				tmpRegistrationInfo.IsMobileRequest = data ["IsMobileRequest"].ToObjectOrDefault<bool> ();
				tmpRegistrationInfo.OperatorComment = data ["OperatorComment"].ToObjectOrDefault<string> ();
			} 
			else 
			{
				return "Неправильный формат ответа сервера!";
			}
			return null;
		}

		/// <summary>
		/// Fields are copied one by one into the readonly instance the caller holds. A new
		/// RegistrationInfo field must be added both here and in Fill. RequestGuid is not copied,
		/// so it keeps the value used for the request.
		/// </summary>
		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			registrationInfo.Id = tmpRegistrationInfo.Id;
			registrationInfo.Name=tmpRegistrationInfo.Name;
			registrationInfo.AccountNumber=tmpRegistrationInfo.AccountNumber;
			registrationInfo.CreationDate=tmpRegistrationInfo.CreationDate;
			registrationInfo.Email=tmpRegistrationInfo.Email;
			registrationInfo.CityId=tmpRegistrationInfo.CityId;
			registrationInfo.CityName=tmpRegistrationInfo.CityName;
			registrationInfo.StreetId=tmpRegistrationInfo.StreetId;
			registrationInfo.StreetName=tmpRegistrationInfo.StreetName;
			registrationInfo.House=tmpRegistrationInfo.House;
			registrationInfo.Building=tmpRegistrationInfo.Building;
			registrationInfo.Apartment=tmpRegistrationInfo.Apartment;
			registrationInfo.AddressStr=tmpRegistrationInfo.AddressStr;
			registrationInfo.PassSeries=tmpRegistrationInfo.PassSeries;
			registrationInfo.PassNumber=tmpRegistrationInfo.PassNumber;
			registrationInfo.PassIssueDate=tmpRegistrationInfo.PassIssueDate;
			registrationInfo.PassIssueManagment=tmpRegistrationInfo.PassIssueManagment;
			registrationInfo.Status=tmpRegistrationInfo.Status;
			registrationInfo.IsAutomaticApproved=tmpRegistrationInfo.IsAutomaticApproved;
			registrationInfo.AbonentComment=tmpRegistrationInfo.AbonentComment;
			registrationInfo.IsMobileRequest=tmpRegistrationInfo.IsMobileRequest;
			registrationInfo.OperatorComment=tmpRegistrationInfo.OperatorComment;
		}

		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpRegistrationInfo = new RegistrationInfo ();
		}

	}
}
