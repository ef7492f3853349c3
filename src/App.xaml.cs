using System.Windows;
using System.Timers;

namespace RemoteBatteryWatcher
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
	}
}
