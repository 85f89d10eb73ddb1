/*
 * Reads the account's delivery settings, which are two flags for hard and soft copies, and stores
 * them locally. Fill parses the response into temporary fields. ApplyParseData then copies them
 * into the public properties. After a refresh the account is asked to save them. GetSaveOperations
 * and Load use the same key, built from the account Guid and the adapter id, so the saved record
 * can be found again.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	internal class DeliverySettingsRequestAdapter : SessionRequestAdapter
	{
		public DeliverySettingsRequestAdapter (Account accaunt)
			: base (accaunt, RequestAdapter.ERequestType.get)
		{
		}

		protected override string GetRequestName ()
		{
			return "GetDeliverySettings";
		}

		protected override string GetRequestParams ()
		{
			return null;
		}

		/// <summary>
		/// These hold the values parsed in Fill until ApplyParseData publishes them. The public
		/// properties do not change while parsing is in progress.
		/// </summary>
		bool tmpSendHardCopy;
		bool? tmpSendSoftCopy;

		protected override string Fill (JObject root, CancellationToken cancellationToken)
		{
			// A non-null status from the base means the response reported a failure, so it is
			// returned without reading any fields.
			string statusText = base.Fill (root, cancellationToken);
			if (statusText != null) {
				return statusText;
			}

			tmpSendHardCopy = root ["SendHardCopy"].ToObjectOrDefault<bool> ();
			tmpSendSoftCopy = root ["SendSoftCopy"].ToObjectOrDefault<bool?> ();
			return null;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			SendHardCopy = tmpSendHardCopy;
			SendSoftCopy = tmpSendSoftCopy;
		}

		public bool SendHardCopy{ get; internal set; }

		public bool? SendSoftCopy{ get; internal set; }

		protected override void RefreshComplete ()
		{
			base.RefreshComplete ();
			this.Account.SaveDeliverySettings ();
		}

		/// <summary>
		/// The element is keyed as "&lt;account Guid&gt; &lt;AdapterId&gt;". Load must build
		/// exactly the same string, or the saved settings will not be found.
		/// </summary>
		public override List<SaveOperation> GetSaveOperations ()
		{
			DeliverySettingsRequestAdapterSave set = new DeliverySettingsRequestAdapterSave ();
			set.IdAccountAdapter = this.Account.Guid + " " +this.AdapterId;
			set.SendHardCopy = SendHardCopy;
			set.SendSoftCopy = SendSoftCopy;

			List<SaveOperation> ops = base.GetSaveOperations ();
			ops.Add (new SaveElementOperation (set, typeof(DeliverySettingsRequestAdapterSave)));
			return ops;
		}

		public override void Load ()
		{
			base.Load ();

			string key = this.Account.Guid + " " +this.AdapterId;
			DeliverySettingsRequestAdapterSave set = 
				AppLk.Storage.Load<DeliverySettingsRequestAdapterSave> (r => r.IdAccountAdapter == key);
			// When no saved record exists, the properties keep whatever values they already hold.
			if(set!=null){
				SendSoftCopy = set.SendSoftCopy;
				SendHardCopy = set.SendHardCopy;
			}
		}

	}

}
