/*
 * Gathers battery readings for this machine and for other machines, keeps one entry per device
 * name in a list shared by every instance, and answers per-device queries against that list.
 * setBatteryInformations clears the list and refills it in a fixed order: Google app state if
 * SHARE_GOOGLE is set, then the shared XML file if SHARE_FILE is set, then the live local power
 * status. An entry with an existing name replaces the older one. saveBatteryInformations first
 * reads the local status, which leaves a copy in settingControl.xmlobj, and then publishes that
 * copy to Google app state, the XML file, or both. Queries for an unknown name fall back to 0,
 * false, or 1900-01-01.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RemoteBatteryWatcher
{
    /// <summary>
    /// バッテリー状態　クラス
    /// </summary>
    class BatteryInformation
    {
        /// <summary>
        /// Logger named after the declaring type, so these log lines can be filtered by class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so every BatteryInformation instance reads and rewrites the same list, and a
        /// refresh through any instance clears it for all of them.
        /// </summary>
        private static readonly List<BatInfoWithKind> infoBatteries = new List<BatInfoWithKind>();
        /// <summary>
        /// Supplies the local device name, the interval and the low threshold, and receives in
        /// xmlobj the reading that is written out on save.
        /// </summary>
        private SettingControl settingControl;
        /// <summary>
        /// Used to read shared data; the Google save path swaps in a fresh instance before reading.
        /// </summary>
        private GoogleOAuth googleOAuth;
        //
        // 情報処理
        //
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BatteryInformation()
        {
            settingControl = new SettingControl();
            googleOAuth   = new GoogleOAuth();
        }
        /// <summary>
        /// 保有するバッテリー情報デバイス名のすべてをリストで返す
        /// </summary>
        public string[] getDeviceNameList()
        {
            // Names come back in list order, with one slot per stored entry.
            string[] dl = new string[infoBatteries.Count];

            for (int i = 0; i < infoBatteries.Count; i++ )
            {
                BatInfoWithKind bds = infoBatteries[i];
                dl[i] = bds.batteryXMLStructure.devicename;
            }

            return dl;
        }
        /// <summary>
        /// 監視中のバッテリー情報デバイス名のすべてをリストで返す
        /// </summary>
        public string[] getWatchDevNameList()
        {
            if (infoBatteries != null)
            {
                // The first pass collects watched names into a full-size buffer and counts them in
                // j; the second pass copies them into an array of exactly j. For example, with
                // three devices where only the second is watched, j ends at 1 and a one-element
                // array is returned.
                string[] dl = new string[infoBatteries.Count];
                int j = 0;
                for (int i = 0; i < infoBatteries.Count; i++)
                {
                    BatInfoWithKind bds = infoBatteries[i];
                    if (bds.WatchTarget)
                        dl[j++] = bds.batteryXMLStructure.devicename;
                }
                string[] ret = new string[j];
                for (int i = 0; i < j; i++)
                {
                    ret[i] = dl[i];
                }

                return ret;
            }
            else
                return null;
        }
        /// <summary>
        /// 指定のデバイス名のバッテリー情報を返す
        /// </summary>
        private BatInfoWithKind getInfoByDevname(string dn)
        {
            // Linear search that returns the first entry whose name matches. A null name, or no
            // match, yields null, which the getters turn into their default values.
            BatInfoWithKind biwk = null;

            if (dn != null)
            {
                foreach (BatInfoWithKind info in infoBatteries)
                {
                    if (info.batteryXMLStructure.devicename == dn)
                    {
                        biwk = info;
                        break;
                    }
                }
            }
            return biwk;
        }
        /// <summary>
        /// 更新情報が期限切れかのチェック
        /// </summary>
        public bool isExpired(string devname)
        {
            // An unknown device gets the 1900 date and interval 0, so it always counts as expired.
            return isExpired(getLastUpdate(devname), getInterval(devname));
        }
        /// <summary>
        /// 更新情報が期限切れかのチェック
        /// </summary>
        public bool isExpired(DateTime dt, int interval)
        {
            // The interval is in seconds, and an entry expires after more than three intervals
            // without an update. For example, interval 300 gives 900/60 = 15 minutes, so 16
            // minutes since the last update returns true.
            double passedTime = (DateTime.Now - dt).TotalMinutes;
            return (passedTime > ((interval * 3) / 60.0)) ? true : false;
        }
        /// <summary>
        /// 情報ファイルの内容が期限切れかチェック
        /// </summary>
        private bool isExpired(DateTime dt)
        {
            // Fixed three-hour limit, independent of any interval; deleteExpireData uses it to
            // prune shared Google data before a save.
            double passedTime = (DateTime.Now - dt).TotalHours;
            return (passedTime >= 3) ? true : false;
        }
        /// <summary>
        /// バッテリー残量コードの取得
        /// </summary>
        public int getBatteryLevelCode(string devname)
        {
            return getBatteryLevelCode(getLevel(devname));
        }
        /// <summary>
        /// バッテリー残量コードの取得
        /// </summary>
        public int getBatteryLevelCode(int level)
        {
            // Maps a percentage to the nearest bucket in steps of 20: 0–9 gives 0, 10–29 gives 20,
            // 30–49 gives 40, 50–69 gives 60, 70–89 gives 80, and 90 or more gives 100. For
            // example, 45 gives 40. Negative values fall into 0.
            int levelCode = 100;
            if (level < 10)
                levelCode = 0;
            else if (level < 30)
                levelCode = 20;
            else if (level < 50)
                levelCode = 40;
            else if (level < 70)
                levelCode = 60;
            else if (level < 90)
                levelCode = 80;
            else
                levelCode = 100;

            return levelCode;
        }
        /// <summary>
        /// 外部給電されているか
        /// </summary>
        public bool isAc(string devname)
        {
            return isAc(getAc(devname));
        }
        /// <summary>
        /// ロー閾値警告を開始するレベルに達しているか
        /// </summary>
        public bool isLowLevel(string devname)
        {
            // A threshold of 0 never triggers for non-negative levels. An unknown device reports
            // level 0, so it counts as low whenever the threshold is above 0.
            return (getLevel(devname) < settingControl.lowThreshold) ? true : false;
        }
        /// <summary>
        /// 設定情報に記録のある監視対象
        /// </summary>
        private bool isWatchingFromSettings(string dn)
        {
            bool ret = false;
            // WATCHING_LIST holds a JSON array of device names. An empty or "null" value
            // deserializes to null and the result is false; malformed JSON throws to the caller.
            string wl = Properties.Settings.Default.WATCHING_LIST;
            List<string> watchingList = JsonConvert.DeserializeObject<List<string>>(wl);
            if (watchingList != null)
            {
                foreach (string watchDevice in watchingList)
                {
                    if (watchDevice == dn)
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// マシンの更新間隔
        /// </summary>
        public int getInterval(string dn)
        {
            BatInfoWithKind biwk = this.getInfoByDevname(dn);
            if (biwk != null)
                return biwk.batteryXMLStructure.interval;
            else
                return 0;
        }
        /// <summary>
        /// マシンのバッテリー残量
        /// </summary>
        public int getLevel(string dn)
        {
            BatInfoWithKind biwk = this.getInfoByDevname(dn);
            if (biwk != null)
                return biwk.batteryXMLStructure.batteryLevel;
            else
                return 0;
        }
        /// <summary>
        /// マシンの外部給電有無の情報
        /// </summary>
        private int getAc(string dn)
        {
            BatInfoWithKind biwk = this.getInfoByDevname(dn);
            if (biwk != null)
                return biwk.batteryXMLStructure.batteryPlugged;
            else
                return 0;
        }
        /// <summary>
        /// 最終更新日
        /// </summary>
        public DateTime getLastUpdate(string dn)
        {
            BatInfoWithKind biwk = this.getInfoByDevname(dn);
            if (biwk != null)
                return biwk.batteryXMLStructure.datetime;
            else
            {
                // Sentinel date far in the past, so isExpired treats an unknown device as stale.
                return new DateTime(1900, 1, 1);
            }
        }
        /// <summary>
        /// 外部給電有無
        /// </summary>
        private bool isAc(int bp)
        {
            // Plugged codes 1 and 2 both count as external power. getBatInfoLocal itself only
            // writes 1 or 0.
            if ((bp == 1) || (bp == 2))
                return true;
            else
                return false;
        }
        /// <summary>
        /// 監視対象かを返す
        /// </summary>
        public bool isWatching(string dn)
        {
            BatInfoWithKind biwk = getInfoByDevname(dn);
            bool ret = false;
            if (biwk != null)
            {
                ret = biwk.WatchTarget;
            }

            return ret;
        }
        /// <summary>
        /// 監視対象かを設定
        /// </summary>
        public void setWatching(string dn, bool target)
        {
            // Changes only the in-memory flag. The next setBatteryInformations call resets every
            // flag from WATCHING_LIST, so the choice lasts only if that setting is updated
            // elsewhere.
            for (int dlIdx = 0; dlIdx < infoBatteries.Count; dlIdx++)
            {
                if (infoBatteries[dlIdx].batteryXMLStructure.devicename == dn)
                {
                    infoBatteries[dlIdx].WatchTarget = target;
                }
            }
        }
        //
        // システム情報取得
        //
        /// <summary>
        /// 全ての情報源(ローカル、リモート、共有)からバッテリー情報を取得してリストに格納
        /// </summary>
        public void setBatteryInformations()
        {
            log.Debug("start");
            // Clearing first drops devices that no source reports any more.
            this.clearInfoBatteries();
            //
            // Google共有モード
            //
            if (Properties.Settings.Default.SHARE_GOOGLE)
                this.setBatteryInformations(InfoKind.GOOGLE);
            //
            // 共有ファイルモード
            //
            if (Properties.Settings.Default.SHARE_FILE)
                this.setBatteryInformations(InfoKind.REMOTE);
            //
            // ローカル情報の取得
            //
            this.setBatteryInformations(InfoKind.LOCAL);
        }
        /// <summary>
        /// 指定された情報源(ローカル、リモート、共有)からバッテリー情報を取得してリストに格納
        /// </summary>
        private void setBatteryInformations(InfoKind ik)
        {
            // Because entries with the same name are replaced, the LOCAL source, called last,
            // overrides any shared copy of this machine's own entry.
            log.Debug("start : " + ik);
            BatInfoWithKind biwk;
            switch (ik)
            {
                case InfoKind.GOOGLE:
                    //
                    // Google共有モードの場合は初期化して全て取得する
                    //
                    List<BatInfoWithKind> biwkList = getBatInfoGoogle();
                    // Null means the Google read or parse failed, so nothing from Google is added.
                    if (biwkList != null)
                    {
                        // An exception stops the remaining Google entries from being stored and is
                        // only logged; entries added before it stay in the list.
                        try
                        {
                            foreach (BatInfoWithKind b in biwkList)
                                this.setOneBatteryInformations(b);
                        }
                        catch (Exception exc)
                        {
                            log.Error(exc.Message);
                        }
                    }
                    break;
                case InfoKind.LOCAL:
                    biwk = getBatInfoLocal();
                    this.setOneBatteryInformations(biwk);
                    break;
                case InfoKind.REMOTE:
                    // The shared file is read only when settingControl reports that this machine
                    // is not in server mode.
                    if (!settingControl.isServerMode())
                    {
                        biwk = getBatInfoRemote();
                        this.setOneBatteryInformations(biwk);
                    }
                    break;
            }
        }
        /// <summary>
        /// 指定されたバッテリ情報を保持リストに格納
        /// </summary>
        private void setOneBatteryInformations(BatInfoWithKind biwk)
        {
            //
            // 監視有無の設定を取得して入れ、
            //
            biwk.WatchTarget = isWatchingFromSettings(biwk.batteryXMLStructure.devicename);
            //
            // 変更の場合で変更、追加の場合で追加
            //
            bool isSame = false;
            // An existing entry is replaced in place and keeps its position. Otherwise the entry
            // is appended, but only if its device name is not null.
            for (int i = 0; i < infoBatteries.Count; i++)
            {
                if (infoBatteries[i].batteryXMLStructure.devicename == biwk.batteryXMLStructure.devicename)
                {
                    infoBatteries[i] = biwk;
                    isSame = true;
                    break;
                }
            }
            if (isSame == false)
            {
                if (biwk.batteryXMLStructure.devicename != null)
                    infoBatteries.Add(biwk);
            }
        }
        /// <summary>
        /// 情報源からバッテリー情報を取得
        /// </summary>
        private BatInfoWithKind getBatInfoLocal()
        {
            log.Debug("start");
            // BatteryLifePercent is a fraction from 0 to 1, and the cast truncates: for example,
            // 0.457 becomes level 45.
            BatInfoWithKind biwk = new BatInfoWithKind();
            // バッテリ状態取得
            System.Windows.Forms.PowerStatus sts = SystemInformation.PowerStatus;

            // 構造体への書き出し
            biwk.batteryXMLStructure.batteryLevel = (int)(sts.BatteryLifePercent * 100);
            biwk.batteryXMLStructure.devicename = settingControl.devicename;
            biwk.batteryXMLStructure.interval = settingControl.interval;
            biwk.batteryXMLStructure.datetime = DateTime.Now;
            // Marks this reading as connected in the structure that is later published.
            biwk.batteryXMLStructure.connectStatus = Defines.BatteryManager.CONNECTED;
            // Only Online maps to 1; both Offline and Unknown map to 0.
            if (sts.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                biwk.batteryXMLStructure.batteryPlugged = 1;
            else
                biwk.batteryXMLStructure.batteryPlugged = 0;

            biwk.infoKind = InfoKind.LOCAL;
            log.Info(String.Format("level={0}, devname={1}, ac={2}, date={3}",
                                   biwk.batteryXMLStructure.batteryLevel,
                                   biwk.batteryXMLStructure.devicename,
                                   biwk.batteryXMLStructure.batteryPlugged,
                                   biwk.batteryXMLStructure.datetime));
            //
            // 書き出し用
            //
            settingControl.xmlobj = biwk.batteryXMLStructure.Clone();

            // settingControl.xmlobj now holds a Clone of this reading. saveBatteryInformations
            // calls this method only for that side effect and ignores the returned entry.
            return biwk;
        }
        /// <summary>
        /// 共有モードの場合で、共有ファイルからバッテリー情報を取得
        /// </summary>
        private BatInfoWithKind getBatInfoRemote()
        {
            BatInfoWithKind biwk = new BatInfoWithKind();
            // A separate SettingControl reads the shared XML. If readXML fails, the new, unfilled
            // entry is returned unchanged.
            SettingControl remoteSettingControl = new SettingControl();
            if (remoteSettingControl.readXML())
            {
                // 構造体への書き出し
                biwk.batteryXMLStructure.batteryLevel = remoteSettingControl.xmlobj.batteryLevel;
                biwk.batteryXMLStructure.devicename = remoteSettingControl.xmlobj.devicename;
                biwk.batteryXMLStructure.interval = remoteSettingControl.xmlobj.interval;
                biwk.batteryXMLStructure.datetime = remoteSettingControl.xmlobj.datetime;
                biwk.batteryXMLStructure.batteryPlugged = remoteSettingControl.xmlobj.batteryPlugged;
                biwk.infoKind = InfoKind.REMOTE;
            }
            return biwk;
        }
        /// <summary>
        /// Google共有モードの場合で、共有場所からバッテリー情報を取得
        /// </summary>
        private List<BatInfoWithKind> getBatInfoGoogle()
        {
            // Starting with an empty list lets a null deserialization result fall back to no
            // entries.
            List<BatteryXMLStructure2> bxsList = new List<BatteryXMLStructure2>();
            List<BatInfoWithKind> ret = new List<BatInfoWithKind>();
            try
            {
                // Empty or "null" data deserializes to null, which keeps the empty list.
                bxsList = JsonConvert.DeserializeObject<List<BatteryXMLStructure2>>(googleOAuth.getAppstateData()) ?? bxsList;
            }
            catch (Exception e)
            {
                log.Error("getBatInfoGoogle: " + e.Message + " " + e.Source + " " + e.StackTrace);
                // If reading or parsing fails, null tells both callers to skip, so a save does
                // not overwrite the other devices' data.
                return null;
            }
            // One template entry is reused: each pass points it at the next structure and adds a
            // MemberwiseClone. Each added wrapper is distinct, but it shares the deserialized
            // structure object. Entries that are null or have no device name are skipped.
            BatInfoWithKind biwk = new BatInfoWithKind();
            biwk.infoKind = InfoKind.GOOGLE;
            foreach (BatteryXMLStructure2 bxs in bxsList)
            {
                if (bxs != null && bxs.devicename != null)
                {
                    biwk.batteryXMLStructure = bxs;
                    ret.Add(biwk.Clone());
                }
            }
            return ret;
        }
        /// <summary>
        /// 情報を保管するリストの初期化
        /// </summary>
        private void clearInfoBatteries()
        {
            // Empties the shared static list for every instance.
            infoBatteries.Clear();
        }
        /// <summary>
        /// 共有モードの場合は共有場所へ、単体モードではファイルにマシンのバッテリー状態を出力
        /// </summary>
        public void saveBatteryInformations()
        {
            log.Debug("start");
            // Refreshes settingControl.xmlobj, which both save paths below publish.
            this.getBatInfoLocal();

            // Google is written only when sharing and Google server mode are both on. The
            // non-short-circuit & still gives the logical AND.
            if (Properties.Settings.Default.SHARE_GOOGLE & Properties.Settings.Default.SERVER_MODE_GOOGLE)
            {
                //
                // Google共有モードの場合
                //
                this.saveBatteryInformations(InfoKind.GOOGLE);
            }

            if (Properties.Settings.Default.SHARE_FILE & Properties.Settings.Default.SERVER_MODE_FILE)
            {
                //
                // 共有ファイルに書き込みが可能な場合
                //
                this.saveBatteryInformations(InfoKind.REMOTE);
            }
        }

        private void saveBatteryInformations(InfoKind kind)
        {
            log.Debug(string.Format("start : kind={0}", kind));
            switch (kind)
            {
                case InfoKind.GOOGLE:
                    // getBatInfoGoogle below reads through this new instance, and the same
                    // instance writes the result back.
                    googleOAuth = new GoogleOAuth();
                    List<BatInfoWithKind> biwkList = this.getBatInfoGoogle();
                    // The list is modified and written back only when the read succeeded.
                    if (biwkList != null)
                    {
                        //
                        // 古い情報の削除
                        //
                        this.deleteExpireData(ref biwkList);
                        //
                        // 自身の情報の更新
                        //
                        this.updateData(settingControl.xmlobj, ref biwkList);
                        //
                        // ローカル保持の内容をJsonに変換して保存する
                        //
                        List<BatteryXMLStructure2> bxsList = new List<BatteryXMLStructure2>();
                        // Slots nulled by deleteExpireData and left unused by updateData are
                        // skipped, so they vanish from the saved JSON.
                        foreach (BatInfoWithKind biwk in biwkList)
                        {
                            if (biwk != null)
                                bxsList.Add(biwk.batteryXMLStructure);
                        }
                        // Dates are stored as "yyyy-MM-dd HH:mm:ss" strings in the shared data.
                        string bxsListStr = JsonConvert.SerializeObject(bxsList, new IsoDateTimeConverter()
                        {
                            DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                        }
                            );
                        log.Debug(bxsListStr);
                        // The whole merged list replaces the shared data, including the other
                        // devices' entries.
                        googleOAuth.putAppstateData(bxsListStr);
                    }
                    break;
                case InfoKind.LOCAL:
                    break;
                case InfoKind.REMOTE:
                    //
                    // XMLファイル更新
                    //
                    if (settingControl.writeXML())
                    {
                        log.Info("XML write success");
                    }
                    else
                    {
                        log.Error("XML write failed. Is save path specified correctly?");
                    }
                    break;
            }
        }
        /// <summary>
        /// 保存する情報リストからの古いデータを削除
        /// </summary>
        private void deleteExpireData(ref List<BatInfoWithKind> biwkList)
        {
            // Expired entries become null instead of being removed, so indexes stay stable and
            // updateData can reuse the first gap. For example, [A(4h old), B, C(5h old)] becomes
            // [null, B, null].
            for (int dlidx = 0; dlidx < biwkList.Count; dlidx++)
            {
                if (biwkList[dlidx] != null && isExpired(biwkList[dlidx].batteryXMLStructure.datetime))
                {
                    biwkList[dlidx] = null;
                }
            }
        }
        /// <summary>
        /// 保存する情報リストに自身の最新情報を追加する
        /// </summary>
        private void updateData(BatteryXMLStructure2 bxs, ref List<BatInfoWithKind> biwkList)
        {
            log.Debug("start");

            // 同一デバイス名があれば内容更新
            int NOT_FIND = -1;
            int idx = NOT_FIND;
            // A name match always wins over a null slot; without a match, the first null slot is
            // used; with neither, the entry is appended. For example, [null, B, Self] gives idx 2,
            // and [null, B] gives idx 0. With duplicate names the last match wins, and an own
            // entry that expired was already nulled, so it counts as a gap.
            for (int dlidx = 0; dlidx < biwkList.Count; dlidx++)
            {
                if (biwkList[dlidx] == null)
                {
                    if (idx == NOT_FIND)
                        idx = dlidx;
                }
                else
                {
                    if (biwkList[dlidx].batteryXMLStructure.devicename == bxs.devicename)
                    {
                        idx = dlidx;
                    }
                }
            }

            if (idx != NOT_FIND)
            {
                log.Info(String.Format("set self data to {0}", idx));
                biwkList[idx] = new BatInfoWithKind();
                biwkList[idx].batteryXMLStructure = bxs;
                // This machine's own entry is tagged LOCAL even though it sits in the Google list.
                biwkList[idx].infoKind = InfoKind.LOCAL;
            }
            else
            {
                log.Info(String.Format("add self data to {0}", biwkList.Count));
                BatInfoWithKind bi = new BatInfoWithKind();
                bi.batteryXMLStructure = bxs;
                bi.infoKind = InfoKind.LOCAL;
                biwkList.Add(bi);
            }
        }
        //
        // 構造体
        //
        /// <summary>
        /// 情報ソースのを記述する列挙型
        /// </summary>
        private enum InfoKind { GOOGLE, LOCAL, REMOTE };
        /// <summary>
        /// 情報ソースと情報を持ち、複製メソッドを持つ情報構造体
        /// </summary>
        private class BatInfoWithKind
        {
            /// <summary>
            /// Records which source produced the entry.
            /// </summary>
            internal InfoKind infoKind;
            internal BatteryXMLStructure2 batteryXMLStructure;
            /// <summary>
            /// Set from WATCHING_LIST each time the entry is stored in the shared list.
            /// </summary>
            internal bool WatchTarget;
            internal BatInfoWithKind()
            {
                // Allocates the structure so callers can assign its fields directly.
                batteryXMLStructure = new BatteryXMLStructure2();
            }
            internal BatInfoWithKind Clone()
            {
                // Shallow copy: the clone shares the same batteryXMLStructure object.
                return (BatInfoWithKind)this.MemberwiseClone();
            }

        }
    }
}
