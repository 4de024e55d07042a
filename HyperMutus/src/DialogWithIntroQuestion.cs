/*
 * Replaces the shown question: the question becomes the window's data context for bindings, and
 * its song goes to the base class to be opened and played.
 */
using HyperMutus.Data;

namespace HyperMutus
{
	/// <summary>
	/// イントロ問題の曲を再生し、その答えを表示するダイアログの基底クラスです。
	/// </summary>
	public class DialogWithIntroQuestion : DialogWithSong
	{
		IntroQuestion myQuestion;

		/// <summary>
		/// 表示している問題です。設定すると ChangeQuestion と同じく問題を切り替えます。
		/// </summary>
		public IntroQuestion MyQuestion
		{
			get { return myQuestion; }
			set { ChangeQuestion(value); }
		}

		/// <summary>
		/// 問題を切り替え、その答えを表示して曲を再生します。
		/// </summary>
		public void ChangeQuestion(IntroQuestion question)
		{
			myQuestion = question;
			this.DataContext = question;
			// A null question throws here, after the field and DataContext have already been
			// replaced.
			PlaySong(question.Song);
		}
	}
}
