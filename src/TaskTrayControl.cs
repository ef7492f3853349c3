/*
 * Drives the tray icon of a MainWindow for the watched device with the lowest battery level.
 * updateIcon picks that device and setIcon swaps in the matching icon file, sets the tooltip text
 * and, for current data only, checks the low-level state; initTaskTrayIcon has to run first
 * because it creates the NotifyIcon the others use. The window reference is static, so the latest
 * constructed instance sets it for all.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows;


namespace RemoteBatteryWatcher
{
	class TaskTrayControl
	{
		private static MainWindow form;
		private BatteryInformation batInfo;
		private bool isLowBattery;
		private String devicename;
		
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public TaskTrayControl(MainWindow _form)
		{
			form = _form;
			batInfo = new BatteryInformation();
		}
		
		public void initTaskTrayIcon()
		{
			form.notifyIcon = new System.Windows.Forms.NotifyIcon();
			setIcon();
			form.notifyIcon.Visible = true;
		}
		
		public void closeTaskTrayIcon()
		{
			form.notifyIcon.Dispose();
		}
		
		public void updateIcon()
		{
			devicename = getLowestBatteryName();
			
			log.Info(String.Format("Lowest battery name is {0}.", devicename));
			
			setIcon();
		}
		
		public void setIcon()
		{
			// The previous icon is released before setBatteryIcon creates a new one from file.
			if(form.notifyIcon.Icon != null)
			{
				form.notifyIcon.Icon.Dispose();
			}

			setBatteryIcon(batInfo.getBatteryLevelCode(devicename), batInfo.isExpired(devicename), batInfo.isAc(devicename));
			
			bool dispInfo = false;
			try
			{
				string disp;
				if(batInfo.isExpired(devicename)) {
					disp = "ND(Last update:" + batInfo.getLastUpdate(devicename).ToString("yyyy/MM/dd HH:mm:ss") +")";
				} else {
					disp = devicename + Environment.NewLine + batInfo.getLevel(devicename).ToString() +"%";
					dispInfo = true;
				}
				form.notifyIcon.Text = disp;
			}
			catch
			{
				Console.Write("Faild to set notify message");
			}
			
			if(dispInfo)
			{
				checkLowBattery();
			}
		}
		
		private string getLowestBatteryName()
		{
			string ret = null;
			
			// Starting above 100 lets the first watched device win; only strictly lower levels
			// replace it, so with levels 40, 25, 25 the second device is chosen. An empty list
			// returns null, and only a null list falls back to the configured name.
			float level = 101;
			
			SettingControl sc = new SettingControl();
			
			string[] watchlist = batInfo.getWatchDevNameList();
			if(watchlist != null)
			{
				foreach(string dn in watchlist)
				{
					if(batInfo.getLevel(dn) < level)
					{
						ret = dn;
						level = batInfo.getLevel(dn);
					}
				}
			}
			else
			{
				ret = sc.devicename;
			}
			
			return ret;
		}
		
		private void setBatteryIcon(int code, bool expire, bool ac)
		{
			string st = @"icons\";
			if(expire)
			{
				st = st + @"expire\";
			}
			else
			{
				st = st + @"noexpire\";
			}
			if(ac)
			{
				st = st + @"ac\";
			}
			else
			{
				st = st + @"noac\";
			}
			
			string icopath = st + string.Format("bat{0:000}.ico", code);
			form.notifyIcon.Icon = new Icon(icopath);
		}
		
		//Displays a message about a low battery.
		private void DisplayLowBatteryWarning()
		{
			form.notifyIcon.BalloonTipTitle = RemoteBatteryWatcher.Properties.Resources.BalloonTipTitle;
			form.notifyIcon.BalloonTipText = RemoteBatteryWatcher.Properties.Resources.BalloonTipText;
			form.notifyIcon.BalloonTipIcon = ToolTipIcon.Warning;
			form.notifyIcon.ShowBalloonTip(30000);
		}
		
		private void checkLowBattery()
		{
			if(batInfo.isLowLevel(devicename))
			{
				// The balloon shows only on the change into low state: readings low, low, normal,
				// low give two warnings.
				if(!isLowBattery)
				{
					DisplayLowBatteryWarning();
				}
				isLowBattery = true;
			}
			else
			{
				isLowBattery = false;
			}
		}
	}
}
