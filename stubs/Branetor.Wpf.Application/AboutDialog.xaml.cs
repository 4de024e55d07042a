// Stand-in for the maker's about dialog (Branetor.Wpf.Application), which no registry serves.
using System.Reflection;
using System.Windows;

namespace Branetor.Wpf.Application
{
	/// <summary>
	/// プログラムの名前とバージョンを、そのアセンブリから表示します。
	/// </summary>
	public partial class AboutDialog : Window
	{
		public AboutDialog()
		{
			InitializeComponent();
			var name = Assembly.GetEntryAssembly().GetName();
			textBlockName.Text = name.Name;
			textBlockVersion.Text = "バージョン " + name.Version;
		}
	}
}
