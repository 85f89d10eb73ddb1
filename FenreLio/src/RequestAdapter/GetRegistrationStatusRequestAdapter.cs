/*
 * Polls the status of a registration by GUID and writes it into the caller's RegistrationInfo.
 * Fill reads Data as an integer into tmpRegistrationStatus, ApplyParseData copies it to
 * registrationInfo.Status, and ParseCancelled resets the temporary value to unknown.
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
	public class GetRegistrationStatusRequestAdapter: RequestAdapter
	{
		private readonly RegistrationInfo registrationInfo;

		private ERegistrationStatus tmpRegistrationStatus;

		public GetRegistrationStatusRequestAdapter (RegistrationInfo registrationInfo)
			: base (null, RequestAdapter.ERequestType.get)
		{
			this.registrationInfo = registrationInfo;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			// This reads RequestGuid.Value, so a registration without a GUID throws
			// InvalidOperationException before any request is sent.
			string reqString = string.Format("GetRegistrationRequestStatus?requestGuid={0}", registrationInfo.RequestGuid.Value);
			return await AppLk.RequestManager.Get(reqString, EService.main, token);
		}

		protected override string Fill(JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;

			// A missing Data value converts to 0, which is then cast to ERegistrationStatus.
			tmpRegistrationStatus = (ERegistrationStatus)root ["Data"].ToObjectOrDefault<Int32>();
			return null;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			registrationInfo.Status = tmpRegistrationStatus;
		}

		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpRegistrationStatus = ERegistrationStatus.unknown;
		}

	}
}
