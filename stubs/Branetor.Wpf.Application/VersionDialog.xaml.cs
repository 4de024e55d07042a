// Stand-in for the maker's version dialog (Branetor.Wpf.Application), which no registry serves.
using System.Collections.Generic;
using System.Windows;

namespace Branetor.Wpf.Application
{
	/// <summary>
	/// 名前とバージョンの一覧を表示します。
	/// </summary>
	public partial class VersionDialog : Window
	{
		public VersionDialog()
		{
			InitializeComponent();
		}

		public IDictionary<string, string> VersionItems { get; set; }
	}
}
