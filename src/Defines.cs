namespace RemoteBatteryWatcher
{
	/// <summary>
	/// 定数定義
	/// </summary>
	class Defines
	{
		/// <summary>
		/// バッテリー情報の定数
		/// </summary>
		internal class BatteryManager
		{
			/// <summary>
			/// 接続状態: 情報を報告したデバイスは接続中
			/// </summary>
			internal const string CONNECTED = "Connected";
		}
	}
}
