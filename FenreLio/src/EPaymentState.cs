namespace FenreLio
{
    /// <summary>
    /// состояние онлайн-оплаты (число приходит от сервера)
    /// </summary>
    public enum EPaymentState
    {
        _new = 0,
        success = 1,
        canceled = 2,
        rejected = 3,
        /// <summary>зачислено в 1С</summary>
        registered1c = 4,

        /// <summary>
        /// These aliases equal success and registered1c, so a switch cannot list both names.
        /// </summary>
        Success = success,
        Finish = registered1c
    }
}
