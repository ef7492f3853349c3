/*
 * Shuts down the WPF application, directly or from a routed event handler.
 */
using System.Windows;

namespace RemoteBatteryWatcher
{
	class MainWindowProcess
	{
		public void ApplicationShutodown(object sender, RoutedEventArgs e)
		{
			ApplicationShutodown();
		}
		
		public void ApplicationShutodown()
		{
			Application.Current.Shutdown();
		}
	}
}
