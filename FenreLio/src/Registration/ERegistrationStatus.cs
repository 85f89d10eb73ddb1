namespace FenreLio.Registration
{
    /// <summary>
    /// состояние заявки на регистрацию (число приходит от сервера);
    /// вторые имена - те же состояния под названиями, которыми их зовут экраны приложения
    /// </summary>
    public enum ERegistrationStatus
    {
        /// <summary>заявки нет</summary>
        unknown = 0,
        /// <summary>заявка отправлена</summary>
        newRequest = 1,
        /// <summary>уточнённая заявка отправлена</summary>
        specifiedSended = 2,
        /// <summary>заявку нужно уточнить</summary>
        needSpecify = 3,
        /// <summary>заявка одобрена, осталось задать пароль</summary>
        approved = 4,
        /// <summary>заявка отклонена</summary>
        rejected = 5,
        /// <summary>приглашение в офис</summary>
        invitedToOffice = 6,
        /// <summary>регистрация завершена</summary>
        complete = 7,

        /// <summary>
        /// Each alias shares its number with a primary name, so the two cannot be told apart at run
        /// time. A switch listing both names for one value will not compile.
        /// </summary>
        NotRegister = unknown,
        Sent = newRequest,
        SendedRegistered = newRequest,
        Processing = specifiedSended,
        NotReceivedStatus = specifiedSended,
        Registered = approved,
        NotActual = needSpecify,
        NotRegistered = needSpecify,
        Missing = rejected,
        RegistrationCanceled = rejected,
        Actual = invitedToOffice,
        CancelUserCancel = invitedToOffice,
        Reattachment = complete
    }

    public delegate void OnChangeStatusDelegate(ERegistrationStatus status);
}
