// Stand-in for the maker's settings dialog (Branetor.Wpf.Application), which no registry serves.
using System.Windows;

namespace Branetor.Wpf.Application
{
	/// <summary>
	/// フォントサイズを設定するダイアログです。
	/// </summary>
	public partial class ConfigDialog : Window
	{
		public ConfigDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ユーザーが編集するフォントサイズです。
		/// </summary>
		public double SettingFontSize { get; set; }

		void OK_Click(object sender, RoutedEventArgs e)
		{
			if (SettingFontSize > 0)
			{
				this.DialogResult = true;
			}
		}
	}
}
