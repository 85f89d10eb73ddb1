/*
 * Holds one account's question/answer pairs. Parsed server pairs enter through ApplyParseData,
 * which matches them by Id and either adds them or attaches or replaces answers. Locally asked
 * questions sit in a separate client list until CallbackSend moves them into the main list. The
 * main list stays sorted by question date, and two dictionaries index the same pairs by Id and by
 * message; each add to the main list updates all three. Load and GetSaveOperations convert pairs
 * to and from this account's CallbackPairSave rows.
 */
using System;
using System.Collections.Generic;
using FenreLio.Store;

namespace FenreLio
{
	internal class FeedbackManager: IDisposable, IStored
	{
		Account account;
		List<CallbackPair> listCallbacks = new List<CallbackPair>();
		/// <summary>
		/// Maps both the question and the answer of each main-list pair to that pair. It is filled
		/// with Dictionary.Add, so the same message twice throws.
		/// </summary>
		Dictionary<MessageInfo, CallbackPair> dictMessageToPair = new Dictionary<MessageInfo, CallbackPair>();
		Dictionary<int, CallbackPair> dictIdToPair = new Dictionary<int, CallbackPair>();
		List<CallbackPair> listClientQuestions = new List<CallbackPair>();

		public FeedbackManager(Account account)
		{
			this.account = account;
		}

		public event Action<CallbackPair> OnCallbackAdd;
		public event Action<CallbackPair> OnAnswerAdd;
		public event Action<CallbackPair> OnQuestionAdd;
		public event Action<CallbackPair> OnCallbackUpdate;

		/// <summary>
		/// Handles three cases per parsed pair. An unknown Id is added. A known pair without an
		/// answer gets the parsed answer through AddAnswer. A known pair with an answer has it
		/// replaced only when the text differs. A parsed pair without an answer never removes an
		/// existing one.
		/// </summary>
		internal void ApplyParseData(List<CallbackPair> tmpListCallbacks)
		{
			foreach (var cb in tmpListCallbacks)
			{
				CallbackPair existingPair = null;
				if (dictIdToPair.TryGetValue(cb.Id, out existingPair))
				{
					if (existingPair.Answer == null)
					{
						if (cb.Answer != null)
						{
							// OnCallbackUpdate fires before the answer is attached; OnAnswerAdd
							// follows from AddAnswer.
							existingPair.UpdateTime = DateTime.Now;
							OnCallbackUpdate?.Invoke(existingPair);
							AddAnswer(cb.Answer, existingPair.Question);
						}
					}
					else
					{
						if (cb.Answer != null)
						{
							if (existingPair.Answer.Text != cb.Answer.Text)
							{
								dictMessageToPair.Remove(existingPair.Answer);
								existingPair.Answer = cb.Answer;
								dictMessageToPair.Add(cb.Answer, existingPair);
                                existingPair.UpdateTime = DateTime.Now;
                                OnCallbackUpdate?.Invoke(existingPair);
							}
						}
					}
				}
				else
				{
                    cb.UpdateTime = DateTime.Now;
                    AddCallback(cb);
				}
			}
			tmpListCallbacks = null;
		}

		/// <summary>
		/// Insertion-sort step: scans from the end for the last pair with an earlier question date
		/// and inserts after it. Example: dates [1, 2, 2] with a new 2 stop at index 0 and insert
		/// at 1, ahead of the equal ones. Lifted comparisons with a null date are false, so a pair
		/// without a question date goes to the front. dictIdToPair.Add throws if the Id is already
		/// present.
		/// </summary>
		void AddCallback(CallbackPair cb, bool isClient = false)
		{
			var date = cb.Question?.Date;
			
			if (cb.Question != null)
			{
				dictMessageToPair.Add(cb.Question, cb);
			}
			if (cb.Answer != null)
			{
				dictMessageToPair.Add(cb.Answer, cb);
			}
			dictIdToPair.Add(cb.Id, cb);

			int index = listCallbacks.Count - 1;
			for (; index >= 0; index--)
			{
				if (date > listCallbacks[index].Question?.Date)
				{
					break;
				}
			}
			listCallbacks.Insert(index + 1, cb);

			// Pairs moved by CallbackSend report through OnCallbackUpdate instead.
			if (!isClient)
			{
				OnCallbackAdd?.Invoke(cb);
			}
		}

