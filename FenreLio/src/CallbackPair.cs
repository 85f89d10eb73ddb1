using System;

namespace FenreLio
{
	/// <summary>
	/// пара CallBack вопрос->ответ
	/// </summary>
	public class CallbackPair : IUpdatable
	{
		/// <summary>
		/// For pairs that already have an id; IsClient stays false.
		/// </summary>
		internal CallbackPair(int id, MessageInfo question, MessageInfo answer)
		{
			Question = question;
			Answer = answer;
			Id = id;
		}

		/// <summary>
		/// For a pair started by the client: Id is -1 until one is assigned, and IsClient is true.
		/// </summary>
		public CallbackPair(MessageInfo question, MessageInfo answer)
		{
			Question = question;
			Answer = answer;
			Id = -1;
			IsClient = true;
		}

		/// <summary>
		/// сообщение от клиента
		/// </summary>
		public bool IsClient { get; internal set; }

		/// <summary>
		/// идентификатор
		/// </summary>
		public int Id { get; internal set; }

		/// <summary>
		/// вопрос
		/// </summary>
		public MessageInfo Question { get; private set; }

		/// <summary>
		/// ответ
		/// </summary>
		public MessageInfo Answer { get; set; }

		/// <summary>
		/// время
		/// </summary>
		public DateTime UpdateTime { get; internal set; }
	}
}
