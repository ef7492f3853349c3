/*
 * Checks the shared-file route. A report written by writeXML reads back through readXML and
 * through BatteryInformation's remote source, and a machine in file server mode skips the file. A
 * file in the old layout is converted to the new fields, while a missing file, folder or path
 * makes reads and writes fail.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using RemoteBatteryWatcher.Properties;
using Xunit;

namespace RemoteBatteryWatcher.Tests
{
	public class FileSharingTests
	{
		[Fact]
		public void writtenReportReadsBackThroughSettingControlAndRemoteSource()
		{
			Reach.useShareFolder();
			// Plugged 1 should read back as AC, and the 600 s interval should come back unchanged.
			Reach.shareReport("tablet", 42, 1, 600, DateTime.Now);

			SettingControl reader = new SettingControl();
			Assert.True(reader.readXML());
			Assert.Equal("tablet", reader.xmlobj.devicename);
			Assert.Equal(42, reader.xmlobj.batteryLevel);

			BatteryInformation bi = new BatteryInformation();
			Reach.readRemote(bi);
			Assert.Equal(42, bi.getLevel("tablet"));
			Assert.True(bi.isAc("tablet"));
			Assert.Equal(600, bi.getInterval("tablet"));

			// A machine that writes the shared file does not read it back.
			Settings.Default.SERVER_MODE_FILE = true;
			Settings.Default.Save();
			bi = new BatteryInformation();
			Reach.readRemote(bi);
			Assert.Empty(bi.getDeviceNameList());
		}

		[Fact]
		public void oldLayoutFileReadsAsConverted()
		{
			string dir = Reach.useShareFolder();
			// The old layout holds the level as a fraction string, so 0.75 reads as 75. Online
			// reads as plugged 1, and the interval, which the old layout lacks, reads as 60.
			BatteryXMLStructure old = new BatteryXMLStructure();
			old.BatteryLifePercent = "0.75";
			old.PowerLineStatus = "Online";
			old.ReviceTime = DateTime.Now;
			using (FileStream fs = new FileStream(Path.Combine(dir, "battery.xml"), FileMode.Create))
				new XmlSerializer(typeof(BatteryXMLStructure)).Serialize(fs, old);

			SettingControl reader = new SettingControl();
			Assert.True(reader.readXML());
			Assert.Equal(75, reader.xmlobj.batteryLevel);
			Assert.Equal(1, reader.xmlobj.batteryPlugged);
			Assert.Equal(60, reader.xmlobj.interval);

			// A file in neither layout fails, and is closed again for the next write.
			File.WriteAllText(Path.Combine(dir, "battery.xml"), "battery 75%");
			Assert.False(reader.readXML());
			Assert.True(reader.writeXML());
		}

		[Fact]
		public void missingPathFileOrFolderFails()
		{
			string dir = Reach.useShareFolder();
			// A new share folder has no battery.xml yet, so the read fails.
			Assert.False(new SettingControl().readXML());

			// A folder that does not exist makes both reading and writing fail.
			Settings.Default.RESULT_FILE_PATH = Path.Combine(dir, "missing");
			Settings.Default.Save();
			SettingControl sc = new SettingControl();
			Assert.False(sc.readXML());
			Assert.False(sc.writeXML());

			// An empty path also fails the read.
			Settings.Default.RESULT_FILE_PATH = "";
			Settings.Default.Save();
			Assert.False(new SettingControl().readXML());
		}
	}
}
