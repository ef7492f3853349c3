/*
 * Item for the low-battery threshold combo box: ID is a percentage, where 0 means no warning, and
 * Name is its label.
 */
namespace RemoteBatteryWatcher
{
    /// <summary>
    /// ロー閾値警告を開始する残量閾値の設定
    /// </summary>
    public class PreferenceThreshold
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
