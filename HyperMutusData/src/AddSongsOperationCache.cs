/*
 * Wraps the adding of songs as an undoable step that uses only the dictionary keys as song IDs. Do
 * revives each of those songs in the document. Reverse fetches each one by ID and removes it.
 */
using System.Collections.Generic;

using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	//頭から順番にAddSongsOperationが登録されていくことが大前提。
	public class AddSongsOperationCache : IOperationCache
	{
		readonly MutusDocument _document;
		readonly IDictionary<int, string> _fileDictionary;
		public AddSongsOperationCache(MutusDocument document, IDictionary<int, string> fileDictionary)
		{
			_document = document;
			_fileDictionary = fileDictionary;
		}

		public void Do()
		{
			foreach (KeyValuePair<int, string> kvp in _fileDictionary)
			{
				_document.ReviveSong(kvp.Key);
			}
		}

		public void Reverse()
		{
			foreach (KeyValuePair<int, string> kvp in _fileDictionary)
			{
				// The song must currently exist, because the object returned here is passed
				// straight to RemoveSong.
				Song song = _document.GetSong(kvp.Key);
				_document.RemoveSong(song);
			}
		}
	}

}
