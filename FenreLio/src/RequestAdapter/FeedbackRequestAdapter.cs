/*
 * Loads an account's feedback history in pages. Each element of the Messages array is parsed into
 * a CallbackPair holding the user's message and an optional operator answer. Fill collects the
 * pairs in tmpListCallbacks, ApplyParseData hands them to Account.FeedbackManager, and
 * ParseCancelled drops them. Before each refresh, BeforeRefreshStart sets the paging window from
 * RefreshType and the number of items the manager already holds.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	internal class FeedbackRequestAdapter : DateFilterRequestAdapter
	{
		public FeedbackRequestAdapter (Account accaunt, ERefreshType type) : base(accaunt, ERequestType.get)
		{
			RefreshType = type;
		}

		protected override string GetRequestName () { return "GetFeedback"; }

		/// <summary>
		/// Fill replaces this with a new list, ApplyParseData passes it on, and a cancelled parse
		/// sets it to null.
		/// </summary>
		private List<CallbackPair> tmpListCallbacks;

		protected override string Fill(Newtonsoft.Json.Linq.JObject root, CancellationToken cancellationToken)
		{
			string error = base.Fill (root, cancellationToken);
			if (error != null)
				return error;

			JToken oMessages = root ["Messages"];
			tmpListCallbacks = new List<CallbackPair>();
			if (oMessages!= null && oMessages.Type == JTokenType.Array) 
			{
				var jArray = oMessages.Children<JObject> ();
				foreach (JObject jOj in jArray) 
				{
					cancellationToken.ThrowIfCancellationRequested ();
					ParseChild (jOj);
				}
			}
			return null;
		}

		private void ParseChild(JObject jObj)
		{
			int feedbackId = jObj ["FeedbackId"].ToObjectOrDefault<Int32> ();
			DateTime callbackDT = jObj ["CreationDateTime"].ToObjectOrDefault<DateTime> ();
			string callbackText = jObj ["Text"].ToObjectOrDefault<string> ();
			DateTime? operatorDT = jObj ["OperatorAnswerDateTime"].ToObjectOrDefault<DateTime?>();
			string operatorText = jObj ["OperatorAnswerText"].ToObjectOrDefault<string> ();
			bool hasAnswer = jObj ["IsAnswered"].ToObjectOrDefault<bool> ();
			// Literal backslash-n sequences in the text become real line breaks.
			if (callbackText != null)
				callbackText = callbackText.Replace ("\\n", "\n");
			MessageInfo callback = new MessageInfo (callbackText, callbackDT);
			// The user's own message is marked as sent. An operator answer is created only when
			// IsAnswered is true; otherwise the pair's answer stays null.
			callback.Send = true;
			MessageInfo operatorAnswer = null;
			if (hasAnswer)
				operatorAnswer = new MessageInfo (operatorText, operatorDT);
			CallbackPair p = new CallbackPair (feedbackId, callback, operatorAnswer);
			tmpListCallbacks.Add (p);
		}

		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();
			Account.FeedbackManager.ApplyParseData (tmpListCallbacks);
		}
		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpListCallbacks = null;
		}


		public ERefreshType RefreshType{ get; private set;}


		public override void Reset ()
		{
			base.Reset ();
		}
		protected override bool BeforeRefreshStart ()
		{
			if (!base.BeforeRefreshStart())
				return false;
			
			// When refreshing up, an empty manager restarts from page 0 with reset dates.
			// Otherwise the request takes up to 100 items, starting from the oldest date the
			// manager holds.
			if (RefreshType == ERefreshType.up)
			{
				if (Account.FeedbackManager.Count == 0)
				{
					TakeNumber = 0;
					ResetDates ();
				}
				else
				{
					TakeNumber = 0;
					Take = 100;
					ResetDates ();
					StartDate=Account.FeedbackManager.GetOldestDate();
				}
			}
			else
			{
				// The page index is derived from the item count. For example, with 45 stored items
				// and a Take of 20, TakeNumber is 45 / 20 = 2. If that page is the same as last
				// time, the request is throttled by LastTryTime: it waits 3 seconds after error
				// code 1001 and 10 minutes otherwise.
				ResetDates ();
				Take = DefaultTake;
				int totalCount = Account.FeedbackManager.Count;
				int oldTakeNumber = TakeNumber;
				TakeNumber = totalCount / Take ;
				if (TakeNumber == oldTakeNumber)
				{
					if (ErrorCode == 1001)
					{
						if((DateTime.Now-LastTryTime) < new TimeSpan(0,0,3))
							return false;
						return true;
					}
					if ((DateTime.Now - LastTryTime) < new TimeSpan (0, 10, 0))
						return false;
				}
			}
			return true;
		}
		public override void Load()
		{
			base.Load ();
		}

		protected override string GetRequestParams()
		{
			System.Text.StringBuilder strBld = new System.Text.StringBuilder ();
			string baseParams = base.GetRequestParams ();
			if (baseParams != null) 
			{
				strBld.Append (baseParams);
			}
			return strBld.ToString();
		}

		public override List<SaveOperation> GetSaveOperations ()
		{
			return base.GetSaveOperations ();
		}


	}
}