		/// <summary>
		/// The pair goes only to the client list, not into the dictionaries, and has no answer.
		/// </summary>
		public CallbackPair AddQuestion(string text)
		{
			var cb = new CallbackPair(new MessageInfo(text, DateTime.Now), null);

			listClientQuestions.Add(cb);
			OnQuestionAdd?.Invoke(cb);

			return cb;
		}

		internal void CallbackSentError(CallbackPair cb, string error)
		{
			cb.Question.IsSentError = true;
			cb.Question.Send = false;
			OnCallbackUpdate?.Invoke(cb);
		}

		/// <summary>
		/// Moves the pair into the sorted main list. Its Id becomes a dictIdToPair key, so it must
		/// be set and unused by then.
		/// </summary>
		internal void CallbackSend(CallbackPair cb)
		{
			listClientQuestions.Remove(cb);
			cb.Question.Send = true;
			AddCallback(cb, true);
			OnCallbackUpdate?.Invoke(cb);
		}

		public IReadOnlyList<CallbackPair> GetClientCallbacksList()
		{
			return listClientQuestions;
		}

		/// <summary>
		/// Matches the pair whose Question equals the given message by ==. It stops at the first
		/// match and never overwrites an existing answer.
		/// </summary>
		internal void AddAnswer(MessageInfo answer, MessageInfo question)
		{
			foreach (var cb in listCallbacks)
			{
				if (cb.Question == question)
				{
					if (cb.Answer == null)
					{
						cb.Answer = answer;
						dictMessageToPair.Add(answer, cb);
						OnAnswerAdd?.Invoke(cb);
					}
					
					break;
				}
			}
		}

		/// <summary>
		/// Question messages are keys too, so this also finds a pair by its question; returns null
		/// when the message is unknown.
		/// </summary>
		public CallbackPair GetPairForAnswer(MessageInfo answer)
		{
			CallbackPair pair = null;
			dictMessageToPair.TryGetValue(answer, out pair);
			return pair;
		}

		public IReadOnlyList<CallbackPair> GetCallbacksList()
		{
			return listCallbacks;
		}

		public void Dispose()
		{
			OnCallbackAdd = null;
			OnAnswerAdd = null;
			OnQuestionAdd = null;
			OnCallbackUpdate = null;
		}

		public int Count => listCallbacks.Count;

		/// <summary>
		/// Earliest question date, read from the front of the sorted list. Returns null when the
		/// list is empty or the first pair has no question or date.
		/// </summary>
		public DateTime? GetOldestDate()
		{
			if(listCallbacks.Count > 0)
			{
				return listCallbacks[0].Question?.Date;
			}
			return null;
		}

		/// <summary>
		/// Keeps the 30 pairs at the end of the sorted list; 45 pairs, for example, drop the first
		/// 15. The dictionaries are rebuilt through AddCallback, which raises OnCallbackAdd again
		/// for each kept pair. Client questions are untouched.
		/// </summary>
		public void Reset()
		{
			const int LeaveLastCount = 30;
			if (listCallbacks.Count > LeaveLastCount)
			{
                listCallbacks.RemoveRange(0, listCallbacks.Count - LeaveLastCount);
			}
			var oldList = listCallbacks;
            listCallbacks = new List<CallbackPair>();
            dictIdToPair.Clear();
            dictMessageToPair.Clear();
            foreach (var cb in oldList)
            {
                AddCallback(cb);
            }
		}

        public void Save()
        {
            AppLk.Storage.SaveAllAsync(GetSaveOperations());
        }

