/*
 * Gives typed access to the running App and its user settings, and writes those settings back when
 * the application exits.
 */
using System.Windows;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		public static new App Current { get { return (App)Application.Current; } }

		internal HyperMutus.TimeShock.Properties.Settings MySettings { get { return HyperMutus.TimeShock.Properties.Settings.Default; } }

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			// 設定の保存．
			this.MySettings.Save();
		}
	}
}
