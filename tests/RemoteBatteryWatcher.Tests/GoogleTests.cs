/*
 * Exercises GoogleOAuth and BatteryInformation's Google source against a new StandInServer for
 * each test, on a free loopback port. The constructor points the three Google URLs and the token
 * file at that server and at a new temp folder, and Dispose stops the server. codeFromAuthPage
 * plays the user copying the code. The tests cover making a token, merging the shared device list
 * and the first save to an empty store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using GoogleStandIn;
using Newtonsoft.Json;
using RemoteBatteryWatcher.Properties;
using Xunit;

namespace RemoteBatteryWatcher.Tests
{
	/// <summary>
	/// Authorization and sharing through the app state stand-in, one new stand-in a test.
	/// </summary>
	public class GoogleTests : IDisposable
	{
		private readonly StandInServer server;

		public GoogleTests()
		{
			// Binding port 0 lets the OS choose a free port, which is released just before
			// StandInServer listens on it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			server = new StandInServer(root);

			// A new, empty token folder makes isTokenAvailable start out false in every test.
			string tokenDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(tokenDir);
			Settings.Default.TOKEN_SAVE_FILE_PATH = tokenDir;
			Settings.Default.TOKEN_SAVE_FILE_NAME = "token.xml";
			Settings.Default.GOOGLE_AUTH_URL = root + "o/oauth2/auth";
			Settings.Default.GOOGLE_TOKEN_URL = root + "o/oauth2/token";
			Settings.Default.GOOGLE_APPSTATE_URL = root + "appstate/v1/states/0";
			Settings.Default.WATCHING_LIST = "";
			Settings.Default.Save();
		}

		public void Dispose()
		{
			server.stop();
		}

		/// <summary>
		/// What the user does: opens the auth page and copies its code.
		/// </summary>
		private static string codeFromAuthPage()
		{
			string page = new WebClient().DownloadString(Settings.Default.GOOGLE_AUTH_URL + "?response_type=code");
			// The code is taken from the page's title, where \w+ matches the hex code that follows
			// code=.
			return Regex.Match(page, "code=(\\w+)").Groups[1].Value;
		}

		private static BatteryXMLStructure2 report(string name, int level, DateTime time)
		{
			BatteryXMLStructure2 r = new BatteryXMLStructure2();
			r.devicename = name;
			r.batteryLevel = level;
			r.interval = 300;
			r.datetime = time;
			return r;
		}

		/// <summary>
		/// This PC's own report saved the Google way, then the list read back from Google alone.
		/// </summary>
		private static BatteryInformation saveOwnReportAndRead()
		{
			BatteryInformation bi = new BatteryInformation();
			((SettingControl)Reach.field(bi, "settingControl")).xmlobj = report("thispc", 55, DateTime.Now);
			Reach.call(bi, "saveBatteryInformations", "GOOGLE");
			// The list is cleared so that what follows reflects only what Google now holds.
			Reach.call(bi, "clearInfoBatteries");
			Reach.call(bi, "setBatteryInformations", "GOOGLE");
			return bi;
		}

		[Fact]
		public void codeFromAuthPageMakesTokenAndWrongCodeDoesNot()
		{
			GoogleOAuth oauth = new GoogleOAuth();
			Assert.False(oauth.isTokenAvailable());
			// The server rejects an unknown code with 400, so createToken fails and writes no
			// token file.
			Assert.False(oauth.createToken("wrong"));
			Assert.False(oauth.isTokenAvailable());

			Assert.True(oauth.createToken(codeFromAuthPage()));
			// A second instance finds the token, so it was written to the file and not just kept
			// in memory.
			Assert.True(new GoogleOAuth().isTokenAvailable());
		}

		[Fact]
		public void googleSaveKeepsOtherDevicesAddsOwnAndDropsExpired()
		{
			GoogleOAuth oauth = new GoogleOAuth();
			Assert.True(oauth.createToken(codeFromAuthPage()));
			// With a 300 s interval, phone from 10 minutes ago is still current, while oldpc from
			// four hours ago is well past three intervals. Saving should therefore keep phone,
			// drop oldpc and add thispc.
			oauth.putAppstateData(JsonConvert.SerializeObject(new List<BatteryXMLStructure2> {
				report("phone", 30, DateTime.Now.AddMinutes(-10)),
				report("oldpc", 80, DateTime.Now.AddHours(-4)) }));

			BatteryInformation bi = saveOwnReportAndRead();
			Assert.Equal(new[] { "phone", "thispc" }, bi.getDeviceNameList());
			Assert.Equal(30, bi.getLevel("phone"));
			Assert.Equal(55, bi.getLevel("thispc"));

			// A store this version cannot read is left as it is, not replaced by this PC's report.
			string unreadable = JsonConvert.SerializeObject(report("phone", 30, DateTime.Now));
			oauth.putAppstateData(unreadable);
			Assert.Empty(saveOwnReportAndRead().getDeviceNameList());
			Assert.Equal(unreadable, oauth.getAppstateData());
		}

		[Fact]
		public void firstGoogleSaveStartsTheSharedList()
		{
			Assert.True(new GoogleOAuth().createToken(codeFromAuthPage()));
			// Nothing has been stored yet, so the server answers 404 and getAppstateData returns
			// an empty string.
			Assert.Equal("", new GoogleOAuth().getAppstateData());

			Assert.Equal(new[] { "thispc" }, saveOwnReportAndRead().getDeviceNameList());
		}
	}
}
