/*
 * Plays the first song and then the first intro question of a document given on the command line,
 * each in a modal dialog. A wrong argument count and a failed Open both exit with 2.
 */
using System;
using System.Linq;
using System.Windows;
using HyperMutus.Data;

namespace HyperMutus.Examples
{
	/// <summary>
	/// コマンドラインで指定したドキュメントを開き、最初の曲を PlaySongDialog で、
	/// 最初のイントロ問題を PlayIntroQuestionSimpleDialog で再生します（Windowsのみ）。
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			var document = new MutusIntroDocument();
			if (args.Length != 1 || !document.Open(args[0]))
			{
				Console.Error.WriteLine("usage: PlayDialogs FILE.mtu");
				return 2;
			}
			// OnExplicitShutdown keeps WPF from shutting the application down when the first
			// dialog closes as its last window, which would stop the second from showing.
			new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
			// First throws InvalidOperationException when the document has no songs, and the same
			// holds for the intro questions below.
			new PlaySongDialog { MySong = document.Songs.First() }.ShowDialog();
			new PlayIntroQuestionSimpleDialog { MyQuestion = document.IntroQuestions.First() }.ShowDialog();
			return 0;
		}
	}
}
