/*
 * Asks the server for the state of one payment, identified by its Id, and exposes the numeric
 * state and its description. Fill parses into temporary fields, and ApplyParseData copies them
 * into the public properties. State and StateDescription therefore change only when a parse is
 * applied.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FenreLio.RequestAdapter
{
	internal class GetPaymentStateRequestAdapter : SessionRequestAdapter
	{
		public GetPaymentStateRequestAdapter(Account account, Payment payment)
			: base (account, ERequestType.get)
		{
			this.Payment = payment;
		}

		#region Public

		public Payment Payment { get; private set; }

		#endregion

		protected override string GetRequestName()
		{
			return "GetPaymentState";
		}

		protected override string GetRequestParams()
		{
			// Produces, for example, paymentId=42 for a payment whose Id is 42.
			return String.Format("paymentId={0}", Payment.Id);
		}

		protected override string Fill(JObject root, System.Threading.CancellationToken cancellationToken)
		{
			var baseError = base.Fill(root, cancellationToken);
			if (baseError != null)
				return baseError;

			tmpState = root["State"].ToObjectOrDefault<int>();
			tmpDescription = root["StateDescription"].ToObjectOrDefault<string>();

			return null;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData();

			State = tmpState;
			StateDescription = tmpDescription;
		}

		#region Public

		public int State { get; private set; }
		public string StateDescription { get; private set; }

		#endregion

		#region tmp

		int tmpState;
		string tmpDescription;

		#endregion
	}
}
