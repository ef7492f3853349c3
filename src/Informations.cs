/*
 * Turns the per-device data held by a BatteryInformation into display rows and keeps them in one
 * static list that every instance shares. updateInformations refreshes the source, clears the list
 * and refills it, one DispInformation per device name, and getInformations hands back that same
 * list object. setWatchTarget reads the Watching flags from those rows, pushes each back into the
 * BatteryInformation and saves the watched names as JSON in the application settings, so it works
 * on whatever the last update produced.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RemoteBatteryWatcher.Properties;

namespace RemoteBatteryWatcher
{
	public class Informations
	{
		private BatteryInformation bi;
		
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		private static readonly
			List<DispInformation> informations = new List<DispInformation>();
			
		public Informations()
		{
			bi = new BatteryInformation();
		}
		
		public List<DispInformation> updateInformations()
		{
			log.Debug("start");
			
			// Clearing first keeps rows from the previous refresh out of the result.
			informations.Clear();
			bi.setBatteryInformations();
			makeInformations();
			return informations;
		}
		
		private void makeInformations()
		{
			log.Debug("start");
			
			foreach(string dn in bi.getDeviceNameList())
			{
				// Integer division by 60 gives the value shown in the row and tooltip, which label
				// it in minutes; for example 90 becomes 1. getImageName passes the undivided value
				// to isExpired.
				int iv = bi.getInterval(dn) / 60;
				int ll = bi.getLevel(dn);
				DateTime lu = bi.getLastUpdate(dn);
				Boolean ac = bi.isAc(dn);
				informations.Add(makeInformationsSub(bi.isWatching(dn), dn, iv, ll, lu, ac));
			}
		}
		
		private DispInformation makeInformationsSub(bool wt, string dn, int iv, int ll, DateTime lu, bool ac)
		{
			DispInformation di = new DispInformation();
			di.Watching = wt;
			di.DeviceName = dn;
			di.Interval = iv;
			di.BatteryLevel = ll;
			di.LastUpdate = elapseToString(lu);
			di.Ac = ac;
			di.LU_Raw = lu;
			di.Image = getImageName(di);
			di.ImageTooltip = string.Format("{0} {1} {2}", Resources.LabelInterval, iv, Resources.UnitMinute);

			return di;
		}
		
		private string getImageName(DispInformation di)
		{
			// The path is built as a folder by expiry, then a folder by AC, then batNNN.png with
			// the level code padded to three digits: a fresh, plugged-in device with code 5 gives
			// ..\icons\noexpire\ac\bat005.png.
			string st = @"..\icons\";
			int code = bi.getBatteryLevelCode(di.BatteryLevel);
			
			if(bi.isExpired(di.LU_Raw, bi.getInterval(di.DeviceName)))
			{
				st = st + @"expire\";
			}
			else
			{
				st = st + @"noexpire\";
			}
			if(di.Ac)
			{
				st = st + @"ac\";
			}
			else
			{
				st = st + @"noac\";
			}
			
			string imagepath = st + string.Format("bat{0:000}.png", code);
			
			return imagepath;
		}
		
		private string elapseToString(DateTime dt)
		{
			string ret;
			
			// Picks the largest whole unit below the next threshold: 7300 seconds is 7300/3600 = 2
			// hours after truncation. A timestamp in the future gives a negative count in seconds.
			double di = (DateTime.Now - dt).TotalSeconds;
			if(di < 60)
			{
				ret = string.Format("{0} "+Resources.UnitSecond, (int)di);
			}
			else if (di < 3600)
			{
				ret = string.Format("{0} "+Resources.UnitMinute, (int)(di/60));
			}
			else if (di < 86400)
			{
				ret = string.Format("{0} "+Resources.UnitHour, (int)(di/3600));
			}
			else
			{
				ret = string.Format("{0} "+Resources.UnitDay, (int)(di/86400));
			}
			
			return ret;
		}
		
		public void setWatchTarget()
		{
			log.Debug("start");
			
			List<string> watchlist = new List<string>();
			foreach(DispInformation di in informations)
			{
				if(di.Watching)
				{
					watchlist.Add(di.DeviceName);
				}
				// Every row updates the source flag, watched or not, while only watched names go
				// into the saved list.
				bi.setWatching(di.DeviceName, di.Watching);
			}
				//JSONオブジェクトの出力　リストをJSON 文字列(=シリアライズ）
            	string st = JsonConvert.SerializeObject(watchlist);
            	Settings.Default.WATCHING_LIST = st;
            	Settings.Default.Save();
            	log.Info(string.Format("Informations: Save Watchlist = {0}.", st));
		}
		
		public List<DispInformation> getInformations()
		{
			return informations;
		}
	}
	
	/// <summary>
	/// Plain display row; LastUpdate holds the elapsed-time text and LU_Raw the timestamp it came
	/// from.
	/// </summary>
	public class DispInformation
	{
		private string devicename;
		private int interval;
		private int batterylevel;
		private string image;
		private string lastupdate;
		private Boolean ac;
		private DateTime lu_raw;
		private Boolean watching;
		private string imagetooltip;
		
		
		public string DeviceName
		{
		    get { return devicename; }
		    set { devicename = value; }
		}
		
		public int Interval
		{
		    get { return interval; }
		    set { interval = value; }
		}
		
		public int BatteryLevel
		{
		    get { return batterylevel; }
		    set { batterylevel = value; }
		}
		
		public string Image
		{
		    get { return image; }
		    set { image = value; }
		}
		
		public string LastUpdate
		{
		    get { return lastupdate ;}
		    set { lastupdate = value; }
		}
		
		public Boolean Ac
		{
		    get { return ac ; }
		    set { ac = value; }
		}
		
				public DateTime LU_Raw
		{
		    get { return lu_raw; }
		    set { lu_raw = value; }
		}
		
		public Boolean Watching
		{
		    get { return watching; }
		    set { watching = value; }
		}
		
		public string ImageTooltip
		{
		    get { return imagetooltip; }
		    set { imagetooltip = value; }
		}
	}
}
