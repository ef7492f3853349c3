/*
 * Settings window: it fills the interval and threshold choices, runs the two-step Google
 * authorization, and manages a startup shortcut. Authorization first opens the request page, then
 * turns the pasted code into a token, and lblAuthorized shows whether a token exists. OK saves
 * Properties.Settings.Default, has a new SettingControl load the settings, tells the owning
 * MainWindow, and closes the window; Cancel reloads the last saved settings. The share checkboxes
 * enable or disable the matching server-mode toggle.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;
using log4net;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using log4net.Config;

namespace RemoteBatteryWatcher
{
    public partial class Preference : System.Windows.Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private GoogleOAuth goauth;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Preference()
        {
            // Must run before any named control is used, since it creates them.
            InitializeComponent();

            // 更新間隔の選択肢 (ID は INTERVAL と同じ秒)
            cbmInterval.ItemsSource = new PreferenceInterval[] {
                new PreferenceInterval { ID = 60, Name = RemoteBatteryWatcher.Properties.Resources.MINUTE_ONE },
                new PreferenceInterval { ID = 180, Name = RemoteBatteryWatcher.Properties.Resources.MINUTE_THREE },
                new PreferenceInterval { ID = 300, Name = RemoteBatteryWatcher.Properties.Resources.MINUTE_FIVE },
                new PreferenceInterval { ID = 600, Name = RemoteBatteryWatcher.Properties.Resources.MINUTE_TEN },
                new PreferenceInterval { ID = 1800, Name = RemoteBatteryWatcher.Properties.Resources.MINUTE_THIRTY },
                new PreferenceInterval { ID = 3600, Name = RemoteBatteryWatcher.Properties.Resources.MINUTE_SIXTY } };
            // ロー閾値の選択肢 (0 は警告しない)
            List<PreferenceThreshold> thresholds = new List<PreferenceThreshold>();
            // The threshold choices are 0 and 10% to 50% in steps of 10, six entries in all; 0 is
            // labelled with the no-warning text.
            thresholds.Add(new PreferenceThreshold { ID = 0, Name = RemoteBatteryWatcher.Properties.Resources.NoBaloon });
            for (int level = 10; level <= 50; level += 10)
                thresholds.Add(new PreferenceThreshold { ID = level, Name = level + "%" });
            cbmBaloon.ItemsSource = thresholds;

            // With no stored token, lblAuthorized keeps the visibility set in XAML.
            goauth = new GoogleOAuth();
            if (goauth.isTokenAvailable())
            {
                lblAuthorized.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Googleアカウントにトークンを要求するページを開く
        /// </summary>
        private void GAuthStart_Click(object sender, RoutedEventArgs e)
        {
            if (!goauth.OpenRequestOAuthURL())
            {
                MessageBox.Show(RemoteBatteryWatcher.Properties.Resources.PageOpenFaild, RemoteBatteryWatcher.Properties.Resources.LabelError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Googleアカウントからトークンを受け取る
        /// </summary>
        private void btnAuth_Click(object sender, RoutedEventArgs e)
        {
            string txtPinCode = txtPreTokenCode.Text;
            // An empty code is ignored silently, with no message.
            if (txtPinCode != String.Empty)
            {
                if (!goauth.createToken(txtPreTokenCode.Text))
                {
                    lblAuthorized.Visibility = System.Windows.Visibility.Hidden;
                    MessageBox.Show(RemoteBatteryWatcher.Properties.Resources.CreateTokenFaild, RemoteBatteryWatcher.Properties.Resources.LabelError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    lblAuthorized.Visibility = System.Windows.Visibility.Visible;
                    MessageBox.Show(RemoteBatteryWatcher.Properties.Resources.CreateTokenSuccess, RemoteBatteryWatcher.Properties.Resources.LabelSuccess, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        /// <summary>
        /// 設定保存ボタンの動作
        /// </summary>
        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Settings are saved first, before the new SettingControl and the main window act on
            // them.
            Properties.Settings.Default.Save();

            SettingControl setControl = new SettingControl();
            setControl.getSettingStructure();

            // Owner must be set to a MainWindow; any other owner makes this cast throw.
            MainWindow mainWnd = (MainWindow)this.Owner;
            mainWnd.setPreferenceOK();

            this.Close();
        }
        /// <summary>
        /// 設定キャンセルボタンの動作
        /// </summary>
        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Properties.Settings.Default.Reload();
        }
        /// <summary>
        /// FileShareModeの場合における保存ディレクトリ指定ボタンの動作
        /// </summary>
        private void btnBrowseShareFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            log.Debug("start");
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            dlg.Description = RemoteBatteryWatcher.Properties.Resources.FolderSelectDescription;
            dlg.ShowNewFolderButton = true;
            // The dialog result is ignored. If no folder was chosen, SelectedPath stays empty and
            // the text box keeps its current value.
            dlg.ShowDialog();
            log.Info("Select Folder : " + dlg.SelectedPath);
            if (dlg.SelectedPath != String.Empty)
            {
                txtShareFoldername.Text = dlg.SelectedPath;
            }
        }
        /// <summary>
        /// OSスタートアップ時に起動するようスタートアップフォルダにショートカットを作成
        /// </summary>
        private void lblOnStartup_Checked(object sender, RoutedEventArgs e)
        {
            // The shortcut goes in the current user's Startup folder, under a name taken from
            // resources.
            string linkPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), RemoteBatteryWatcher.Properties.Resources.ShortCutFileName);
            // The first command-line argument is the path of the running program.
            string targetPath = Environment.GetCommandLineArgs()[0];

            var shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortCut;

            // ショートカットを作成
            shortCut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkPath);

            // ショートカットのプロパティを設定
            shortCut.WorkingDirectory = System.Environment.CurrentDirectory;
            shortCut.TargetPath = targetPath;
            // ",0" selects the first icon inside the executable.
            shortCut.IconLocation = targetPath + ",0";

            // 変更を保存
            shortCut.Save();

            // COMオブジェクトを開放
            System.Runtime.InteropServices.Marshal.ReleaseComObject(shortCut);
        }
        /// <summary>
        /// スタートアップフォルダに作成したショートカットを削除
        /// </summary>
        private void lblOnStartup_Unchecked(object sender, RoutedEventArgs e)
        {
            string linkPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), RemoteBatteryWatcher.Properties.Resources.ShortCutFileName);
            // File.Delete does not throw when the shortcut is already missing.
            System.IO.File.Delete(linkPath);
        }
        //
        // Googleへの共有チェックした場合に、サーバーモードで起動するかの選択を有効に
        //
        private void chkGoogleCloud_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before the toggle field is
            // assigned; Window_Loaded sets the correct state afterwards.
            if (horizontalToggleSwitchGoogle != null)
                horizontalToggleSwitchGoogle.IsEnabled = true;
        }
        //
        // Googleへの共有をチェック解除した場合に、サーバーモードで起動するかの選択を無効に
        //
        private void chkGoogleCloud_Unchecked(object sender, RoutedEventArgs e)
        {
            if (horizontalToggleSwitchGoogle != null)
                horizontalToggleSwitchGoogle.IsEnabled = false;
        }
        //
        // ファイル共有をチェックした場合に、サーバーモードで起動するかの選択を有効に
        //
        private void chkFileShare_Checked(object sender, RoutedEventArgs e)
        {
            if (horizontalToggleSwitchFile != null)
                horizontalToggleSwitchFile.IsEnabled = true;
        }
        //
        // ファイル共有をチェック解除した場合に、サーバーモードで起動するかの選択を無効に
        //
        private void chkFileShare_Unchecked(object sender, RoutedEventArgs e)
        {
            if (horizontalToggleSwitchFile != null)
                horizontalToggleSwitchFile.IsEnabled = false;
        }
        //
        // ロード時に設定に従ってサーバー/クライアント起動の選択ボタンの状態を設定
        //
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once all controls exist and syncs both toggles with their checkboxes; an unset
            // (null) checkbox counts as unchecked.
            horizontalToggleSwitchFile.IsEnabled = (chkFileShare.IsChecked == true) ? true : false;
            horizontalToggleSwitchGoogle.IsEnabled = (chkGoogleCloud.IsChecked == true) ? true : false;
        }
    }
}
