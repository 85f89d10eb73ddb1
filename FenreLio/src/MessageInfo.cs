using System;

namespace FenreLio
{
    /// <summary>
    /// информация о каком-то сообщении, которое или отсылаем или "входящие"
    /// </summary>
    public class MessageInfo
	{
        public MessageInfo(string text, DateTime? dt)
        {
            Text = text;
            Date = dt;
        }

        /// <summary>
        /// Stamps the message with the local time of creation; use the other constructor to pass a
        /// null date.
        /// </summary>
        public MessageInfo(string text)
            : this(text, DateTime.Now)
        {
        }

        public string Text { get; private set; }

        public DateTime? Date { get; internal set; }

		/// <summary>
		/// сообщение отправлено
		/// </summary>
		public bool Send { get; internal set; }

		/// <summary>
		/// ошибка отправки
		/// </summary>
		public bool IsSentError { get; internal set; }
	}
}
