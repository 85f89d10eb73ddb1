/*
 * Holds shared string keys for Bundle and Intent extras, so the code that stores a value and the
 * code that reads it use the same name.
 */
using System;

namespace FenreLio.Droid
{
    static class BundleFields
    {
        public static readonly string Guid = "guid";
        public static readonly string ServiceInfo = "serviceInfo";
        public static readonly string NewsGuid = "newsGuid";
        public static readonly string Sum = "sum";
        public static readonly string Request = "request";
        public static readonly string Status = "status";
        public static readonly string Login = "login";
        public static readonly string Document = "document";
        public static readonly string Declaration = "declaration";

        /// <summary>
        /// The stored key text differs from the field name, so readers must use this field rather
        /// than a literal.
        /// </summary>
        public static readonly string Bitmap = "bmp";


        // simple dialog

        public static readonly string Dialog = "dialog";
        public static readonly string DialogConfirm = "confirm";
        public static readonly string DialogProgress = "progress";

        public static readonly string DialogChangePass = "changePassDialog";
        public static readonly string DialogChangeEmail = "changeEmailDialog";

        public static readonly string Id = "id";
        public static readonly string Value = "value";
        public static readonly string PrevValue = "prevValue";
        public static readonly string MeterName = "meterName";

        /// <summary>
        /// Top and Index hold a list's scroll offset and first visible position; the payments
        /// report activity writes and reads them in its saved instance state.
        /// </summary>
        public static readonly string Top = "top";
        public static readonly string Index = "index";
        public static readonly string First = "first";

        public static readonly string IntType = "intType";

        public static readonly string GoMain = "goMain";

        public static readonly string Url = "url";

        public static readonly string Uri = "uri";

        public static readonly string StartX = "startX";
        public static readonly string EndX = "endX";

    }
}
