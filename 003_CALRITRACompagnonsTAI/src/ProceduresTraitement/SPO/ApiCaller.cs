/*
 * Sends HTTP requests and returns each response body as a UTF-8 string. The public Get, Post, Put
 * and Delete methods all go through SendAsync. SendAsync calls BuildRequest to create the
 * HttpWebRequest, apply headers and cookies and write any body, then reads the response. Headers
 * that HttpWebRequest exposes as properties are set through those properties and kept out of the
 * generic header collection. A status of 400 or above raises a WebException that carries the
 * status and the body text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	public class ApiCaller
	{
		#region HTTP METHODS
		/// <summary>
		/// Of these method names, only GET, POST, PUT and DELETE are passed to SendAsync.
		/// </summary>
		private const string GET = "GET";
		private const string POST = "POST";
		private const string PUT = "PUT";
		private const string PATCH = "PATCH";
		private const string DELETE = "DELETE";
		private const string COPY = "COPY";
		private const string HEAD = "HEAD";
		private const string OPTIONS = "OPTIONS";
		private const string LINK = "LINK";
		private const string UNLINK = "UNLINK";
		private const string PURGE = "PURGE";
		private const string LOCK = "LOCK";
		private const string UNLOCK = "UNLOCK";
		private const string PROPFIND = "PROPFIND";
		private const string VIEW = "VIEW";
		#endregion

		private const string ACCEPT = "Accept";
		private const string ACCEPT_ENCODING = "Accept-Encoding";
		private const string CONNECTION = "Connection";
		private const string CONTENT_LENGTH = "Content-Length";
		private const string CONTENT_TYPE = "Content-Type";
		private const string DATE = "Date";
		private const string EXPECT = "Expect";
		private const string HOST = "Host";
		private const string IF_MODIFIED_SINCE = "If-Modified-Since";
		private const string KEEP_ALIVE = "Keep-Alive";
		private const string PROXY_CONNECTION = "Proxy-Connection";
		private const string RANGE = "Range";
		private const string REFERER = "Referer";
		private const string TRANSFER_ENCODING = "Transfer-Encoding";
		private const string USER_AGENT = "User-Agent";
		private const string GZIP = "gzip";
		private const string ONEHUNDRED_CONTINUE = "100-Continue";
		private const string APP_FORM_URLENCODED = "application/x-www-form-urlencoded";

		// Header that can not be set within HttpHeaders dictionary
		private readonly String[] RestrictedHeaders = { ACCEPT, CONNECTION, CONTENT_LENGTH, CONTENT_TYPE, DATE, EXPECT, HOST, IF_MODIFIED_SINCE, KEEP_ALIVE, PROXY_CONNECTION, RANGE, REFERER, TRANSFER_ENCODING, USER_AGENT };
		/// <summary>
		/// UTF-8 both encodes request bodies and decodes responses.
		/// </summary>
		private System.Text.Encoding DefaultEncoding = System.Text.Encoding.UTF8;

		public ApiCaller()
		{
		}

		/// <summary>
		/// Headers and cookies are set before the body because writing the body opens the request
		/// stream, and headers can no longer be changed after that.
		/// </summary>
		private HttpWebRequest BuildRequest(string method, string url, Dictionary<string, string> headers = null, object body = null, Dictionary<string, string> cookies = null)
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

			if (headers != null)
			{
				// TryGetValue gives null for a missing key, so each special header is applied only
				// when the caller supplied it. Lookups use the dictionary's own key comparison.
				String strTmp = TryGetValue(headers, ACCEPT);
				if (strTmp != null)
				{
					request.Accept = strTmp;
				}

				strTmp = TryGetValue(headers, CONNECTION);
				if (strTmp != null)
				{
					// "keep-alive" and "close", in any letter case, set the KeepAlive flag. Any
					// other value goes to the Connection property.
					switch (strTmp?.ToLower())
					{
						case "keep-alive":
							request.KeepAlive = true;
							break;
						case "close":
							request.KeepAlive = false;
							break;
						default:
							request.Connection = strTmp;
							break;
					}
				}

				int lContentLength;
				// A missing or non-numeric Content-Length leaves ContentLength unset, while "42"
				// sets it to 42.
				if(int.TryParse(TryGetValue(headers, CONTENT_LENGTH), out lContentLength))
				{
					request.ContentLength = lContentLength;
				};

				strTmp = TryGetValue(headers, CONTENT_TYPE);
				if (strTmp != null)
				{
					request.ContentType = strTmp;
				}

				strTmp = TryGetValue(headers, EXPECT);
				if (strTmp != null)
				{
					// "100-Continue" in any case turns on the service point's Expect100Continue
					// flag. Any other value becomes the Expect header.
					if (strTmp.Equals(ONEHUNDRED_CONTINUE, StringComparison.InvariantCultureIgnoreCase))
					{
						request.ServicePoint.Expect100Continue = true;
					}
					else
					{
						request.Expect = strTmp;
					}
				}

				strTmp = TryGetValue(headers, HOST);
				if (strTmp != null)
				{
					request.Host = strTmp;
				}

				strTmp = TryGetValue(headers, REFERER);
				if (strTmp != null)
				{
					request.Referer = strTmp;
				}

				strTmp = TryGetValue(headers, TRANSFER_ENCODING);
				if (strTmp != null)
				{
					request.TransferEncoding = strTmp;
				}

				strTmp = TryGetValue(headers, USER_AGENT);
				if (strTmp != null)
				{
					request.UserAgent = strTmp;
				}

				// Every header not in RestrictedHeaders, compared ignoring case, is copied into
				// the generic collection and replaces any value already there. Accept-Encoding is
				// not restricted, so it is also sent as given.
				foreach (string headerKey in headers.Keys)
				{
					if (!RestrictedHeaders.Contains(headerKey, StringComparer.OrdinalIgnoreCase))
					{

						string headerValue = headers[headerKey];
						if (request.Headers.AllKeys.Contains(headerKey))
							request.Headers[headerKey] = headerValue;
						else
							request.Headers.Add(headerKey, headerValue);
					}
				}

				// When Accept-Encoding mentions gzip in any case, as in "gzip, deflate", responses
				// are decompressed automatically for both GZip and Deflate.
				if (headers.TryGetValue(ACCEPT_ENCODING, out String accept_encoding) && accept_encoding != null && accept_encoding.ToLower().Contains(GZIP.ToLower()))
				{
					request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				}
			}

			// An existing cookie container is reused, and each cookie is scoped to the host of the
			// URL.
			if (request.SupportsCookieContainer && cookies != null)
			{
				if (request.CookieContainer == null)
				{
					request.CookieContainer = new CookieContainer();
				}
				var uri = new Uri(url);
				var host = uri.Host;
				foreach (KeyValuePair<string, string> cookie in cookies)
				{
					Cookie requestCookie = new Cookie(cookie.Key, cookie.Value) { Domain = host };
					request.CookieContainer.Add(requestCookie);
				}
			}

			request.ProtocolVersion = new Version(1, 1);
			// The server certificate is accepted only when validation reports no SSL policy
			// errors.
			request.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(
			  (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
			);

			request.Method = method;
			// A GET never sends a body, even when one is passed.
			if (method != GET && body != null)
			{
				String stringContent = "";
				byte[] bytesContent;
				// A string dictionary is sent as a form. Each value is URL-encoded and the pairs
				// are joined by '&', so {a:"x y"} gives "a=x+y". Content-Type is then forced to
				// form-urlencoded.
				if (body is Dictionary<string, string>)
				{
					var bodyAsDic = (Dictionary<string, string>)body;
					foreach (KeyValuePair<string, string> field in bodyAsDic)
					{
						stringContent += field.Key + "=" + System.Web.HttpUtility.UrlEncode(field.Value) + "&";
					}

					// remove last &
					stringContent = stringContent.TrimEnd('&');
					bytesContent = StringToBytes(stringContent);
					// The caller's dictionary is emptied here, so the same instance cannot be sent
					// again with its fields.
					bodyAsDic.Clear();
					request.ContentType = APP_FORM_URLENCODED;
				}
				else if (body is byte[])
				{
					bytesContent = (byte[])body;
				}
				else
				{
					// Any other body is converted with Convert.ToString and sent as UTF-8 text.
					stringContent = Convert.ToString(body);
					bytesContent = StringToBytes(stringContent);
				}

				using (Stream requestStream = request.GetRequestStream())
				{
					requestStream.Write(bytesContent, 0, bytesContent.Length);
				}
			}

			return request;
		}

		private async System.Threading.Tasks.Task<string> SendAsync(String method, string url, Dictionary<string, string> headers = null, object body = null, Dictionary<string, string> cookies = null)
		{
			HttpWebRequest request = BuildRequest(method, url, headers, body, cookies);
			// The whole body is buffered and decoded before the status is checked.
			using (HttpWebResponse response = (HttpWebResponse) await request.GetResponseAsync())
			{
				byte[] bytesContent;
				string stringContent;
				using (Stream responseStream = response.GetResponseStream())
				using (var ms = new MemoryStream())
				{
					responseStream.CopyTo(ms);
					bytesContent = ms.ToArray();
				}
				stringContent = BytesToString(bytesContent);

				// Codes below 400 return the decoded body, which may be empty.
				if (((int)response.StatusCode) < 400)
				{
					return stringContent;
				}
				else
				{
					throw new WebException("L'appel API à l'adresse '" + url + "' a échoué : " + response.StatusCode + " " + stringContent);
				}
			}
		}

		public async System.Threading.Tasks.Task<string> GetAsync(string url, Dictionary<string, string> headers = null, Dictionary<string, string> cookies = null)
		{
			return await SendAsync(GET, url, headers, null, cookies);
		}

		public async System.Threading.Tasks.Task<string> PostAsync(string url, Dictionary<string, string> headers = null, object body = null, Dictionary<string, string> cookies = null)
		{
			return await SendAsync(POST, url, headers, body, cookies);
		}

		public async System.Threading.Tasks.Task<string> PutAsync(string url, Dictionary<string, string> headers = null, object body = null, Dictionary<string, string> cookies = null)
		{
			return await SendAsync(PUT, url, headers, body, cookies);
		}

		public async System.Threading.Tasks.Task<string> DeleteAsync(string url, Dictionary<string, string> headers = null, object body = null, Dictionary<string, string> cookies = null)
		{
			return await SendAsync(DELETE, url, headers, body, cookies);
		}

		private byte[] StringToBytes(String stringContent)
		{
			return DefaultEncoding.GetBytes(stringContent);
		}

		private string BytesToString(byte[] bytesContent)
		{
			return DefaultEncoding.GetString(bytesContent);
		}

		/// <summary>
		/// Gives null when the dictionary is null or the key is absent, and callers read that as
		/// "not supplied".
		/// </summary>
		private String TryGetValue(Dictionary<String, String> collection, String key)
		{
			if(collection != null)
			{
				return collection.TryGetValue(key, out String result) ? result : null;
			}
			return null;
		}
	}
}
