/*
 * Describes one declaration: a recipient, text, month, status and attached documents. A new one
 * gets a fresh Guid and starts as WaitSend. DeclarationHelper turns document types and declaration
 * statuses into Russian display labels, with a fallback label for any value not listed.
 */
using System;
using System.Collections.Generic;

namespace FenreLio
{
    public class DeclarationInfo : IDate
    {
        Guid _Guid;
        List<DocumentInfo> listDocuments = new List<DocumentInfo>();
        
        public DeclarationInfo(string whom, string text, DateTime date)
        {
            _Guid = Guid.NewGuid();
            Status = EDeclarationStatus.WaitSend;
            Whom = whom;
            Text = text;
            Month = date;
        }

        public Guid Guid
        {
            get
            {
                return _Guid;
            }
        }

        /// <summary>
        /// Overwrites the Guid generated in the constructor.
        /// </summary>
        public void SetGuid(Guid guid)
        {
            _Guid = guid;
        }

        public string Whom { get; private set; }
        public string Text { get; private set; }
        /// <summary>
        /// Holds the date passed to the constructor unchanged; no part of it is cut off here.
        /// </summary>
        public DateTime Month { get; private set; }
        public EDeclarationStatus Status { get; private set; }

        /// <summary>
        /// Returns this so the call can be chained, e.g. new DeclarationInfo(whom, text,
        /// date).SetStatus(EDeclarationStatus.Sent).
        /// </summary>
        public DeclarationInfo SetStatus(EDeclarationStatus status)
        {
            Status = status;
            return this;
        }

        public void AddDocument(DocumentInfo documentInfo)
        {
            listDocuments.Add(documentInfo);
        }

        /// <summary>
        /// Removes the first equal entry and does nothing if the document isn't attached.
        /// </summary>
        public void RemoveDocument(DocumentInfo document)
        {
            listDocuments.Remove(document);
        }

        /// <summary>
        /// Returns the internal list itself behind a read-only type, so later AddDocument or
        /// RemoveDocument calls show up in it.
        /// </summary>
        public IReadOnlyList<DocumentInfo> GetListDocuments()
        {
            return listDocuments;
        } 
    }

    public static class DeclarationHelper
    {
        /// <summary>
        /// Any EDocumentType value without its own case gets the default unknown-type label.
        /// </summary>
        public static string DocumentTypeToString(EDocumentType type)
        {
            switch (type)
            {
                case EDocumentType.Contract:
                    return "Договор";
                case EDocumentType.IdentityCard:
                    return "Документ, удостоверяющий личность";
                case EDocumentType.GasEquipPassport:
                    return "Паспорт на газовое оборудование (в т.ч. счетчик)";
                case EDocumentType.Project:
                    return "Проект на газоснабжение";
                case EDocumentType.Other:
                    return "Прочие документы";
                case EDocumentType.VerificationPassport:
                    return "Свидетельство о поверке счетчика";
                case EDocumentType.EvidenceAboutPropertyRight:
                    return "Свидетельство о праве собственности";
                case EDocumentType.RefAboutHabitation:
                    return "Справка о проживании/непроживании";
                case EDocumentType.RefAboutFamily:
                    return "Справка о составе семьи/Домовая книга";
                default:
                    return "Неизвестный тип документа";
            }
        }

        /// <summary>
        /// Statuses without a case get the default unknown-status label.
        /// </summary>
        public static string DeclarationStatusToString(EDeclarationStatus status)
        {
            switch (status)
            {
                case EDeclarationStatus.WaitSend:
                    return "Готово к отправке";
                case EDeclarationStatus.Sent:
                    return "Отправлено";
                case EDeclarationStatus.ExecutionAwait:
                    return "Ожидает исполнения";
                case EDeclarationStatus.Executed:
                    return "Исполнено";
                case EDeclarationStatus.Rejected:
                    return "Отклонено";
                default:
                    return "Неизвестный статус";
            }
        }
    }
}
