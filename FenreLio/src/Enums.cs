namespace FenreLio
{
    /// <summary>
    /// вид работ по заявке
    /// </summary>
    public enum ERequestType { MeterDefect, SealMeter, SealDefect, Inventory }

    /// <summary>
    /// состояние заявки на работы
    /// </summary>
    public enum ERequestStatus { WaitSend, Sent, ExecutionAwait, Executed, Rejected }

    /// <summary>
    /// состояние заявления
    /// </summary>
    public enum EDeclarationStatus { WaitSend, Sent, ExecutionAwait, Executed, Rejected }

    /// <summary>
    /// вид документа к заявлению
    /// </summary>
    public enum EDocumentType { Contract, IdentityCard, GasEquipPassport, Project, Other, VerificationPassport, EvidenceAboutPropertyRight, RefAboutHabitation, RefAboutFamily }

    /// <summary>
    /// трест газового хозяйства
    /// </summary>
    public enum ETrest { Buzuluk, Buguruslan, Sorochinsk, OrenburgSelgaz, OrenburgCyrerio, Mednogorsk, Sol_Ileck, Gai, Orsk }
}
