/*
 * Runs the main window's periodic cycle. The constructor builds the shared Informations,
 * BatteryInformation and tray control, then calls setPreferenceOK, which starts the timer and does
 * the first refresh. Each refresh saves this PC's battery report, rebuilds the grid rows and
 * updates the tray icon. System.Timers.Timer fires on a pool thread, so its handler passes refresh
 * to the UI thread.
 */
using System;
using System.Timers;
using System.Windows;

namespace RemoteBatteryWatcher
{
	/// <summary>
	/// メインウィンドウ: 定期的に情報を更新して一覧とタスクトレイに表示する
	/// </summary>
	public partial class MainWindow : Window
	{
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public System.Windows.Forms.NotifyIcon notifyIcon;
		private Informations informations;
		private BatteryInformation batteryInformation;
		private TaskTrayControl taskTray;
		private Timer timer = new Timer();
		
		public MainWindow()
		{
			InitializeComponent();
			informations = new Informations();
			batteryInformation = new BatteryInformation();
			taskTray = new TaskTrayControl(this);
			taskTray.initTaskTrayIcon();
			MenuExit.Click += new MainWindowProcess().ApplicationShutodown;
			
			// Dispatcher.Invoke waits until refresh has run on the UI thread, so the grid and tray
			// are only ever touched there.
			timer.Elapsed += (sender, e) => Dispatcher.Invoke(new Action(refresh));
			setPreferenceOK();
		}
		
		/// <summary>
		/// 設定保存後: 新しい更新間隔でタイマーを再開して更新する
		/// </summary>
		public void setPreferenceOK()
		{
			// The timer is restarted so the first tick comes one full new interval after saving;
			// for example, INTERVAL 300 gives 300000 ms, or five minutes. An INTERVAL of 0 or less
			// makes Interval throw.
			timer.Stop();
			// INTERVAL is in seconds.
			timer.Interval = Properties.Settings.Default.INTERVAL * 1000;
			timer.Start();
			// This refresh runs at once, so the window isn't empty while the first interval
			// passes.
			refresh();
		}
		
		/// <summary>
		/// 自身の情報を出力し、一覧とアイコンを更新する
		/// </summary>
		private void refresh()
		{
			log.Debug("start");
			batteryInformation.saveBatteryInformations();
			// The same list object comes back each time, so the view is refreshed by hand.
			dataGrid.ItemsSource = informations.updateInformations();
			dataGrid.Items.Refresh();
			taskTray.updateIcon();
		}
		
		private void MenuRefresh_Click(object sender, RoutedEventArgs e)
		{
			refresh();
		}
		
		private void MenuPreference_Click(object sender, RoutedEventArgs e)
		{
			Preference preference = new Preference();
			preference.Owner = this;
			preference.ShowDialog();
		}
		
		private void MenuAbout_Click(object sender, RoutedEventArgs e)
		{
			about aboutWindow = new about();
			aboutWindow.Owner = this;
			aboutWindow.ShowDialog();
		}
		
		private void Watching_Click(object sender, RoutedEventArgs e)
		{
			// setWatchTarget turns the rows' Watching flags into the saved WATCHING_LIST, and the
			// icon is redrawn because the watched set may have changed.
			informations.setWatchTarget();
			taskTray.updateIcon();
		}
		
		private void Window_Closed(object sender, EventArgs e)
		{
			taskTray.closeTaskTrayIcon();
		}
	}
}
