using System;

namespace FenreLio
{
    /// <summary>
    /// Информация о услуге
    /// </summary>
    public class ServiceInfo : IDate
    {
        public ServiceInfo(string name, DateTime month, BillingInfo billing)
        {
            Month = month;
            Name = name;
            Billing = billing;
            // A fresh Guid for every instance, so equal name, month and billing still give
            // distinct ids.
            Guid = Guid.NewGuid();
        }

        /// <summary> Получить идентификатор информации. </summary>
        public Guid Guid { get; private set; }

        /// <summary>Получить наименование услуги.</summary>
        public string Name { get; internal set; }

        /// <summary>Получить месяц версии.</summary>
        public DateTime Month { get; internal set; }

        /// <summary> Получить информацию о начислениях </summary>
        public BillingInfo Billing { get; internal set; }
    }

    /// <summary>
    /// Информация по начислениям
    /// </summary>
    public class BillingInfo
    {
        /// <summary>
        /// All amounts start null, meaning not supplied, which is distinct from zero.
        /// </summary>
        public BillingInfo()
        {
        }

        /// <summary>Получить начальный баланс</summary>
		public decimal? StartBalance { get; internal set; }

        /// <summary>Получить сумму начислений</summary>
		public decimal? ChargedAmount { get; internal set; }

        /// <summary>Получить объем начислений</summary>
		public decimal? ChargedVolume { get; internal set; }

        /// <summary>Получить сумму оплат</summary>
		public decimal? PaidAmount { get; internal set; }

        /// <summary>Получить сумму начисления льгот</summary>
		public decimal? ChargedBenefitAmont { get; internal set; }

        /// <summary>Получить объем начисления льгот</summary>
		public decimal? ChargedBenefitVolume { get; internal set; }

        /// <summary>Получить сумму корректировки</summary>
		public decimal? PaymentBalanceCorrection { get; internal set; }

        /// <summary>Получить долг простить</summary>
		public decimal? ForgivenDebt { get; internal set; }

        /// <summary>Получить долг восстановить</summary>
		public decimal? RestoredDebt { get; internal set; }

        /// <summary>Получить конечный баланс</summary>
		public decimal? EndBalance { get; internal set; }
    }
}
