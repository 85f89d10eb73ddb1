/*
 * Searches a city's streets by text and exposes the most recent result. SendRequest builds a GET
 * with cityId, the URL-escaped text and Take. Fill parses the Lines array into tmpStreets, and
 * ApplyParseData swaps that list into streets. GetStreets therefore keeps returning the previous
 * list until a new parse is applied.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	public class GetStreetsRequestAdapter : RequestAdapter
	{
		public GetStreetsRequestAdapter () : base(null, ERequestType.get)
		{
			SearchText = "Со";
		}

		public string SearchText {
			get;
			set;
		}

		private int _Take = 30;
		public int Take {
			get { return _Take; }
			// Values below 1 are clamped, so setting 0 or -5 stores 1.
			set {
				_Take = value;
				if (_Take < 1)
					_Take = 1;
			}
		}

		public int CityId {
			get;
			set;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			// CityId is 0 unless the caller sets it.
			string reqString = string.Format("GetStreets?cityId={0}&text={1}&Take={2}", CityId
				, SearchText.EscapeForUrl(), _Take);
			return await AppLk.RequestManager.Get(reqString, EService.main, token);
		}

		private List<StreetInfo> streets = new List<StreetInfo>();
		private List<StreetInfo> tmpStreets=new List<StreetInfo>();

		/// <summary>
		/// ApplyParseData replaces the list reference instead of changing the list, so a list
		/// obtained earlier stays the same after a later refresh.
		/// </summary>
		public IReadOnlyList<StreetInfo> GetStreets()
		{
			return streets;
		}

		protected override string Fill(Newtonsoft.Json.Linq.JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;

			tmpStreets = new List<StreetInfo>();
			JToken oLines = root ["Lines"];
			if (oLines!= null && oLines.Type == JTokenType.Array)
			{
				var jArray = oLines.Children<JObject> ();
				foreach (JObject jObj in jArray) 
				{
					cancellationToken.ThrowIfCancellationRequested ();
					int id = jObj ["Id"].ToObjectOrDefault<Int32> ();
					string name= jObj["Name"].ToObjectOrDefault<string> ();
					tmpStreets.Add (new StreetInfo (id, name));
				}
			}
			return null;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			streets = tmpStreets;
			tmpStreets = new List<StreetInfo>();
		}
		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpStreets = new List<StreetInfo>();			
		}
	}
}
