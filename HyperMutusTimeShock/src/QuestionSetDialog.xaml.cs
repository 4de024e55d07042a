/*
 * Once the window has loaded, fills a text box with the question list of the document in
 * DataContext, written with tab separators.
 */
using System;
using System.IO;
using System.Windows;

using HyperMutus.Data;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// DataContext のドキュメントの出題リストを，テキスト出力と同じ形で表示します．
	/// </summary>
	public partial class QuestionSetDialog : Window
	{
		public QuestionSetDialog()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			var writer = new StringWriter();
			try
			{
				Controller.WriteQuestionSet(writer, (MutusIntroDocument)this.DataContext, "\t");
			}
			catch (Exception excpt)
			{
				// After an error the message is shown, and whatever was written before the failure
				// still goes into the text box.
				MessageBox.Show(excpt.Message, "エラー");
			}
			this.textBoxQuestionSet.Text = writer.ToString();
		}
	}
}
