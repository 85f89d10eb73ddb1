// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Webkit —
// a WebView that loads pages over HTTP (redirects through the client), keeps the page as text and its links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
	public class WebView : ViewGroup
	{
		WebViewClient client;
		WebChromeClient chrome;
		int generation;
		public WebView(Context context) : base(context) { }
		public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }

		/// <summary>The loaded page as text (what the user reads).</summary>
		public string PageText { get; private set; }

		/// <summary>The page's links: their text and absolute address.</summary>
		public IReadOnlyList<(string Text, string Url)> Links { get; private set; } = new (string, string)[0];
		public void SetWebViewClient(WebViewClient client) => this.client = client;
		public void SetWebChromeClient(WebChromeClient client) => this.chrome = client;
		public void LoadUrl(string url) => Load(url);

		/// <summary>A tap on a link of the page: the client may take it (ShouldOverrideUrlLoading), else it loads.</summary>
		public void FollowLink(string url)
		{
			if (this.client?.ShouldOverrideUrlLoading(this, url) != true)
				Load(url);
		}

		async void Load(string url)
		{
			int run = ++this.generation;
			this.Url = url;
			this.client?.OnPageStarted(this, url, null);
			try
			{
				using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
				using (var resp = await http.GetAsync(url))
				{
					if (run != this.generation)
						return;
					if ((int)resp.StatusCode / 100 == 3 && resp.Headers.Location != null)
					{
						FollowLink(new Uri(new Uri(url), resp.Headers.Location).ToString());
						return;
					}
					var html = await resp.Content.ReadAsStringAsync();
					if (run != this.generation)
						return;
					this.Links = Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
						.Select(m => (Text.Html.FromHtml(m.Groups[2].Value).ToString(), new Uri(new Uri(url), System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToString())).ToList();
					this.PageText = Text.Html.FromHtml(Regex.Replace(html, "<(head|script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase)).ToString();
				}
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is InvalidOperationException || ex is UriFormatException || ex is System.Threading.Tasks.TaskCanceledException)
			{
				if (run != this.generation)
					return;
				this.PageText = "Веб-страница недоступна: " + ex.Message;
				this.Links = new (string, string)[0];
				// Every failure is reported as Connect here, including a failed host lookup or a
				// timeout. Android's WebView reports HostLookup or Timeout for those.
				this.client?.OnReceivedError(this, ClientError.Connect, ex.Message, url);
			}
			// Progress jumps straight to 100 once the load ends. Android's WebView also reports
			// intermediate values while the page loads.
			this.chrome?.OnProgressChanged(this, 100);
			this.client?.OnPageFinished(this, url);
			Invalidate();
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public WebChromeClient() { }
		public virtual void OnProgressChanged(WebView view, int newProgress) { }
	}

	public class WebSettings : Java.Lang.Object
	{
		internal WebSettings() { }
		/// <summary>
		/// Only stored: Load never runs a page's scripts, so turning it on changes nothing. In
		/// Android it lets the page's JavaScript run.
		/// </summary>
		public bool JavaScriptEnabled { get; set; }
	}

	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8 }
}
