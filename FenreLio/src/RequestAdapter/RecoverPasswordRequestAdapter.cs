/*
 * Asks the main service to restore the password for a numeric login with a GET to RestorePassword.
 * SetLogin must be called before sending, or the login stays 0 and 0 is sent. The base class
 * handles the response.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FenreLio.Registration;
using Newtonsoft.Json.Linq;
using FenreLio.Store;

namespace FenreLio.RequestAdapter
{
	class RecoverPasswordRequestAdapter : RequestAdapter
	{
		private uint login;

		public RecoverPasswordRequestAdapter() : 
			base(null, RequestAdapter.ERequestType.get)
		{
		}

		public void SetLogin(uint login)
		{
			this.login = login;
		}

		protected override async Task<string> SendRequest (CancellationToken token)
		{
			string reqString = string.Format ("RestorePassword?login={0}", login);
			return await AppLk.RequestManager.Get(reqString, EService.main, token);
		}
	}
}
