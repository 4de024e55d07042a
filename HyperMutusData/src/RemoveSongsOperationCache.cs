using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	public class RemoveSongsOperationCache : IOperationCache
	{
		readonly MutusDocument _document;
		readonly IDictionary<int, XElement> _songElementDictionary;
		/// <summary>
		/// Keys are IDs and values are the removed elements, kept so that Reverse can put them
		/// back.
		/// </summary>
		public RemoveSongsOperationCache(MutusDocument document, IDictionary<int, XElement> songElementDictionary)
		{
			_document = document;
			_songElementDictionary = songElementDictionary;
		}

		/// <summary>
		/// 自身が表す操作を実行する．
		/// </summary>
		public void Do()
		{
			// Redo removes the same songs again by their IDs.
			_document.RemoveSongs(_songElementDictionary.Keys.ToArray());
		}

		/// <summary>
		/// 自身が表す操作を（実行後の状態から）取り消す．
		/// </summary>
		public void Reverse()
		{
			// Undo adds the kept elements back among the songs, at the end and not at their old
			// positions.
			foreach (XElement songElement in _songElementDictionary.Values)
			{
				_document.AddSong(songElement);
			}
		}
	}
}
