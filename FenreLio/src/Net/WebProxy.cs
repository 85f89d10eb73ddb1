/*
 * Proxy settings that send every destination through the one proxy URI given at construction,
 * never bypass any host, and carry credentials that can be replaced later.
 */
using System;
using System.Net;

namespace FenreLio.Net
{
	public class WebProxy : IWebProxy
	{
		private ICredentials _creditionals;
		private readonly Uri _proxyUri;

		public ICredentials Credentials
		{
			get { return _creditionals; }
			set { _creditionals = value; }
		}

		public WebProxy(Uri proxyUri)
		{
			_proxyUri = proxyUri;
		}

		public WebProxy(Uri proxyUri, ICredentials creditionals)
		{
			_proxyUri = proxyUri;
			_creditionals = creditionals;
		}

		public Uri GetProxy(Uri destination)
		{
			return _proxyUri;
		}

		public bool IsBypassed(Uri host)
		{
			return false;
		}
	}
}
