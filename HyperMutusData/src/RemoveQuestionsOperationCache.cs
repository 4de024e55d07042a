/*
 * Wraps the removal of questions as an undoable step. Do removes them by the dictionary's ID keys.
 * Reverse appends the stored elements back under QuestionsElement, after any existing questions.
 */
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	public class RemoveQuestionsOperationCache : IOperationCache
	{
		readonly BasicMutusDocument _document;
		readonly IDictionary<int, XElement> _questionElementDictionary;
		public RemoveQuestionsOperationCache(BasicMutusDocument document, IDictionary<int, XElement> questionElementDictionary)
		{
			_document = document;
			_questionElementDictionary = questionElementDictionary;
		}

		/// <summary>
		/// 自身が表す操作を実行する．
		/// </summary>
		public void Do()
		{
			_document.RemoveQuestions(_questionElementDictionary.Keys.ToArray());
		}

		/// <summary>
		/// 自身が表す操作を（実行後の状態から）取り消す．
		/// </summary>
		public void Reverse()
		{
			// The stored elements must be the ones detached by the removal, so the same XML
			// returns with its content intact.
			_document.QuestionsElement.Add(_questionElementDictionary.Values.ToArray());
		}
	}
}
