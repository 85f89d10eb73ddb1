/*
 * Posts the text of a new feedback message for an account and keeps the FeedbackId the server
 * returns. The base SessionRequestAdapter sends the request under GetRequestName with the JSON
 * fragment from GetRequestParams. The ApplyParseData, ParseCancelled and RefreshComplete overrides
 * only call the base.
 */
using System;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	internal class ReqisterNewFeedbackRequestAdapter: SessionRequestAdapter
	{
		string text;

		public ReqisterNewFeedbackRequestAdapter (Account accaunt, string text
		) : base(accaunt, ERequestType.postJson)
		{
			this.text = text;
		}

		protected override string GetRequestName() { return "RegisterNewFeedback"; }

		protected override string GetRequestParams()
		{
			// Any newline left after EscapeForJson becomes the two-character \n escape, the form
			// FeedbackRequestAdapter.ParseChild turns back into line breaks.
			return string.Format("\"text\":\"{0}\"", text.EscapeForJson().Replace("\n", "\\n"));
		}

		protected override string Fill(Newtonsoft.Json.Linq.JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;
			// FeedbackId is set during Fill rather than in ApplyParseData, and it is 0 when the
			// member is missing.
			FeedbackId = root ["FeedbackId"].ToObjectOrDefault<int> ();
			return null;
		}

		public int FeedbackId {
			get;
			private set;
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
		}
		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
		}

		protected override void RefreshComplete ()
		{
			base.RefreshComplete ();
		}
	}
}
