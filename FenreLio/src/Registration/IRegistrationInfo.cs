/*
 * Read-only view of a registration request. It holds the applicant's contact and passport data,
 * the address as city and street IDs with their names, comments, request metadata, and the status
 * with an error code and message. It has only getters, so screens cannot change a request through
 * it.
 */
using System;

namespace FenreLio.Registration
{
    /// <summary>
    /// данные заявки на регистрацию для экранов (только чтение)
    /// </summary>
    public interface IRegistrationInfo
    {
        string AccountNumber { get; }
        string Name { get; }
        string Email { get; }
        string Phone { get; }
        int CityId { get; }
        string CityName { get; }
        int StreetId { get; }
        string StreetName { get; }
        string House { get; }
        string Building { get; }
        string Apartment { get; }
        string PassSeries { get; }
        string PassNumber { get; }
        DateTime? PassIssueDate { get; }
        string PassIssueManagment { get; }
        string AbonentComment { get; }
        string[] GetPasrsedName();

        Guid? RequestGuid { get; }
        string AddressStr { get; }
        int Id { get; }
        string AutomaticRegistrationFailMessage { get; }
        DateTime? CreationDate { get; }
        bool IsAutomaticApproved { get; }
        bool IsMobileRequest { get; }
        string OperatorComment { get; }

        /// <summary>
        /// ERegistrationStatus aliases share numbers, so Registered and approved, for instance,
        /// compare equal.
        /// </summary>
        ERegistrationStatus Status { get; }
        int ErrorCode { get; }
        string ErrorMessage { get; }
    }
}
