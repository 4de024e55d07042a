// Stand-ins for the small types of Branetor.Wpf.Document, the maker's document framework, which
// no registry serves: IOperationCache, ConfirmCollectivelyAnswer and DocumentFormatException.
using System;

namespace Branetor.Wpf.Document
{
	/// <summary>
	/// 取り消しとやり直しのできる操作です。
	/// </summary>
	public interface IOperationCache
	{
		void Do();
		void Reverse();
	}

	/// <summary>
	/// 複数の項目についてまとめて確認したときの答えです。
	/// </summary>
	public enum ConfirmCollectivelyAnswer
	{
		Yes, No, YesToAll, Abort
	}

	/// <summary>
	/// ファイルの形式が正しくないときに発生します。
	/// </summary>
	public class DocumentFormatException : Exception
	{
		public DocumentFormatException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
