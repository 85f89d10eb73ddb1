namespace FenreLio.Droid
{
    /// <summary>Оформление по цветовой схеме личного кабинета</summary>
    static class LkColors
    {
        /// <summary>Стиль диалогов</summary>
        public static int DialogStyle
        {
            // Returns a style resource id, not a color.
            get { return Resource.Style.AlertDialogTheme; }
        }
    }
}
