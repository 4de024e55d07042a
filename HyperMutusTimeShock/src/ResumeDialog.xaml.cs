/*
 * OK closes with a true result and the caller then reads Seed; closing any other way makes
 * ShowDialog return false.
 */
using System.Windows;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// 出題を再開するシードを入力するダイアログです。
	/// </summary>
	public partial class ResumeDialog : Window
	{
		public ResumeDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 出題順を決めるシードです。
		/// </summary>
		public int Seed { get; set; }

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
