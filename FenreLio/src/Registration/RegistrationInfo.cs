/*
 * Maps a registration record to the SQLite table "Registration". The record holds the subscriber's
 * form fields, the server-side request details, the current status and the last error. Assigning a
 * different status raises OnChangeStatus with the new value, while assigning the same value does
 * nothing. The constructor starts every new record at unknown.
 */
using SQLite;
using System;

namespace FenreLio.Registration
{
    [TableAttribute("Registration")]
    public class RegistrationInfo : IRegistrationInfo
    {
        public RegistrationInfo()
        {
            // No handler can be attached while the constructor runs, so this assignment notifies
            // nobody.
            Status = ERegistrationStatus.unknown;
        }

        // регистрационные данные
        public string AccountNumber { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public int CityId { get; set; }
        public int StreetId { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Apartment { get; set; }
        public string PassSeries { get; set; }
        public string PassNumber { get; set; }
        public DateTime? PassIssueDate { get; set; }
        public string PassIssueManagment { get; set; }
        public string AbonentComment { get; set; }

        public string[] GetPasrsedName()
        {
            // A missing name gives null rather than an empty array, so callers must check for null
            // before indexing.
            if (Name == null)
            {
                return null;
            }
            // Only the outer whitespace is trimmed and the split is on single spaces, so "A  B"
            // gives three parts: "A", an empty string and "B".
            return Name.Trim().Split(' ');
        }

        // данные о регистрации
        public Guid? RequestGuid { get; set; }
        public string CityName { get; set; }
        public string StreetName { get; set; }
        public string AddressStr { get; set; }
        public int Id { get; set; }
        public string AutomaticRegistrationFailMessage { get; set; }
        public DateTime? CreationDate { get; set; }
        public bool IsAutomaticApproved { get; set; }
        public bool IsMobileRequest { get; set; }
        public string OperatorComment { get; set; }

        // статус регистрации
        private ERegistrationStatus _Status;
        public event OnChangeStatusDelegate OnChangeStatus;
        public ERegistrationStatus Status
        {
            get { return _Status; }
            set
            {
                // The event fires only on a real change, so setting the same status again is
                // silent.
                if (_Status != value)
                {
                    _Status = value;
                    OnChangeStatus?.Invoke(_Status);
                }
            }
        }

        // информация об ошибке
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
