// Stand-in for Branetor.Wpf.Application.BasicWindow, the maker's document window, which no
// registry serves. Only what the program calls: open, save as, the recent files and the
// document's confirmations.
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

using Branetor.Wpf.Document;

namespace Branetor.Wpf.Application
{
	/// <summary>
	/// ドキュメントを開いたり保存したりするウィンドウの基底クラスです。
	/// </summary>
	public abstract class BasicWindow : Window
	{
		const string FILE_FILTER = "マトゥードキュメント (*.mtu;*.mtq)|*.mtu;*.mtq|すべてのファイル (*.*)|*.*";

		protected BasicWindow()
		{
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, this.Open_Executed));
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, this.SaveAs_Executed));
		}

		XmlDocument document;

		/// <summary>
		/// このウィンドウが扱うドキュメントです。設定すると、その確認をメッセージボックスで行います。
		/// </summary>
		public XmlDocument Document
		{
			get { return document; }
			protected set
			{
				document = value;
				document.ConfirmMethod = message =>
					MessageBox.Show(this, message, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
				document.ConfirmCollectivelyMethod = message =>
				{
					switch (MessageBox.Show(this, message + "\n（キャンセルで処理を中止します）", this.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
					{
						case MessageBoxResult.Yes:
							return ConfirmCollectivelyAnswer.Yes;
						case MessageBoxResult.No:
							return ConfirmCollectivelyAnswer.No;
						default:
							return ConfirmCollectivelyAnswer.Abort;
					}
				};
			}
		}

		/// <summary>
		/// いつでも実行できるコマンドの CanExecute ハンドラです。
		/// </summary>
		protected void Always_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// 保存の前に呼ばれます。falseを返すと保存を取りやめます。
		/// </summary>
		protected virtual bool ConfirmToSave()
		{
			return true;
		}

		#region 開く・名前を付けて保存

		void Open_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = FILE_FILTER };
			if (dialog.ShowDialog(this) == true)
			{
				OpenFile(dialog.FileName, false);
			}
		}

		/// <summary>
		/// 読み取り専用で開いたファイルです。これに上書きする保存は拒否します。
		/// </summary>
		string readOnlyFileName;

		void OpenFile(string fileName, bool readOnly)
		{
			try
			{
				if (Document.Open(fileName))
				{
					readOnlyFileName = readOnly ? fileName : null;
					AddFileHistory(fileName);
				}
			}
			catch (System.Exception ex) when (ex is DocumentFormatException || ex is IOException)
			{
				MessageBox.Show(this, ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!ConfirmToSave())
			{
				return;
			}
			var dialog = new SaveFileDialog { Filter = FILE_FILTER };
			if (dialog.ShowDialog(this) != true)
			{
				return;
			}
			if (string.Equals(dialog.FileName, readOnlyFileName, System.StringComparison.OrdinalIgnoreCase))
			{
				MessageBox.Show(this, "読み取り専用で開いたファイルには上書きできません．", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			if (Document.SaveAs(dialog.FileName))
			{
				AddFileHistory(dialog.FileName);
			}
		}

		#endregion

		#region 最近使ったファイル

		/// <summary>
		/// 最近使ったファイルを履歴から開くときに、読み取り専用にするかどうかです。
		/// </summary>
		protected bool openAsReadOnlyFromFileHistory = false;

		/// <summary>
		/// 最近使ったファイルの一覧です（新しい順）。
		/// </summary>
		protected abstract StringCollection FileHistory { get; set; }

		/// <summary>
		/// 最近使ったファイルを何件まで保持するかです。
		/// </summary>
		protected abstract byte FileHistoryCount { get; }

		/// <summary>
		/// 最近使ったファイルを何件までメニューに表示するかです。
		/// </summary>
		protected abstract byte FileHistoryDisplayCount { get; }

		/// <summary>
		/// これが設定されていれば、最近使ったファイルはこの区切りの後に並べます。
		/// </summary>
		public Separator FileHistoryShortcutSeparator { get; set; }

		ItemsControl fileHistoryShortcutParent;

		/// <summary>
		/// 最近使ったファイルを並べるメニューです。
		/// </summary>
		public ItemsControl FileHistoryShortcutParent
		{
			get { return fileHistoryShortcutParent; }
			set
			{
				fileHistoryShortcutParent = value;
				UpdateFileHistoryShortcuts();
			}
		}

		void AddFileHistory(string fileName)
		{
			var history = FileHistory ?? new StringCollection();
			history.Remove(fileName);
			history.Insert(0, fileName);
			while (history.Count > FileHistoryCount)
			{
				history.RemoveAt(history.Count - 1);
			}
			FileHistory = history;
			UpdateFileHistoryShortcuts();
		}

		void UpdateFileHistoryShortcuts()
		{
			if (FileHistoryShortcutParent == null)
			{
				return;
			}
			var items = FileHistoryShortcutParent.Items;
			int start = FileHistoryShortcutSeparator == null ? 0 : items.IndexOf(FileHistoryShortcutSeparator) + 1;
			while (items.Count > start)
			{
				items.RemoveAt(start);
			}
			if (FileHistory == null)
			{
				return;
			}
			foreach (string fileName in FileHistory.Cast<string>().Take(FileHistoryDisplayCount))
			{
				// The underscore is doubled so it is not read as an access key.
				var item = new MenuItem { Header = fileName.Replace("_", "__") };
				item.Click += (sender, e) => { OpenFile(fileName, openAsReadOnlyFromFileHistory); };
				items.Add(item);
			}
		}

		#endregion
	}
}
