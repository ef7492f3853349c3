/*
 * Shows the about window, filling LicenseTxt with the text of LICENSE_and_NOTICE.TXT read from the
 * current directory, and opens the HyperLink target through Process.Start, logging any failure.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using System.IO;


namespace RemoteBatteryWatcher
{
	public partial class about : Window
	{
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public about()
		{
			InitializeComponent();
			StreamReader sr = new StreamReader("LICENSE_and_NOTICE.TXT");
			LicenseTxt.Text = sr.ReadToEnd();
			sr.Close();
		}

		void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start(HyperLink.NavigateUri.ToString());
			}
			catch(Exception ex)
			{
				log.Error("Exception : " + ex.Message);
			}
		}
	}
}
