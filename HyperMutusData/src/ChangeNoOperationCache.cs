/*
 * Wraps one question's renumbering as an undoable step. Do sets No to the new value and Reverse
 * restores the previous value; either value may be null, which clears the number.
 */
using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	public class ChangeNoOperationCache : IOperationCache
	{
		readonly Question _question;
		readonly int? _previous_no;
		readonly int? _new_no;

		public ChangeNoOperationCache(Question question, int? from, int? to)
		{
			_question = question;
			_previous_no = from;
			_new_no = to;
		}

		/// <summary>
		/// 自身が表す操作を実行する．
		/// </summary>
		public void Do()
		{
			_question.No = _new_no;
		}

		/// <summary>
		/// 自身が表す操作を（実行後の状態から）取り消す．
		/// </summary>
		public void Reverse()
		{
			_question.No = _previous_no;
		}
	}
}
