/*
 * Looks up cities by search text without an account, which is why the base class gets null.
 * SendRequest builds its own GET URL from the search text and Take. Fill parses the "Lines" array
 * into a temporary list. ApplyParseData swaps that list in as the published result.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio.RequestAdapter
{
	public class GetCitiesRequestAdapter : RequestAdapter
	{
		public GetCitiesRequestAdapter ()
			: base (null, RequestAdapter.ERequestType.get)
		{
			// A fixed default search text is set, so a request can be sent before the caller
			// supplies one.
			SearchText = "Ор";
		}

		public string SearchText{ get; set; }

		private int _Take = 30;

		/// <summary>
		/// Values below 1 are stored as 1, so setting 0 or -5 sends Take=1.
		/// </summary>
		public int Take {
			get {
				return _Take;
			}
			set {
				_Take = value;
				if (_Take < 1) {
					_Take = 1;
				}
			}
		} 

		protected async override Task<string> SendRequest (CancellationToken token)
		{
			// The search text is URL-escaped before it goes into the query. A null SearchText
			// would fail at this call.
			string requestParams = string.Format ("GetCities?text={0}&Take={1}", 
				                       SearchText.EscapeForUrl (), _Take);
			return await AppLk.RequestManager.Get (requestParams, EService.main, token);

		}

		List<CityInfo> cities = new List<CityInfo>();

		public IReadOnlyList<CityInfo> GetCities()
		{
			return cities;
		}

		List<CityInfo> tmpCities = new List<CityInfo>();

		protected override string Fill (JObject root, CancellationToken cancellationToken)
		{
			string statusText = base.Fill (root, cancellationToken);
			if (statusText != null) {
				return statusText;
			}

			tmpCities = new List<CityInfo> ();

			JToken linesToken = root ["Lines"];
			if (linesToken != null && linesToken.Type == JTokenType.Array) {
				IEnumerable<JObject> children = linesToken.Children<JObject> ();
				foreach (JObject jOjb in children) {
					cancellationToken.ThrowIfCancellationRequested ();
					int id = jOjb ["Id"].ToObjectOrDefault<int> ();
					string name = jOjb ["Name"].ToObjectOrDefault<string> ();
					tmpCities.Add (new CityInfo (id, name));
				}
			}
			return null;
		}

		/// <summary>
		/// The list is replaced, not changed in place. A list returned earlier by GetCities keeps
		/// the old results, and a new staging list is made for the next parse.
		/// </summary>
		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			cities = tmpCities;
			tmpCities = new List<CityInfo> ();
		}

		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpCities = new List<CityInfo> ();
		}

	}

}
