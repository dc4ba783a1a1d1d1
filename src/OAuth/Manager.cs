using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;

namespace OAuth
{
	/// <summary>
	/// OAuth 1.0a client (RFC 5849, HMAC-SHA1): signs each request with the consumer secret and,
	/// while a request token is in play, its token secret, sends it with the session cookies and
	/// returns the reply body. A failed request returns an empty string and leaves the error text
	/// and error body in mLastError.
	/// </summary>
	public class Manager
	{
		public string mLastError = string.Empty;

		private Dictionary<string, string> mParams = new Dictionary<string, string>();

		private CookieCollection mCookies = new CookieCollection();

		/// <summary>
		/// The request token handed out by the last AcquireRequestToken; the access token request,
		/// made by another instance, signs with it.
		/// </summary>
		private static string g_requestToken = string.Empty;
		private static string g_requestTokenSecret = string.Empty;

		/// <summary>
		/// Sets consumer_key, consumer_secret or signature_method.
		/// </summary>
		public string this[string name]
		{
			set { mParams[name] = value; }
		}

		public CookieCollection GetCookies()
		{
			return mCookies;
		}

		/// <summary>
		/// Asks for a request token; the reply is JSON holding oauth_token (and oauth_token_secret).
		/// </summary>
		public string AcquireRequestToken(string uri, string method)
		{
			Dictionary<string, string> oauth = new Dictionary<string, string>();
			oauth.Add("oauth_callback", "oob");
			string res = Send(uri, method, oauth, string.Empty, null, null);

			Dictionary<string, object> dict = Json.Deserialize(res) as Dictionary<string, object>;
			if (dict != null && dict.ContainsKey("oauth_token"))
			{
				g_requestToken = Convert.ToString(dict["oauth_token"]);
				g_requestTokenSecret = dict.ContainsKey("oauth_token_secret") ? Convert.ToString(dict["oauth_token_secret"]) : string.Empty;
			}
			return res;
		}

		/// <summary>
		/// Trades the request token and its verifier for the session; a Facebook login also sends
		/// its id and token.
		/// </summary>
		public string AcquireAccessToken(string uri, string method, string verifier, CookieCollection cookies, string fbid, string fbtoken)
		{
			Dictionary<string, string> oauth = new Dictionary<string, string>();
			oauth.Add("oauth_token", g_requestToken);
			oauth.Add("oauth_verifier", verifier);
			string query = string.Empty;
			if (!string.IsNullOrEmpty(fbid))
			{
				query = "?fbid=" + Uri.EscapeDataString(fbid) + "&fbtoken=" + Uri.EscapeDataString((fbtoken != null) ? fbtoken : string.Empty);
			}
			return Send(uri + query, method, oauth, g_requestTokenSecret, cookies, null);
		}

		/// <summary>
		/// A game API call: parameters is the query ("?a=b&amp;c=d"). A POST sends body as JSON; a
		/// GET with a body (form text such as "fbtoken=t") sends it in the query.
		/// </summary>
		public string GenericRequest(string uri, string method, string parameters, CookieCollection cookies, string body)
		{
			string url = uri + parameters;
			if (method == "GET" && !string.IsNullOrEmpty(body))
			{
				url += (url.Contains("?") ? "&" : "?") + body;
				body = null;
			}
			return Send(url, method, new Dictionary<string, string>(), string.Empty, cookies, body);
		}

		private string Send(string url, string method, Dictionary<string, string> oauth, string tokenSecret, CookieCollection cookies, string body)
		{
			Uri uri = new Uri(url);
			oauth.Add("oauth_consumer_key", mParams["consumer_key"]);
			oauth.Add("oauth_signature_method", mParams["signature_method"]);
			oauth.Add("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
			oauth.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
			oauth.Add("oauth_version", "1.0");
			oauth.Add("oauth_signature", Sign(method, uri, oauth, tokenSecret));

			List<string> header = new List<string>();
			foreach (KeyValuePair<string, string> pair in oauth)
			{
				header.Add(Encode(pair.Key) + "=\"" + Encode(pair.Value) + "\"");
			}

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = method;
			request.Timeout = 32000;
			request.KeepAlive = false;
			request.Proxy = null;
			request.Headers["Authorization"] = "OAuth " + string.Join(", ", header);
			request.CookieContainer = new CookieContainer();
			if (cookies != null)
			{
				foreach (Cookie cookie in cookies)
				{
					request.CookieContainer.Add(uri, new Cookie(cookie.Name, cookie.Value));
				}
			}

			mLastError = string.Empty;
			try
			{
				if (body != null)
				{
					byte[] data = Encoding.UTF8.GetBytes(body);
					request.ContentType = BridaFenManager.POP_CONTENT_JSON;
					request.ContentLength = data.Length;
					using (Stream stream = request.GetRequestStream())
					{
						stream.Write(data, 0, data.Length);
					}
				}

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					mCookies = response.Cookies;
					return reader.ReadToEnd();
				}
			}
			catch (WebException e)
			{
				mLastError = e.Message;
				if (e.Response != null)
				{
					using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
					{
						mLastError = mLastError + "\n" + reader.ReadToEnd();
					}
				}
			}
			catch (Exception e2)
			{
				mLastError = e2.Message;
			}
			return string.Empty;
		}

		/// <summary>
		/// Signature base string of RFC 5849 3.4.1: the method, the base URI and every query and
		/// oauth parameter, encoded and sorted; the key is the consumer secret and token secret.
		/// </summary>
		private string Sign(string method, Uri uri, Dictionary<string, string> oauth, string tokenSecret)
		{
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			foreach (KeyValuePair<string, string> pair in oauth)
			{
				pairs.Add(new KeyValuePair<string, string>(Encode(pair.Key), Encode(pair.Value)));
			}
			foreach (string part in uri.Query.TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] nameValue = part.Split(new char[] { '=' }, 2);
				pairs.Add(new KeyValuePair<string, string>(Encode(Decode(nameValue[0])), Encode(nameValue.Length > 1 ? Decode(nameValue[1]) : string.Empty)));
			}
			pairs.Sort((a, b) => (a.Key != b.Key) ? string.CompareOrdinal(a.Key, b.Key) : string.CompareOrdinal(a.Value, b.Value));
			List<string> normalized = pairs.ConvertAll(pair => pair.Key + "=" + pair.Value);

			string baseUri = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + (uri.IsDefaultPort ? string.Empty : ":" + uri.Port) + uri.AbsolutePath;
			string baseString = method.ToUpperInvariant() + "&" + Encode(baseUri) + "&" + Encode(string.Join("&", normalized));
			string key = Encode(mParams["consumer_secret"]) + "&" + Encode(tokenSecret);

			using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
			}
		}

		/// <summary>
		/// RFC 3986 percent-encoding: everything but letters, digits and "-._~".
		/// </summary>
		private static string Encode(string value)
		{
			return Uri.EscapeDataString(value);
		}

		private static string Decode(string value)
		{
			return Uri.UnescapeDataString(value.Replace('+', ' '));
		}
	}
}
