/*
 * Loads the application settings into static storage shared by every SettingControl, and saves or
 * loads one battery record as XML at batteryInfoXMLFilePath\batteryInfoXMLFileName. Each
 * constructor call rereads the stored settings, so values set through the properties last only
 * until the next SettingControl is created. readXML first tries the current record layout and, if
 * that fails, rereads the same file as the older layout and converts it, so either kind of file
 * yields a BatteryXMLStructure2 in xmlobj.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows;

namespace RemoteBatteryWatcher {
	/// <summary>
	/// Current record layout written and read by the XML methods; Clone is a shallow copy, and
	/// since every field is a string, DateTime or int the copy shares no mutable state.
	/// </summary>
	public class BatteryXMLStructure2
	{
		public string devicename;
		public DateTime datetime;
		public string connectStatus;
		public int batteryPlugged;
		public int batteryLevel;
		public int interval;
		public BatteryXMLStructure2 Clone()
		{
			return (BatteryXMLStructure2)MemberwiseClone();
		}
	}
	
	/// <summary>
	/// Older record layout, read only through getOldStructData; its values are text apart from
	/// ReviceTime.
	/// </summary>
	public class BatteryXMLStructure
	{
		public string BatteryLifePercent;
		public string BatteryChargeStatus;
		public string BatteryFullLifetime;
		public string BatteryLifeRemaining;
		public string PowerLineStatus;
		public DateTime ReviceTime;
	}
	
	class SettingControl
	{
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// A static nested class, so the public properties below read and write one process-wide
		/// set of values rather than per-instance state.
		/// </summary>
		private static class SettingStructure
		{
			internal static Boolean appModeGoogle;
			internal static Boolean appModeFile;
			internal static String devicename;
			internal static int interval;
			internal static Boolean starupregist;
			internal static Boolean shareGoogle;
			internal static Boolean shareFile;
			internal static int lowThreshold;
			internal static string batteryInfoXMLFileName;
			internal static string batteryInfoXMLFilePath;
			internal static string tokenSaveXMLFileName;
			internal static string tokenSaveXMLFilePath;
		}
		
		/// <summary>
		/// Record that writeXML serializes and readXML replaces.
		/// </summary>
		public BatteryXMLStructure2 xmlobj;
		
		public SettingControl()
		{
			getSettingStructure();
			xmlobj = new BatteryXMLStructure2();
		}
		
		public bool writeXML()
		{
			log.Debug("start");
			
			// Only null is rejected here; an empty path still goes on to build a file name,
			// whereas readXML also requires a non-empty path.
			if(null != this.batteryInfoXMLFilePath)
			{
				XmlSerializer xs = new XmlSerializer(typeof(RemoteBatteryWatcher.BatteryXMLStructure2));
				FileStream fs = null;
				try
				{
					// FileMode.Create overwrites any existing file, so each write replaces the
					// previous record; any failure returns false after closing the stream.
					fs = new FileStream(this.batteryInfoXMLFilePath + @"\" + this.batteryInfoXMLFileName, FileMode.Create);
					log.Info("Writing XML file to " + fs.Name);
					xs.Serialize(fs, this.xmlobj);
					fs.Close();
					
					return true;
				}
				catch
				{
					if(fs != null) fs.Close();
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		
		public bool readXML()
		{
			log.Debug("start");

			// XMLファイルの保存先が設定されているか？
			if(null != this.batteryInfoXMLFilePath && 0 < this.batteryInfoXMLFilePath.Length)
			{
				//XML記述の用意
				XmlSerializer xs = new XmlSerializer(typeof(RemoteBatteryWatcher.BatteryXMLStructure2));
				
				FileStream fs = null;
				try
				{
					//XMLから読み込み
					log.Info("Reading XML file from " + this.batteryInfoXMLFilePath + @"\" + this.batteryInfoXMLFileName);
					// FileMode.Open throws when the file is missing, which lands in the outer
					// catch and returns false.
					fs = new FileStream(this.batteryInfoXMLFilePath + @"\" + this.batteryInfoXMLFileName, FileMode.Open);				
					try
					{
						this.xmlobj = (RemoteBatteryWatcher.BatteryXMLStructure2)xs.Deserialize(fs);					
					}
					catch(Exception ex)
					{
						log.Error(String.Format("Exception : {0}", ex.Message));
						// The same open file is retried as the older layout; if that also throws,
						// the outer catch closes it and returns false.
						this.xmlobj = getOldStructData(fs);
					}
					fs.Close();
					// True means either layout was read, so a caller cannot tell a converted older
					// file from a current one.
					return true;
				}
				catch(Exception ex)
				{
					log.Error(String.Format("Exception : {0}", ex.Message));
					if(fs != null) fs.Close();
					return false;
				}
			}
			else
			{
				return false;
			}
			
		}
		
		private BatteryXMLStructure2 getOldStructData(FileStream fs)
		{
			log.Debug("start");
			
			// The failed first attempt has already read from the stream, so it is rewound before
			// the second deserializer starts.
			fs.Seek(0, SeekOrigin.Begin);
			BatteryXMLStructure2 nxs = new BatteryXMLStructure2();
			XmlSerializer xso = new XmlSerializer(typeof(RemoteBatteryWatcher.BatteryXMLStructure));
			BatteryXMLStructure oxs = (BatteryXMLStructure)xso.Deserialize(fs);
			convertOldToNew(oxs, ref nxs);
			
			return nxs;
		}
		
		private void convertOldToNew(BatteryXMLStructure oxs, ref BatteryXMLStructure2 nxs)
		{
			// The older value is a fraction, parsed with the current culture's number format and
			// scaled by 100: "0.85" gives 85 after truncation to int.
			nxs.batteryLevel = (int)(float.Parse(oxs.BatteryLifePercent)*100);
			// Only the exact text "Online" counts as plugged in (1); anything else, including
			// null, gives 0.
			nxs.batteryPlugged = (oxs.PowerLineStatus == "Online" ? 1 : 0);
			// The older layout has no device name, status or interval, so fixed values fill them.
			nxs.connectStatus = Defines.BatteryManager.CONNECTED;
			nxs.datetime = oxs.ReviceTime;
			nxs.devicename = "Leagcy Watcher";
			nxs.interval = 60;
		}
		
		//プロパティ
		public Boolean appModeGoogle
		{
			set{SettingControl.SettingStructure.appModeGoogle = value;}
			get{return SettingControl.SettingStructure.appModeGoogle;} 
		}
		public Boolean appModeFile
		{
			set{SettingControl.SettingStructure.appModeFile = value;}
			get{return SettingControl.SettingStructure.appModeFile;} 
		}
		
		public String devicename
		{
			set{SettingControl.SettingStructure.devicename = value;}
			get{return SettingControl.SettingStructure.devicename;} 
		}
		
		public int interval
		{
			set{SettingControl.SettingStructure.interval = value;}
			get{return SettingControl.SettingStructure.interval;} 
		}
		
		public Boolean starupregist
		{
			set{SettingControl.SettingStructure.starupregist = value;}
			get{return SettingControl.SettingStructure.starupregist;} 
		}
		
		public Boolean shareGoogle
		{
			set{SettingControl.SettingStructure.shareGoogle = value;}
			get{return SettingControl.SettingStructure.shareGoogle;} 
		}
		
		public Boolean shareFile
		{
			set{SettingControl.SettingStructure.shareFile = value;}
			get{return SettingControl.SettingStructure.shareFile;} 
		}
		
		public int lowThreshold
		{
			set{SettingControl.SettingStructure.lowThreshold = value;}
			get{return SettingControl.SettingStructure.lowThreshold;} 
		}
        
        public string batteryInfoXMLFileName
        {
        	set{SettingControl.SettingStructure.batteryInfoXMLFileName = value;}
        	get{return SettingControl.SettingStructure.batteryInfoXMLFileName;}
        }
        
        public string batteryInfoXMLFilePath
        {
        	set{SettingControl.SettingStructure.batteryInfoXMLFilePath = value;}
        	get{return SettingControl.SettingStructure.batteryInfoXMLFilePath;}
        }
        
        public string tokenSaveXMLFileName
        {
        	set{SettingControl.SettingStructure.tokenSaveXMLFileName = value;}
        	get{return SettingControl.SettingStructure.tokenSaveXMLFileName;}
        }
        
        public string tokenSaveXMLFilePath
        {
        	set{SettingControl.SettingStructure.tokenSaveXMLFilePath = value;}
        	get{return SettingControl.SettingStructure.tokenSaveXMLFilePath;}
        }
        
        public Boolean isServerMode()
        {
        	// True when either server mode is set.
        	return (appModeGoogle || appModeFile);
        }
        
        public void getSettingStructure()
        {
        	// A fresh Settings instance supplies the persisted values that overwrite the shared
        	// static fields.
        	var ps = new Properties.Settings();
        	appModeGoogle = ps.SERVER_MODE_GOOGLE;
        	appModeFile = ps.SERVER_MODE_FILE;
        	devicename = ps.DEVICE_NAME;
        	interval =ps.INTERVAL;
        	shareFile = ps.SHARE_FILE;
        	shareGoogle = ps.SHARE_GOOGLE;
        	starupregist = ps.STARTUP_REGIST;
        	lowThreshold = ps.LOW_THRESHOLD;
        	batteryInfoXMLFileName = ps.RESULT_FILE_NAME;
        	batteryInfoXMLFilePath = ps.RESULT_FILE_PATH;
        	tokenSaveXMLFileName = ps.TOKEN_SAVE_FILE_NAME;
        	tokenSaveXMLFilePath = ps.TOKEN_SAVE_FILE_PATH;
        	
        	log.Info(string.Format("SettingControl: Interval={0}, LowThreshold={1}.", interval, lowThreshold));
        }
	}
}
