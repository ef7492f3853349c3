/*
 * Item for the update-interval combo box: ID holds the interval in seconds, and Name holds its
 * localized label.
 */
namespace RemoteBatteryWatcher
{
    /// <summary>
    /// 共有ファイル更新間隔の設定
    /// </summary>
    public class PreferenceInterval
    {
        private int _id;
        private string _name;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
