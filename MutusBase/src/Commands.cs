/*
 * Declares the program's shared routed commands, each named and owned by this class, so XAML and
 * code can refer to the same instances. They carry no behavior of their own: a window must add a
 * CommandBinding for each one it handles, or the command stays disabled there.
 */
using System.Windows.Input;

namespace HyperMutus
{
	/// <summary>
	/// HyperMutus のプログラムで使用するコマンドです。
	/// </summary>
	public static class Commands
	{
		public static readonly RoutedCommand StartCommand = new RoutedCommand("Start", typeof(Commands));
		public static readonly RoutedCommand ResumeCommand = new RoutedCommand("Resume", typeof(Commands));
		public static readonly RoutedCommand ClearQuestionsCommand = new RoutedCommand("ClearQuestions", typeof(Commands));
		public static readonly RoutedCommand DisplayQuestionSetCommand = new RoutedCommand("DisplayQuestionSet", typeof(Commands));
		public static readonly RoutedCommand OutputTextCommand = new RoutedCommand("OutputText", typeof(Commands));
		public static readonly RoutedCommand SetSongsRootCommand = new RoutedCommand("SetSongsRoot", typeof(Commands));
		public static readonly RoutedCommand ShowVersionCommand = new RoutedCommand("ShowVersion", typeof(Commands));
		public static readonly RoutedCommand SelectQuestionsByCategoryCommand = new RoutedCommand("SelectQuestionsByCategory", typeof(Commands));
		public static readonly RoutedCommand SelectQuestionCommand = new RoutedCommand("SelectQuestion", typeof(Commands));
	}
}
