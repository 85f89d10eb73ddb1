/*
 * Feeds a RecyclerView with a customer–operator conversation kept in one ordered rows list:
 * questions sorted by date, each answer placed directly after its question. The messages set
 * guards against adding the same message twice. The optional loading row at adapter position 0
 * shifts every row by Offset, and all returned positions and notifications include that shift.
 * Binding position 0 calls CheckNeedLoading, which posts one NeedLoading request per row count.
 * When the handler returns true, IsLoading is turned on, and the loading row stays until IsLoading
 * is set back to false.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    /// <summary>
    /// Адаптер переписки с оператором: вопросы клиента по дате, ответ сразу за своим вопросом.
    /// Когда показано самое старое сообщение, просит загрузить более ранние (NeedLoading).
    /// </summary>
    class CallbackMessagesAdapter : RecyclerView.Adapter
    {
        /// <returns>true, если загрузка идёт</returns>
        public delegate bool NeedLoadingHandler(CallbackMessagesAdapter adapter);

        const int TypeQuestion = 0;
        const int TypeAnswer = 1;
        const int TypeLoading = 2;

        /// <summary>
        /// A question row has Message and Question pointing at the same object. An answer row keeps
        /// its question in Question, which is how IsAnswer and the date ordering tell the two kinds
        /// apart.
        /// </summary>
        class MessageRow
        {
            public MessageInfo Message;
            public MessageInfo Question;
            public bool IsAnswer
            {
                get { return Message != Question; }
            }
        }

        class MessageViewHolder : RecyclerView.ViewHolder
        {
            public TextView tvMessage;
            public TextView tvDate;
            public TextView tvStatus;

            public MessageViewHolder(View view) : base(view)
            {
                tvMessage = view.FindViewById<TextView>(Resource.Id.textMessage);
                tvDate = view.FindViewById<TextView>(Resource.Id.textDate);
                tvStatus = view.FindViewById<TextView>(Resource.Id.textStatus);
            }
        }

        private Activity activity;
        private LinearLayoutManager layoutManager;
        private RecyclerView recyclerView;
        private List<MessageRow> rows = new List<MessageRow>();
        /// <summary>
        /// Every message currently in rows, so AddQuestion and AddAnswer can reject repeats without
        /// scanning the list.
        /// </summary>
        private HashSet<MessageInfo> messages = new HashSet<MessageInfo>();
        private bool isLoading;
        /// <summary>
        /// Row count at the last NeedLoading request. Starting at -1 lets the first check through;
        /// if a load adds no rows, the count is unchanged and no further request is made.
        /// </summary>
        private int needLoadingCount = -1;

        public event NeedLoadingHandler NeedLoading;

        public CallbackMessagesAdapter(Activity activity, LinearLayoutManager layoutManager, RecyclerView recyclerView)
        {
            this.activity = activity;
            this.layoutManager = layoutManager;
            this.recyclerView = recyclerView;
        }

        /// <summary>Показывать строку загрузки ранних сообщений (первая строка)</summary>
        public bool IsLoading
        {
            get { return this.isLoading; }
            set
            {
                // Setting the same value again sends no notification, so position 0 is never
                // inserted or removed twice.
                if (this.isLoading == value)
                    return;
                this.isLoading = value;
                if (value)
                    this.NotifyItemInserted(0);
                else
                    this.NotifyItemRemoved(0);
            }
        }

        private int Offset
        {
            get { return this.isLoading ? 1 : 0; }
        }

        /// <summary>Добавить вопрос клиента</summary>
        /// <returns>позиция в адаптере или -1, если уже есть</returns>
        public int AddQuestion(MessageInfo question, bool notify)
        {
            if (question == null || this.messages.Contains(question))
                return -1;

            // Undated questions sort as the latest possible time and so go to the end.
            var date = question.Date ?? DateTime.MaxValue;
            int idx = this.rows.Count;
            // Walks back from the end past every row whose question is later. Answer rows use
            // their question's date, so they stay with it. Example: rows q1 10:00, q2 10:05, its
            // answer, q3 10:10; adding 10:07 stops at index 3, between the answer and q3. Equal
            // dates keep arrival order.
            while (idx > 0 && (this.rows[idx - 1].Question.Date ?? DateTime.MaxValue) > date)
                idx--;

            this.messages.Add(question);
            this.rows.Insert(idx, new MessageRow { Message = question, Question = question });
            // With notify false, the caller must tell the RecyclerView about the insertion itself.
            if (notify)
                this.NotifyItemInserted(idx + this.Offset);
            return idx + this.Offset;
        }

        /// <summary>Добавить ответ сразу за его вопросом</summary>
        /// <returns>позиция в адаптере или -1, если ответ уже есть или нет вопроса</returns>
        public int AddAnswer(MessageInfo answer, MessageInfo question)
        {
            if (answer == null || this.messages.Contains(answer))
                return -1;

            // Finds the row whose Message is the question; if there is none, the answer is dropped
            // and -1 is returned.
            int idx = this.rows.FindIndex(r => r.Message == question);
            if (idx < 0)
                return -1;

            this.messages.Add(answer);
            // Goes right after the question row, so a second answer to the same question lands
            // above the earlier one.
            this.rows.Insert(idx + 1, new MessageRow { Message = answer, Question = question });
            this.NotifyItemInserted(idx + 1 + this.Offset);
            return idx + 1 + this.Offset;
        }

        /// <summary>Обновить строки пары (состояние отправки, новый текст ответа)</summary>
        public void UpdateCallback(CallbackPair pair)
        {
            for (int i = 0; i < this.rows.Count; i++)
            {
                var row = this.rows[i];
                // Both the question row and its answer rows are refreshed, so a status change
                // redraws the whole pair.
                if (row.Question != pair.Question)
                    continue;
                // When the pair now carries a different answer object, the row and the duplicate
                // set switch to it. If there is no answer row yet, nothing is inserted here.
                if (row.IsAnswer && pair.Answer != null && row.Message != pair.Answer)
                {
                    this.messages.Remove(row.Message);
                    this.messages.Add(pair.Answer);
                    row.Message = pair.Answer;
                }
                this.NotifyItemChanged(i + this.Offset);
            }
        }

        private void CheckNeedLoading()
        {
            // Stops if a load is running, if a request was already made at this row count, or if
            // the top row is not on screen.
            if (this.isLoading || this.needLoadingCount == this.rows.Count || this.layoutManager.FindFirstVisibleItemPosition() > 0)
                return;
            this.needLoadingCount = this.rows.Count;
            // Posted because this runs during binding, when the adapter must not be changed.
            // isLoading is checked again in case loading began in the meantime.
            this.recyclerView.Post(() =>
            {
                var handler = this.NeedLoading;
                if (!this.isLoading && handler != null && handler(this))
                    this.IsLoading = true;
            });
        }

        private static string GetStatusText(MessageInfo question)
        {
            // A send error takes precedence over the sent flag.
            if (question.IsSentError)
                return "Не отправлено";
            if (question.Send)
                return "Отправлено";
            return "Отправляется…";
        }

        #region override

        public override int ItemCount
        {
            get { return this.rows.Count + this.Offset; }
        }

        public override int GetItemViewType(int position)
        {
            // Converts the adapter position to a rows index; while the loading row is shown,
            // position 0 becomes -1.
            position -= this.Offset;
            if (position < 0)
                return TypeLoading;
            return this.rows[position].IsAnswer ? TypeAnswer : TypeQuestion;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case TypeLoading:
                    return new LoadingViewHolder(this.activity.LayoutInflater.Inflate(Resource.Layout.list_loading_item, parent, false));
                case TypeAnswer:
                    return new MessageViewHolder(this.activity.LayoutInflater.Inflate(Resource.Layout.callback_answer_item, parent, false));
                default:
                    return new MessageViewHolder(this.activity.LayoutInflater.Inflate(Resource.Layout.callback_question_item, parent, false));
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The loading row's holder is not a MessageViewHolder and needs no data.
            var vh = holder as MessageViewHolder;
            if (vh != null)
            {
                var row = this.rows[position - this.Offset];
                vh.tvMessage.Text = row.Message.Text;
                vh.tvDate.Text = row.Message.Date.HasValue ? row.Message.Date.Value.ToString("dd.MM.yyyy HH:mm") : "";
                // Only item layouts that contain a textStatus view show a send status.
                if (vh.tvStatus != null)
                    vh.tvStatus.Text = GetStatusText(row.Message);
            }

            // Binding the top row while messages are present is what asks for older ones.
            if (position == 0 && this.rows.Count > 0)
                this.CheckNeedLoading();
        }

        #endregion
    }
}
