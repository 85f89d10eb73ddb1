/*
 * Loads payment history page by page, with an optional date range. BeforeRefreshStart sets paging
 * and dates according to RefreshType. Fill parses the payments into a temporary list.
 * ApplyParseData either replaces the cache or appends a page to it. The list is kept sorted newest
 * first, which GetOldestDate relies on.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Linq;
using System.Text;
using System;

namespace FenreLio.RequestAdapter
{
	internal class PaymentsInfoRequestAdapter : DateFilterRequestAdapter
	{
		private PaymentEqualityComparer eqComparer = new PaymentEqualityComparer();
		private List<PaymentInfo> tmpListPaymentInfo;
		private PaymentComparer comparer = new PaymentComparer();

		public PaymentsInfoRequestAdapter (Account accaunt)
			: base (accaunt, RequestAdapter.ERequestType.get)
		{
		}

		List<PaymentInfo> listPaymentInfo = new List<PaymentInfo> ();

		protected override string GetRequestName ()
		{
			return "GetPaymentsInfo";
		}

		protected override string GetRequestParams ()
		{
			var paramsBuilder = new StringBuilder ();
			var datePart = base.GetRequestParams ();
			if (datePart != null) {
				paramsBuilder.Append (datePart);
			}
			return paramsBuilder.ToString ();
		}

		protected override string Fill (JObject root, CancellationToken cancellationToken)
		{
			string statusText = base.Fill (root, cancellationToken);
			if (statusText != null) {
				return statusText;
			}

			JToken paymentsToken = root ["Payments"];
			tmpListPaymentInfo = new List<PaymentInfo> ();

			if (paymentsToken != null && paymentsToken.Type == JTokenType.Array) {
				IEnumerable<JObject> children = paymentsToken.Children<JObject> ();

				foreach (JObject jOjb in children) {
					cancellationToken.ThrowIfCancellationRequested ();
					ParseChild (jOjb);
				}
			}
			return null;
		}

		/// <summary>
		/// Entries lacking a date or an amount are dropped. A missing location is kept as null.
		/// </summary>
		private void ParseChild (JObject jObj)
		{
			var date = jObj ["Date"].ToObjectOrDefault<DateTime?> ();
			var location = jObj ["Location"].ToObjectOrDefault<string> ();
			var amount = jObj ["Amount"].ToObjectOrDefault<decimal?> ();

			if (date != null && amount != null) {
				tmpListPaymentInfo.Add (new PaymentInfo (date.Value, location, amount.Value));
			}
		}

		public ERefreshType RefreshType{ get; private set; }

		public void SetRefreshType (ERefreshType type)
		{
			RefreshType = type;
		}

		protected override bool BeforeRefreshStart ()
		{
			if (!base.BeforeRefreshStart ()) {
				return false;
			}

			// In Refresh mode with an empty cache, the request simply restarts from the first page
			// with no dates. Otherwise it asks for up to 100 items, trims the cache to its 30
			// newest, and uses the oldest kept date as the start date, so the response covers the
			// kept range.
			if (RefreshType == ERefreshType.Refresh) {
				if (listPaymentInfo.Count == 0) {
					TakeNumber = 0;
					ResetDates ();
				} else {
					TakeNumber = 0;
					this.Take = 100;
					ResetDates ();

					int count = 30;
					if (listPaymentInfo.Count > count) {
						listPaymentInfo.RemoveRange (count, listPaymentInfo.Count - count);
					}
					StartDate = GetOldestDate ();
				}
			} else { 
				ResetDates ();
				this.Take = DefaultTake;
					
				int takedCount = listPaymentInfo.Count;
				int prevTakeNumber = TakeNumber;
				TakeNumber = takedCount / Take;

				if (TakeNumber == prevTakeNumber) {
					if (ErrorCode == 1001) {
						if (DateTime.Now - LastTryTime < new TimeSpan (0, 0, 3)) {
							return false;
						}
					} else {
						return false;
					}
					
				} else {
					prevTakeNumber = TakeNumber;
				}
			}

			return true;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();

			// In Refresh mode the network result decides what the list contains. For each payment
			// from the network, an equal cached instance is reused if one is left. Cached
			// duplicates are tracked per key: with two equal cached payments and three equal ones
			// from the network, two cached objects are reused and one new object is added.
			if (RefreshType == ERefreshType.Refresh) {

				Dictionary<PaymentInfo, List<PaymentInfo>> refilteredMap = 
					new Dictionary<PaymentInfo, List<PaymentInfo>> (eqComparer);

				foreach (PaymentInfo fromCache in listPaymentInfo) {
					List<PaymentInfo> inserted = null;
					if (!refilteredMap.TryGetValue (fromCache, out inserted)) {
						inserted = new List<PaymentInfo> ();
						refilteredMap.Add (fromCache, inserted);
					}
					inserted.Add (fromCache);
				}

				List<PaymentInfo> refilteredList = new List<PaymentInfo> ();

				foreach (PaymentInfo fromNetwork in tmpListPaymentInfo) {
					List<PaymentInfo> inserted = null;
					if (refilteredMap.TryGetValue (fromNetwork, out inserted)
					    && inserted.Count > 0) {
						refilteredList.Add (inserted [0]);
						inserted.RemoveAt (0);
					} else {
						refilteredList.Add (fromNetwork);
					}			
				}
				listPaymentInfo = refilteredList;
				listPaymentInfo.Sort (comparer);
			} else {
				// When loading more, cached items past Skip are dropped before the new page is
				// appended. With Skip 30 and 45 cached, items 30 to 44 are replaced by the new
				// page.
				listPaymentInfo.RemoveRange (Skip.Value, listPaymentInfo.Count - Skip.Value);
				listPaymentInfo.AddRange (tmpListPaymentInfo);
				listPaymentInfo.Sort (comparer);
			}
			tmpListPaymentInfo = null;
		}

		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpListPaymentInfo = null;
		}

		/// <summary>
		/// This returns the last item's Month, which is the oldest date only because the list is
		/// sorted in descending order.
		/// </summary>
		public DateTime? GetOldestDate ()
		{
			if (listPaymentInfo.Count > 0) {
				return listPaymentInfo [listPaymentInfo.Count - 1].Month;
			}
			return null;
		}

		/// <summary>
		/// Each call returns a new list. It leaves out non-positive amounts and one fixed location
		/// label, compared case-insensitively.
		/// </summary>
		public IReadOnlyList<PaymentInfo> GetListPaymentInfo ()
		{
			return listPaymentInfo.Where (item => item.Amount > 0 && !string.Equals (item.Location, "Оплата ТМ", StringComparison.CurrentCultureIgnoreCase)).ToList ();
		}

		public override void Reset ()
		{
			base.Reset ();
			listPaymentInfo.Clear ();
		}

		/// <summary>
		/// The hash combines Amount, Month and Location. It must stay consistent with
		/// PaymentInfo.Equals, or equal payments will land in different buckets of refilteredMap.
		/// </summary>
		class PaymentEqualityComparer : IEqualityComparer<PaymentInfo>
		{
			public bool Equals (PaymentInfo x, PaymentInfo y)
			{
				return x.Equals (y);
			}

			public int GetHashCode (PaymentInfo p)
			{
				return (((17 * 23) + p.Amount.GetHashCode ()) * 23
				        + p.Month.GetHashCode ()) * 23 + (p.Location != null ? p.Location.GetHashCode () : 0);
			}
		}

		class PaymentComparer : IComparer<PaymentInfo>
		{
			public int Compare (PaymentInfo x, PaymentInfo y)
			{
				// The result is negated so that later months sort first.
				return -x.Month.CompareTo (y.Month);
			}
		}
	}
}
