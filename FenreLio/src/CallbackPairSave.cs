/*
 * SQLite row in table Callback that stores one question/answer pair flattened: a presence flag
 * plus text, date and send flags for each message.
 */
using System;
using SQLite;

namespace FenreLio
{
	[Table("Callback")]
	public class CallbackPairSave
	{
		public CallbackPairSave()	{	}

		/// <summary>
		/// The key joins the account Guid, a space and the pair Id, so equal Ids of different
		/// accounts don't collide.
		/// </summary>
		[PrimaryKey] public string AccountCallbackId{ get; set; }
		public string AccountGuid{ get; set; }
		/// <summary>
		/// Chooses which list Load puts the pair in.
		/// </summary>
		public bool SavedInMainList{ get; set; }
		public bool IsClient{ get; set; }
		public int Id { get; set; }
		public DateTime UpdateTime { get; set; }

		public bool IsQuestionPresented { get; set; }
		public string QuestionText { get; set; }
		public DateTime? QuestionDate { get; set; }
		public bool QuestionIsSentError { get; set; }
		public bool QuestionSend { get; set; }

		public bool IsAnswerPresented { get; set; }
		public string AnswerText { get; set; }
		public DateTime? AnswerDate { get; set; }
		public bool AnswerIsSentError { get; set; }
		public bool AnswerSend { get; set; }
	}
}
