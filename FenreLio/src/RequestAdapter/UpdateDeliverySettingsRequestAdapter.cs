/*
 * Changes the soft-copy and hard-copy delivery flags with a JSON POST and then mirrors them into
 * the given DeliverySettingsRequestAdapter and saves them. SetDeliverySettings must be called
 * before the refresh. A flag left null is neither sent nor changed locally.
 */
using System;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	internal class UpdateDeliverySettingsRequestAdapter: SessionRequestAdapter
	{
		DeliverySettingsRequestAdapter deliverySettings;
		bool? sendSoftCopy;
		bool? sendHardCopy;

		public UpdateDeliverySettingsRequestAdapter (Account accaunt, DeliverySettingsRequestAdapter deliverySettings
		) : base(accaunt, ERequestType.postJson)
		{
			this.deliverySettings = deliverySettings;
		}

		public void SetDeliverySettings(bool? sendSoftCopy, bool? sendHardCopy)
		{
			this.sendSoftCopy = sendSoftCopy;
			this.sendHardCopy = sendHardCopy;
		}

		protected override string GetRequestName() { return "UpdateDeliverySettings"; }

		protected override string GetRequestParams()
		{
			StringBuilder strBld = new StringBuilder ();
			// If soft is true and hard is null, the body is "sendSoftCopy":true. If both are
			// false, it is "sendSoftCopy":false,"sendHardCopy":false. The comma is added only when
			// a soft value was written first.
			if (sendSoftCopy.HasValue) {
				strBld.Append(string.Format("\"sendSoftCopy\":{0}", GetVal(sendSoftCopy)));
			}
			if (sendHardCopy.HasValue) {
				if (strBld.Length > 0)
					strBld.Append (',');
				strBld.Append(string.Format("\"sendHardCopy\":{0}", GetVal(sendHardCopy)));
			}
			return strBld.ToString();
		}
		private string GetVal(bool? val)
		{
			if (!val.HasValue)
				return "null";
			// bool.ToString returns "True" or "False", and lowering it gives the JSON literals
			// true and false.
			return val.ToString ().ToLower ();
		}

		protected override string Fill(Newtonsoft.Json.Linq.JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;
			return null;
		}

		/// <summary>
		/// Local settings change only here in RefreshComplete, not during parsing, and
		/// Account.SaveDeliverySettings then stores them.
		/// </summary>
		protected override void RefreshComplete ()
		{
			base.RefreshComplete ();
			if (sendSoftCopy.HasValue)
				deliverySettings.SendSoftCopy = sendSoftCopy.Value;
			if (sendHardCopy.HasValue)
				deliverySettings.SendHardCopy = sendHardCopy.Value;
			Account.SaveDeliverySettings ();
		}
	}
}
