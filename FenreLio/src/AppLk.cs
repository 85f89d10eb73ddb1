/*
 * Static entry point that owns the library's shared services. The static constructor builds the
 * request manager, account manager, storage, registration manager and a ru-RU culture the first
 * time any AppLk member is touched. The quick registration manager is built lazily, on its first
 * read.
 */
using FenreLio.Registration;
using FenreLio.Store;
using System.Globalization;

namespace FenreLio
{
	public static class AppLk
	{
        /// <summary>
        /// хранилище
        /// </summary>
        internal static Storage Storage { get;private set; }

        static QuickRegistrationManager _QuickRegistrationManager;

        /// <summary>
        /// менеджер запросов
        /// </summary>
        internal static RequestManager RequestManager { get;private set; }

        public static void SetWebProxy(string proxy, int port)
		{
            // Forwards to the RequestManager that the static constructor has already created.
            AppLk.RequestManager.SetWebProxy(proxy, port);
        }

		/// <summary>
		/// менеджер с кэшем известных аккаунтов
		/// </summary>
		public static AccountManager AccountManager { get; private set; }

		/// <summary>
		/// менеджер регистрации
		/// </summary>
		public static RegistrationManager RegistrationManager { get; private set; }

        /// <summary>
        /// быстрая регистрация
        /// </summary>
        public static QuickRegistrationManager QuickRegistrationManager
        {
            get
            {
                // The instance is created on the first read, and later reads return that same
                // instance.
                if (_QuickRegistrationManager == null)
                {
                    AppLk._QuickRegistrationManager = new QuickRegistrationManager();
                }

                return AppLk._QuickRegistrationManager;
            }
        }

        public static System.Globalization.CultureInfo CultureRu { get;private set; }

        static AppLk()
		{
            //точка входа в библиотеку

            AppLk.RequestManager = new RequestManager();
			AppLk.AccountManager = new AccountManager();
            AppLk.Storage = new Storage("stor.db");
            AppLk.RegistrationManager = new RegistrationManager();
            AppLk.CultureRu = new CultureInfo("ru-RU");

        }
	}

}
