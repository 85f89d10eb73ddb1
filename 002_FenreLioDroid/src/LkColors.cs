namespace FenreLio.Droid
{
    /// <summary>Оформление по цветовой схеме личного кабинета</summary>
    static class LkColors
    {
        /// <summary>Стиль диалогов</summary>
        public static int DialogStyle
        {
            get
            {
                var account = AppLk.AccountManager.MainAccount;
                if (account != null && account.ColorScheme == Account.EColorScheme.blue)
                    return Resource.Style.MyAlertDialogTheme;
                return Resource.Style.AlertDialogTheme;
            }
        }
    }
}
