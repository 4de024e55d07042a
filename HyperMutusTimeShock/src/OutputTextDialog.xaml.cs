/*
 * Collects the destination file, encoding, line break and separator for a text export of the
 * question list. OK copies the choices into MyConfig and closes with a true result, unless no
 * destination was entered; the caller reads MyConfig afterwards.
 */
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// 出題リストをテキストで出力する際の設定を選ぶダイアログです。
	/// </summary>
	public partial class OutputTextDialog : Window
	{
		// 各コンボボックスの項目に対応する値．
		static readonly Encoding[] encodings = { new UTF8Encoding(true), Encoding.Unicode };
		/// <summary>
		/// The encodings, lineBreaks and separators arrays are indexed by their combo box's
		/// SelectedIndex, so their order must match the order of that box's items.
		/// </summary>
		static readonly string[] lineBreaks = { "\r\n", "\n" };
		static readonly string[] separators = { "\t", ",", "／" };

		public OutputTextDialog()
		{
			InitializeComponent();
		}

		readonly Config _config = new Config();
		public Config MyConfig
		{
			get { return _config; }
		}

		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			// Only the path is taken here; nothing is written until the caller uses MyConfig.
			var dialog = new SaveFileDialog { Filter = "テキストファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*" };
			if (dialog.ShowDialog(this) == true)
			{
				this.textBoxDestination.Text = dialog.FileName;
			}
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// 出力先が空のときは閉じない．
			if (string.IsNullOrEmpty(this.textBoxDestination.Text)) return;

			MyConfig.Destination = this.textBoxDestination.Text;
			// A combo box with nothing selected gives index -1, which throws
			// IndexOutOfRangeException.
			MyConfig.Encoding = encodings[this.comboBoxEncoding.SelectedIndex];
			MyConfig.LineBreakString = lineBreaks[this.comboBoxLineBreak.SelectedIndex];
			MyConfig.SeparatorString = separators[this.comboBoxSeparator.SelectedIndex];
			this.DialogResult = true;
		}

		/// <summary>
		/// テキスト出力の設定です。
		/// </summary>
		public class Config
		{
			public string Destination { get; set; }
			public Encoding Encoding { get; set; }
			public string LineBreakString { get; set; }
			public string SeparatorString { get; set; }
		}
	}
}
