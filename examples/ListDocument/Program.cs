/*
 * Exits with 2 for wrong arguments, with 1 when Open fails, and with 0 after writing the songs
 * list and then the questions list to standard output.
 */
using System;
using System.Text;
using HyperMutus.Data;

namespace HyperMutus.Examples
{
	/// <summary>
	/// コマンドラインで指定したドキュメント（.mtu/.mtq）を開き、曲一覧と問題一覧を標準出力に書き出します。
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: ListDocument FILE.mtu");
				return 2;
			}
			var document = new MutusIntroDocument();
			if (!document.Open(args[0]))
			{
				Console.Error.WriteLine("could not open " + args[0]);
				return 1;
			}
			// false leaves out the byte order mark, so the output does not start with one.
			var encoding = new UTF8Encoding(false);
			document.OutputSongsList(Console.OpenStandardOutput(), encoding);
			document.OutputQuestionsList(Console.OpenStandardOutput(), encoding);
			return 0;
		}
	}
}
