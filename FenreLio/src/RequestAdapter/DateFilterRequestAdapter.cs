/*
 * Builds the query string for requests that can be limited to a date range, on top of the
 * partition parameters from the base class. Callers set the range with SetFilterDate, and Reset or
 * ResetDates clear it. GetRequestParams appends a start date only when one is set. It always
 * appends an end date, capped at the start of tomorrow.
 */
using System.Text;
using System;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	abstract internal class DateFilterRequestAdapter : PartitionRequestAdapter
	{
		public DateFilterRequestAdapter (Account accaunt, ERequestType type = ERequestType.get)
			: base (accaunt, 30, type)
		{
		}

		public DateTime? StartDate{ get; protected set; }

		public DateTime? EndDate{ get; protected set; }

		/// <summary>
		/// Marks the filter as set even when both dates are null, so IsSetFilterDate tells whether
		/// the caller chose a range, not whether any bound exists.
		/// </summary>
		public void SetFilterDate (DateTime? startDate, DateTime? endDate)
		{
			StartDate = startDate;
			EndDate = endDate;
			IsSetFilterDate = true;
		}

		public bool IsSetFilterDate{ get; private set; }

		protected void ResetDates ()
		{
			StartDate = null;
			EndDate = null;
			IsSetFilterDate = false;
		}

		public override void Reset ()
		{
			base.Reset ();
			ResetDates ();
		}

		/// <summary>
		/// Any base parameters come first, and each later pair is joined with "&amp;" only when the
		/// builder already holds text. That way the result never starts with a separator.
		/// </summary>
		protected override string GetRequestParams ()
		{
			var paramsBuilder = new StringBuilder ();
			var baseParams = base.GetRequestParams ();
			if (baseParams != null) {
				paramsBuilder.Append (baseParams);
			}
			if (StartDate != null) {
				if (paramsBuilder.Length > 0) {
					paramsBuilder.Append ("&");
				}
				paramsBuilder.Append ("startDate=");
				paramsBuilder.Append (StartDate.Value.ToString ("yyyy-MM-dd"));
			}

			// The cap is midnight at the start of tomorrow: at 14:30 on day D, maxDateTime is day
			// D+1 00:00. A later EndDate is clamped to it, and a missing EndDate becomes it.
			DateTime current = DateTime.Now;
			DateTime maxDateTime = (new DateTime (current.Year, current.Month, current.Day)) + new TimeSpan (24, 0, 0);
			DateTime reqEndtDate;
			if (EndDate != null) {
				reqEndtDate = EndDate.Value;
				if (reqEndtDate > maxDateTime) {
					reqEndtDate = maxDateTime;
				}
			} else {
				reqEndtDate = maxDateTime;
			}
				
			if (paramsBuilder.Length > 0) {
				paramsBuilder.Append ("&");
			}
			paramsBuilder.Append ("endDate=");
			paramsBuilder.Append (reqEndtDate.ToString ("yyyy-MM-dd"));
			
			return paramsBuilder.ToString ();
		}
	}
}
