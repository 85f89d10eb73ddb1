/*
 * Requests a new payment link for a given amount. It exposes the link, the payment id and two
 * return URLs read from the link's query string. Fill stores the response in temporary fields.
 * ApplyParseData publishes them, then parses the link to extract back_url_s and back_url_f, which
 * stay null when the link has no query.
 */
using System;
using System.Threading;

using Newtonsoft.Json.Linq;


namespace FenreLio.RequestAdapter
{
	internal class GetPaymentLinkRequestAdapter : SessionRequestAdapter
	{
		public GetPaymentLinkRequestAdapter(Account accaunt, decimal amount) : base (accaunt, ERequestType.get) 
		{ 
			this.amount = amount;
		}

		protected override string GetRequestName()
		{
			return "GetNewPaymentLink";
		}

		protected override string GetRequestParams()
		{
			// The amount is sent in hundredths, and the cast truncates toward zero, so 12.345
			// becomes 1234.
			var amountInCents = (int)(amount*100);
			return String.Format("amount={0}", amountInCents);
		}

		protected override string Fill(JObject root, CancellationToken cancellationToken)
		{
			var baseError = base.Fill(root, cancellationToken);
			if (baseError != null)
				return baseError;

			tmpPaymentLink = root["Link"].ToObjectOrDefault<string>();
			tmpPaymentId = root["PaymentId"].ToObjectOrDefault<int>();

			return null;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData();

			PaymentLink = tmpPaymentLink;
			PaymentId = tmpPaymentId;

            // new Uri throws if the link is null or is not an absolute URI.
            var uri = new Uri(tmpPaymentLink);

            string successLink = null;
            string failLink = null;

            if (uri.Query!=null && uri.Query.Length>0)
            {
                var paramsDict = HttpUtility.ParseQueryString(uri.Query);
                if (paramsDict!=null)
                {
                    paramsDict.TryGetValue("back_url_s", out successLink);
                    paramsDict.TryGetValue("back_url_f", out failLink);
                }
            }

            SuccessLink = successLink;
            FailLink = failLink;
		}

		#region Public

		public string PaymentLink { get; private set; }
		public int PaymentId { get; private set; }
		public string SuccessLink  { get; private set; }
		public string FailLink  { get; private set; }

		#region tmp

		decimal amount;
		String tmpPaymentLink;
		int tmpPaymentId;

		#endregion

		#endregion
	}
}