        /// <summary>
        /// Replaces all lists from rows whose AccountGuid matches. Rows are appended in storage
        /// order, without re-sorting and without raising events. The primary key joins the account
        /// Guid and the Id, so within one account Ids don't repeat and the dictionary Add calls
        /// meet no duplicates from storage.
        /// </summary>
        public void Load()
        {
            var accountGuid = account.Guid.ToString();
            var callbacksPairSaveList = AppLk.Storage.LoadAll<CallbackPairSave>(cbs => cbs.AccountGuid == accountGuid);
            listCallbacks.Clear();
            dictIdToPair.Clear();
            dictMessageToPair.Clear();
            listClientQuestions.Clear();
            if (callbacksPairSaveList != null)
            {
                foreach (var pairSave in callbacksPairSaveList)
                {
                    MessageInfo question = null;
                    MessageInfo answer = null;

                    if (pairSave.IsQuestionPresented)
                    {
                        question = new MessageInfo(pairSave.QuestionText);
                        question.Date = pairSave.QuestionDate;
                        question.IsSentError = pairSave.QuestionIsSentError;
                        question.Send = pairSave.QuestionSend;
                    }
                    if (pairSave.IsAnswerPresented)
                    {
                        answer = new MessageInfo(pairSave.AnswerText);
                        answer.Date = pairSave.AnswerDate;
                        answer.IsSentError = pairSave.AnswerIsSentError;
                        answer.Send = pairSave.AnswerSend;
                    }
                    var cb = new CallbackPair(question, answer);
                    cb.Id = pairSave.Id;
                    cb.UpdateTime = pairSave.UpdateTime;
                    cb.IsClient = pairSave.IsClient;
                    if (pairSave.SavedInMainList)
                    {
                        listCallbacks.Add(cb);
                        if (cb.Question != null)
                        {
                            dictMessageToPair.Add(cb.Question, cb);
                        }
                        if (cb.Answer != null)
                        {
                            dictMessageToPair.Add(cb.Answer, cb);
                        }
                        dictIdToPair.Add(cb.Id, cb);
                    }
                    else
                    {
                        listClientQuestions.Add(cb);
                    }


                }
            }
        }

        /// <summary>
        /// Only pairs with a positive Id are written, so an asked question without an Id is not
        /// persisted. SavedInMainList tells Load which list to rebuild the pair into. The condition
        /// string limits the list operation to this account's rows.
        /// </summary>
        public List<SaveOperation> GetSaveOperations()
        {
            List<CallbackPairSave> saveList = new List<CallbackPairSave>();
            foreach (var cb in listCallbacks)
            {
                if (cb.Id > 0)
                {
                    var save = CreateCallbackPairSave(cb);
                    save.SavedInMainList = true;
                    saveList.Add(save);
                }
            }
            foreach (var cb in listClientQuestions)
            {
                if (cb.Id > 0)
                {
                    var save = CreateCallbackPairSave(cb);
                    save.SavedInMainList = false;
                    saveList.Add(save);
                }
            }

            return new List<SaveOperation>()
            {
                new SaveListOperation(saveList, typeof(CallbackPairSave), $"AccountGuid='{account.Guid.ToString()}'")
            };
        }

        CallbackPairSave CreateCallbackPairSave(CallbackPair cb)
        {
            var save = new CallbackPairSave();
            save.AccountCallbackId = account.Guid + " " + cb.Id;
            save.AccountGuid = account.Guid.ToString();
            save.Id = cb.Id;
            save.IsClient = cb.IsClient;
            save.UpdateTime = cb.UpdateTime;

            if (cb.Question != null)
            {
                save.IsQuestionPresented = true;
                save.QuestionDate = cb.Question.Date;
                save.QuestionIsSentError = cb.Question.IsSentError;
                save.QuestionText = cb.Question.Text;
                save.QuestionSend = cb.Question.Send;
            }
            if (cb.Answer != null)
            {
                save.IsAnswerPresented = true;
                save.AnswerDate = cb.Answer.Date;
                save.AnswerIsSentError = cb.Answer.IsSentError;
                save.AnswerText = cb.Answer.Text;
                save.AnswerSend = cb.Answer.Send;
            }

            return save;
        }
    }
}
