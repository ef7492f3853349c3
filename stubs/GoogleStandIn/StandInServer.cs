// Stand-in for Google's OAuth 2.0 and app state service, which can't be reached from tests and
// tries: an HttpListener on a loopback prefix that serves the paths of the three GOOGLE_*_URL
// settings with its own codes, tokens and stored data. Run: GoogleStandIn http://127.0.0.1:PORT/
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GoogleStandIn
{
	/// <summary>
	/// 認可コード、トークン、app state (stateKey 0) を扱う代替サーバー
	/// </summary>
	public class StandInServer
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly HashSet<string> codes = new HashSet<string>();
		private readonly HashSet<string> refreshTokens = new HashSet<string>();
		private readonly HashSet<string> accessTokens = new HashSet<string>();
		private string data;

		public StandInServer(string prefix)
		{
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		public void stop()
		{
			listener.Close();
		}

		private void serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was closed.
					return;
				}
				lock (this)
				{
					answer(context);
				}
			}
		}

		private void answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			string contentType = "application/json";
			int status = 200;
			string reply;

			if (request.HttpMethod == "GET" && path == "/o/oauth2/auth")
			{
				// Unlike Google's authorization endpoint, this one ignores client_id, redirect_uri
				// and scope and gives a code to any GET.
				string code = newToken();
				codes.Add(code);
				contentType = "text/html";
				reply = "<html><head><title>Success code=" + code + "</title></head>"
					+ "<body><p>Copy this code into the battery watcher:</p><p>" + code + "</p></body></html>";
			}
			else if (request.HttpMethod == "POST" && path == "/o/oauth2/token")
			{
				// client_id and client_secret are never checked here, while Google's token
				// endpoint refuses a wrong client.
				NameValueCollection form = HttpUtility.ParseQueryString(body);
				string grant = form["grant_type"];
				// A code is good for one trade only.
				if (grant == "authorization_code" && form["code"] != null && codes.Remove(form["code"]))
				{
					string refreshToken = newToken();
					refreshTokens.Add(refreshToken);
					reply = tokenAnswer(refreshToken);
				}
				else if (grant == "refresh_token" && form["refresh_token"] != null && refreshTokens.Contains(form["refresh_token"]))
				{
					reply = tokenAnswer(null);
				}
				else
				{
					status = 400;
					reply = "{\"error\":\"invalid_grant\"}";
				}
			}
			else if (path == "/appstate/v1/states/0" && (request.HttpMethod == "GET" || request.HttpMethod == "PUT"))
			{
				string authorization = request.Headers["Authorization"] ?? "";
				if (!authorization.StartsWith("Bearer ") || !accessTokens.Contains(authorization.Substring(7)))
				{
					status = 401;
					reply = "{\"error\":\"invalid_token\"}";
				}
				else
				{
					if (request.HttpMethod == "PUT")
					{
						data = (string)JObject.Parse(body)["data"];
					}
					if (data == null)
					{
						status = 404;
						reply = "{\"error\":\"not_found\"}";
					}
					else
					{
						reply = new JObject { { "kind", "appstate#getResponse" }, { "stateKey", 0 }, { "data", data } }.ToString();
					}
				}
			}
			else
			{
				status = 404;
				reply = "{\"error\":\"not_found\"}";
			}

			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType + "; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// 新しいアクセストークン (と、あればリフレッシュトークン) の応答
		/// </summary>
		private string tokenAnswer(string refreshToken)
		{
			string accessToken = newToken();
			// Access tokens stay valid for the server's whole life, whatever expires_in says,
			// whereas Google's stop working once they expire.
			accessTokens.Add(accessToken);
			JObject token = new JObject { { "access_token", accessToken }, { "expires_in", 3600 }, { "token_type", "Bearer" } };
			if (refreshToken != null)
			{
				token["refresh_token"] = refreshToken;
			}
			return token.ToString();
		}

		private static string newToken()
		{
			return Guid.NewGuid().ToString("N");
		}
	}

	class Program
	{
		static void Main(string[] args)
		{
			StandInServer server = new StandInServer(args[0]);
			Console.WriteLine("Serving on " + args[0] + "; press Enter to stop.");
			Console.ReadLine();
			server.stop();
		}
	}
}
