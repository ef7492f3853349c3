using System;
using System.IO;
using System.Reflection;
using RemoteBatteryWatcher.Properties;
using Xunit;

// Settings, the battery list and the display rows are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteBatteryWatcher.Tests
{
	/// <summary>
	/// Shared setup, and the one way into the program's private parts.
	/// </summary>
	static class Reach
	{
		/// <summary>
		/// Calls a private method; an InfoKind is given by its name, e.g. "REMOTE".
		/// </summary>
		public static object call(object target, string method, params object[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] is string)
					args[i] = Enum.Parse(typeof(BatteryInformation).GetNestedType("InfoKind", BindingFlags.NonPublic), (string)args[i]);
			}
			Type[] types = Array.ConvertAll(args, a => a.GetType());
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, types, null).Invoke(target, args);
		}

		public static object field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>
		/// Saved settings for a client that reads a new, empty share folder.
		/// </summary>
		public static string useShareFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Settings.Default.RESULT_FILE_PATH = dir;
			Settings.Default.RESULT_FILE_NAME = "battery.xml";
			Settings.Default.SERVER_MODE_FILE = false;
			Settings.Default.SERVER_MODE_GOOGLE = false;
			Settings.Default.WATCHING_LIST = "";
			Settings.Default.LOW_THRESHOLD = 20;
			Settings.Default.Save();
			return dir;
		}

		/// <summary>
		/// Another device's report in the share folder, as its writeXML leaves it.
		/// </summary>
		public static void shareReport(string name, int level, int plugged, int interval, DateTime time)
		{
			SettingControl writer = new SettingControl();
			writer.xmlobj.devicename = name;
			writer.xmlobj.batteryLevel = level;
			writer.xmlobj.batteryPlugged = plugged;
			writer.xmlobj.interval = interval;
			writer.xmlobj.datetime = time;
			Assert.True(writer.writeXML());
		}

		/// <summary>
		/// Rebuilds the battery list from the share folder alone.
		/// </summary>
		public static void readRemote(BatteryInformation bi)
		{
			call(bi, "clearInfoBatteries");
			call(bi, "setBatteryInformations", "REMOTE");
		}
	}
}
