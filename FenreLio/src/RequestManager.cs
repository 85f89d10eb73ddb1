/*
 * Sends GET and POST requests through one HttpClient to a single base address, taken from the
 * FENRELIO_SERVER_URL environment variable or a built-in default, and returns the response body as
 * text.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio
{
    /// <summary>
    /// сервис сервера, к которому идёт запрос
    /// </summary>
    public enum EService { main }

    /// <summary>
    /// отправка запросов серверу; адрес из переменной окружения FENRELIO_SERVER_URL
    /// </summary>
    internal class RequestManager
    {
        const string DEFAULT_SERVER_URL = "http://localhost:5080/";

        private Uri serverUri;
        private HttpClient client;

        public RequestManager()
        {
            string url = Environment.GetEnvironmentVariable("FENRELIO_SERVER_URL");
            if (string.IsNullOrEmpty(url))
                url = DEFAULT_SERVER_URL;
            // The trailing slash matters: new Uri(base, relative) drops the last path segment of a
            // base without one, so a base ending in /api with request x would resolve to /x
            // instead of /api/x.
            if (!url.EndsWith("/"))
                url += "/";

            serverUri = new Uri(url);
            client = new HttpClient();
        }

        public void SetWebProxy(string proxy, int port)
        {
            var handler = new HttpClientHandler();
            handler.Proxy = new Net.WebProxy(new Uri(string.Format("http://{0}:{1}", proxy, port)));
            handler.UseProxy = true;
            // The client is replaced rather than reconfigured, so only requests made after this
            // call go through the proxy.
            client = new HttpClient(handler);
        }

        public async Task<string> Get(string request, EService service, CancellationToken token)
        {
            using (var response = await client.GetAsync(GetUri(request, service), token).ConfigureAwait(false))
            {
                // Non-success status codes throw HttpRequestException here instead of returning a
                // body.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        public async Task<string> Post(string request, HttpContent content, EService service, CancellationToken token)
        {
            using (var response = await client.PostAsync(GetUri(request, service), content, token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        private Uri GetUri(string request, EService service)
        {
            // все запросы идут к одному адресу (EService.main)
            return new Uri(serverUri, request);
        }
    }
}
