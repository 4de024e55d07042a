/*
 * OK closes with a true result, after which the caller reads Understood; closing any other way
 * makes ShowDialog return false.
 */
using System.Windows;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// 出題の記録が名前を付けて保存されることを説明するダイアログです。
	/// </summary>
	public partial class UnderstandSaveAsDialog : Window
	{
		public UnderstandSaveAsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 次回から表示しないかどうかです。
		/// </summary>
		public bool Understood { get; set; }

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
