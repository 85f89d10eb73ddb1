/*
 * Sends one gas meter reading as a JSON POST. When that succeeds, it triggers a refresh of the
 * meters adapter it was given, so the stored meters show the new reading. SetNewData must be
 * called before the request is sent.
 */
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace FenreLio.RequestAdapter
{
	internal class RegisterMeterDataRequestAdapter : SessionRequestAdapter
	{
		private IRequestAdapter metersInfoAdapter;

		public RegisterMeterDataRequestAdapter (Account accaunt, IRequestAdapter metersInfoAdapter)
			: base (accaunt, RequestAdapter.ERequestType.postJson)
		{
			this.metersInfoAdapter = metersInfoAdapter;
		}

		private int meterId;
		private decimal value;

		public void SetNewData(int meterId, decimal value){
			this.meterId = meterId;
			this.value = value;
		}

		protected override string GetRequestName ()
		{
			return "RegisterGasMeterIndication";
		}

		protected override string GetRequestParams ()
		{
			// The value is always written with six decimals in invariant culture, so 123.4 is sent
			// as "123.400000" whatever the device locale.
			return string.Format ("\"meterId\":\"{0}\",\"value\":\"{1}\"", 
				meterId, 
				value.ToString("0.000000", CultureInfo.InvariantCulture));
		}

		protected override void RefreshComplete ()
		{
			base.RefreshComplete ();
			metersInfoAdapter.Refresh (null);
		}
	}
}
