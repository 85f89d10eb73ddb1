/*
 * Maps request types and statuses to Russian display text, and defines RequestInfo, a work request
 * with contact details, a date, a description and a status. A new request gets a fresh Guid and
 * starts as WaitSend. SetGuid replaces the identifier, and SetStatus changes the status and
 * returns the same object so calls can be chained.
 */
using System;

namespace FenreLio
{
	/// <summary>
	/// описание работ
	/// </summary>
    public static class RequestHelper
    {
        public static string RequestTypeToString(ERequestType type)
		{
            switch(type)
			{
                case ERequestType.MeterDefect:
                    return "Неисправность счётчика";
				case ERequestType.SealMeter:
					return "Пломбировка счётчика";
				case ERequestType.SealDefect:
					return "Повреждение пломб(ы)";
				case ERequestType.Inventory:
					return "Посещение контролёра (инвентаризация)";
				// Any type not listed above, including a value cast from another integer, falls
				// back to the unknown-type text.
				default:
					return "Неизвестный тип работ";
			}
		}

		public static string RequestStatusToString(ERequestStatus status)
		{
            switch(status)
			{
                case ERequestStatus.WaitSend:
                    return "Готово к отправке";
				case ERequestStatus.Sent:
                    return "Отправлено";
                case ERequestStatus.ExecutionAwait:
                    return "Ожидает исполнения";
                case ERequestStatus.Executed:
                    return "Исполнено";
                case ERequestStatus.Rejected:
                    return "Отклонено";
                // Unlisted statuses fall back here, by the same rule as RequestTypeToString.
                default:
                    return "Неизвестный статус";
            }
        }
    }

    /// <summary>
    /// описание работ
	/// </summary>
    public class RequestInfo : IDate
    {
        private Guid _Guid;

        /// <summary>
        /// Copies the name, address, phone and email at construction, so later reassignment of the
        /// account's properties is not seen. A null account throws on member access.
        /// </summary>
        public RequestInfo(ERequestType type, Account accaunt, DateTime workDate, string description)
            : this(type, accaunt.Name, accaunt.Address, accaunt.Phone, accaunt.Email, workDate, description)
        {
        }

        public RequestInfo(ERequestType type, string name, string address, string phone, string email, DateTime workDate, string description)
        {
            _Guid = Guid.NewGuid();
            Type = type;
            Name = name;
            Address = address;
            Phone = phone;
            Email = email;
            // The work date is kept in Month.
            Month = workDate;
            Description = description;
            Status = ERequestStatus.WaitSend;
        }

		public Guid Guid
		{
			get
			{
				return this._Guid;
			}
		}

        public void SetGuid(Guid guid)
		{
			this._Guid = guid;
        }

        /// <summary>
        /// тип работ
        /// </summary>
        public ERequestType Type { get; private set; }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public string Phone { get; private set; }

        public string Email { get; private set; }

        /// <summary>
        /// месяц
        /// </summary>
        public DateTime Month { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// состояние исполнения операции
        /// </summary>
        public ERequestStatus Status { get; private set; }

        public RequestInfo SetStatus(ERequestStatus status)
        {
            this.Status = status;
            return this;
        }
    }
}
