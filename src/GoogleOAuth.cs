/*
 * Authorizes the app with Google's installed-app OAuth flow and reads and writes one app state
 * record. OpenRequestOAuthURL opens the consent page in a browser, and the code the user copies
 * from it goes to createToken, which trades it at the token endpoint for a refresh token and saves
 * that to a file. getAppstateData and putAppstateData both go through makeAppstateClient, which
 * reads that file and trades the refresh token for a fresh access token. Each app state call
 * therefore makes two HTTP requests and depends on createToken having succeeded first;
 * isTokenAvailable tests for that.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteBatteryWatcher.Properties;

namespace RemoteBatteryWatcher
{
	/// <summary>
	/// Google OAuth 2.0 (インストール型アプリ) の認可と、app state (stateKey 0) への読み書き
	/// </summary>
	class GoogleOAuth
	{
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// The user copies the code from the page by hand, so no redirect is served.
		/// </summary>
		private const string REDIRECT_URI = "urn:ietf:wg:oauth:2.0:oob";
		private const string SCOPE = "https://www.googleapis.com/auth/appstate";
		
		/// <summary>
		/// 認可コードを要求するページをブラウザで開く
		/// </summary>
		public bool OpenRequestOAuthURL()
		{
			// Each value is escaped before it joins the query. response_type=code asks the page to
			// show an authorization code rather than redirect with it.
			string url = Settings.Default.GOOGLE_AUTH_URL + "?response_type=code"
				+ "&client_id=" + Uri.EscapeDataString(Settings.Default.GOOGLE_CLIENT_ID)
				+ "&redirect_uri=" + Uri.EscapeDataString(REDIRECT_URI)
				+ "&scope=" + Uri.EscapeDataString(SCOPE);
			try
			{
				// Starting a URL hands it to the shell, which opens the default browser; any
				// failure is only logged and reported as false.
				Process.Start(url);
				return true;
			}
			catch(Exception ex)
			{
				log.Error("Exception : " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// 認可コードをリフレッシュトークンに交換してファイルに保存する
		/// </summary>
		public bool createToken(string code)
		{
			try
			{
				NameValueCollection values = new NameValueCollection();
				values.Add("grant_type", "authorization_code");
				values.Add("code", code);
				values.Add("redirect_uri", REDIRECT_URI);
				// A refused code comes back as HTTP 400, which WebClient throws as a WebException,
				// so it reaches the catch and gives false. A reply without refresh_token casts to
				// null and also gives false, and in both cases no file is written.
				string refreshToken = (string)requestToken(values)["refresh_token"];
				if(String.IsNullOrEmpty(refreshToken))
				{
					return false;
				}
				// The token is stored as an XML-serialized string, so readRefreshToken must
				// deserialize with the same type.
				XmlSerializer xs = new XmlSerializer(typeof(string));
				// FileMode.Create overwrites an earlier token file. A missing folder throws and
				// gives false.
				using(FileStream fs = new FileStream(getTokenFilePath(), FileMode.Create))
				{
					log.Info("Writing token file to " + fs.Name);
					xs.Serialize(fs, refreshToken);
				}
				return true;
			}
			catch(Exception ex)
			{
				log.Error("Exception : " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// 保存済みのリフレッシュトークンがあるか
		/// </summary>
		public bool isTokenAvailable()
		{
			try
			{
				// readRefreshToken throws when the file is missing or is not valid XML, and such
				// cases count as no token here, as does an empty saved string.
				return !String.IsNullOrEmpty(readRefreshToken());
			}
			catch(Exception ex)
			{
				log.Info("No token : " + ex.Message);
				return false;
			}
		}
		
		/// <summary>
		/// app state に保存された data を返す。まだ何も保存されていなければ空文字、取得できなければ例外を投げる
		/// </summary>
		public string getAppstateData()
		{
			// The token exchange sits outside the try, so its failures reach the caller. Inside
			// the try only a 404 is swallowed; other HTTP errors still throw.
			WebClient wc = makeAppstateClient();
			string data = null;
			try
			{
				data = (string)JObject.Parse(wc.DownloadString(Settings.Default.GOOGLE_APPSTATE_URL))["data"];
			}
			catch(WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
			{
				// 404 は未保存の stateKey
			}
			wc.Dispose();
			// After a 404, or a reply with no data field, data is still null and the caller gets
			// an empty string.
			return data ?? "";
		}
		
		/// <summary>
		/// app state に data を保存する。失敗はログにのみ残す
		/// </summary>
		public void putAppstateData(string data)
		{
			try
			{
				// Unlike the read, the token exchange is inside the try, so even a missing token
				// file is only logged.
				WebClient wc = makeAppstateClient();
				wc.Headers[HttpRequestHeader.ContentType] = "application/json";
				wc.UploadString(Settings.Default.GOOGLE_APPSTATE_URL, "PUT",
					JsonConvert.SerializeObject(new { kind = "appstate#updateRequest", data = data }));
				wc.Dispose();
			}
			catch(Exception ex)
			{
				log.Error("Exception : " + ex.Message);
			}
		}
		
		/// <summary>
		/// リフレッシュトークンで得たアクセストークンを付けたクライアント
		/// </summary>
		private WebClient makeAppstateClient()
		{
			NameValueCollection values = new NameValueCollection();
			values.Add("grant_type", "refresh_token");
			values.Add("refresh_token", readRefreshToken());
			// Nothing is cached: every app state call fetches a new access token. A refresh token
			// that is no longer accepted throws a WebException.
			string accessToken = (string)requestToken(values)["access_token"];
			
			WebClient wc = new WebClient();
			wc.Encoding = Encoding.UTF8;
			wc.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
			return wc;
		}
		
		/// <summary>
		/// トークンエンドポイントへの POST。HTTP エラーは WebException になる
		/// </summary>
		private JObject requestToken(NameValueCollection values)
		{
			// This adds the client credentials to the caller's collection, which UploadValues then
			// posts form-encoded.
			values.Add("client_id", Settings.Default.GOOGLE_CLIENT_ID);
			values.Add("client_secret", Settings.Default.GOOGLE_CLIENT_SECRET);
			WebClient wc = new WebClient();
			byte[] answer = wc.UploadValues(Settings.Default.GOOGLE_TOKEN_URL, values);
			wc.Dispose();
			return JObject.Parse(Encoding.UTF8.GetString(answer));
		}
		
		private string readRefreshToken()
		{
			XmlSerializer xs = new XmlSerializer(typeof(string));
			using(FileStream fs = new FileStream(getTokenFilePath(), FileMode.Open))
			{
				return (string)xs.Deserialize(fs);
			}
		}
		
		private string getTokenFilePath()
		{
			SettingControl sc = new SettingControl();
			// The folder and name come from SettingControl and are joined with a Windows
			// backslash.
			return sc.tokenSaveXMLFilePath + @"\" + sc.tokenSaveXMLFileName;
		}
	}
}
