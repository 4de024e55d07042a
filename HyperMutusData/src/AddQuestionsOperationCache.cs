/*
 * Wraps the adding of questions as an undoable step. Do revives each stored question ID in the
 * document. Reverse looks each ID up again and removes that question, so it expects Do, or the
 * original add, to have run first.
 */
using System.Collections.Generic;

using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	public class AddQuestionsOperationCache : IOperationCache
	{
		readonly MutusDocument _document;
		readonly IEnumerable<int> _questionIds;
		public AddQuestionsOperationCache(MutusDocument document, IEnumerable<int> questionIds)
		{
			_document = document;
			_questionIds = questionIds;
		}

		/// <summary>
		/// 自身が表す操作を実行する．
		/// </summary>
		public void Do()
		{
			// 表面的な実装．
			foreach (int id in _questionIds)
			{
				_document.ReviveQuestion(id);
			}
		}

		/// <summary>
		/// 自身が表す操作を（実行後の状態から）取り消す．
		/// </summary>
		public void Reverse()
		{
			foreach (int id in _questionIds)
			{
				// Reverse depends on GetQuestion finding each ID, so it must run after the
				// questions have been revived.
				Question question = _document.GetQuestion(id);
				// 表面的な実装．
				_document.RemoveQuestion(question);
			}
		}
	}
}
