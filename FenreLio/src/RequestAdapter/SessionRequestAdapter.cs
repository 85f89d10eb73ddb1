/*
 * Base class for requests tied to a logged-in account session. It builds each request from the
 * subclass's name and parameters, sends it through the shared request manager, and checks that the
 * reply echoes the request id. Each send takes a fresh id from the account, and Fill rejects any
 * reply whose rId differs, so a stale answer to an earlier send is refused.
 */
#region
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenreLio.Store;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http; 
#endregion

namespace FenreLio.RequestAdapter
{
    abstract class SessionRequestAdapter : RequestAdapter
    {
        static int lastRequestId = 0;

        public SessionRequestAdapter(Account accaunt, ERequestType type = ERequestType.get)
            : base(accaunt, type)
        {
        }

        public int RequestId { get; private set; }
  
        protected abstract string GetRequestName();

        protected sealed async override Task<string> SendRequest(CancellationToken token)
        {
            // Set before the request is built, because the URL or JSON body and the later check in
            // Fill both read it.
            RequestId = this.Account.GenerateRequestId();

            if (this.Type == ERequestType.get)
            {
                // For example GetAbonentVDGOInfo?sessionId=S&rId=7, followed by &take=30&skip=0
                // when the subclass returns parameters.
                var url = GetRequestName() + "?" + string.Format("sessionId={0}&rId={1}", this.Account.SessionId, this.RequestId);
                var requestParams = GetRequestParams();
                if (requestParams != null)
                {
                    url += "&" + requestParams;
                }

                return await AppLk.RequestManager.Get(url, EService.main, token);
            }

            else if (this.Type == ERequestType.post)
            {
                // A plain post sends only what the subclass supplies here; this class adds no
                // session id or request id.
                var content = GetHttpContent();

                var name = GetRequestName();
                return await AppLk.RequestManager.Post(name, content, EService.main, token);
            }
            else if (this.Type == ERequestType.postJson)
            {
                var name = GetRequestName();
                // In JSON mode the parameters are inserted raw into the object, so subclasses must
                // return ready JSON members such as "key": "value", not query text.
                var requestParams = GetRequestParams();

                var jsonBuilder = new StringBuilder("{\"sessionId\": \"");
                jsonBuilder.Append(this.Account.SessionId);
                jsonBuilder.Append("\", \"rId\":\"");
                jsonBuilder.Append(this.RequestId);
                jsonBuilder.Append("\"");

                if (requestParams != null)
                {
                    jsonBuilder.Append(", ");
                    jsonBuilder.Append(requestParams);
                }

                jsonBuilder.Append('}');

                var content = new StringContent(jsonBuilder.ToString());
                // Clearing the headers replaces the content type that StringContent sets with
                // application/json.
                content.Headers.Clear();
                content.Headers.Add("Content-Type", "application/json");

                return await AppLk.RequestManager.Post(name, content, EService.main, token);
            }


            // An unrecognized request type sends nothing and returns null.
            return null;
        }

        protected virtual HttpContent GetHttpContent()
        {
            return null;
        }
        protected abstract string GetRequestParams();


        protected override string Fill(JObject root, System.Threading.CancellationToken cancellationToken)
        {
            var baseRes = base.Fill(root, cancellationToken);

            if (baseRes != null)
            {
                return baseRes;
            }

            var rId = root["rId"].ToObjectOrDefault<int>();

            // Returning a non-null string marks the reply as failed with that message, while null
            // lets subclass parsing continue.
            if (rId != this.RequestId)
            {
                return "Ошибка! Неправильный идентификатор запроса!";
            }

            return null;
        }

    }
}
