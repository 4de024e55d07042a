using Microsoft.Win32;

namespace HyperMutus
{
	/// <summary>
	/// HyperMutus のプログラムで共通に使う処理です。
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// 曲のルートディレクトリを選択させます。
		/// </summary>
		/// <param name="currentRoot">最初に表示するディレクトリ。</param>
		/// <param name="fontSize">The system's folder dialog keeps its own font, so this is not applied.</param>
		/// <returns>選択されたディレクトリ。キャンセルされた場合はnull。</returns>
		public static string SelectSongsRoot(string currentRoot, double fontSize)
		{
			var dialog = new OpenFolderDialog { Title = "曲のルートディレクトリを選択して下さい", InitialDirectory = currentRoot };
			return dialog.ShowDialog() == true ? dialog.FolderName : null;
		}
	}
}
