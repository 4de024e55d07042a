/*
 * Base main window for the quiz application that binds its commands and keeps the user's chosen
 * questions in SelectedQuestions. Window size, font size and document writer settings are read
 * from the application settings when the window initializes and written back when it closes.
 * Selecting by category clears the selection, then toggles each question in through
 * SelectQuestionCommand and records the category. Start reads the selection and that category to
 * set up and show a PlayingDialog, while the output command writes the document's orders to a text
 * file through WriteQuestionSet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

using Branetor.Wpf.Application;
using HyperMutus.Data;

namespace HyperMutus.TimeShock
{
	public abstract class Controller : BasicWindow
	{
		public MutusIntroDocument MutusDocument { get { return (this.Document as MutusIntroDocument); } }

		#region 初期化

		public Controller()
		{
			// The read-only flag for opening from file history is set only when the settings are
			// not in develop mode.
			this.openAsReadOnlyFromFileHistory = !(MySettings.DevelopMode);
			this.Document = new MutusIntroDocument();
			// The window raises Initialized inside InitializeComponent, so these are joined here.
			this.Initialized += this.Window_Initialized;
			this.Closed += this.MainWindow_Closed;
		}

		/// <summary>
		/// 各種CommandBindingなどの処理を行います。
		/// </summary>
		protected virtual void Initialize()
		{
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.Close_Executed, this.Always_CanExecute));
			this.CommandBindings.Add(new CommandBinding(Commands.SetSongsRootCommand, this.SetSongsRoot_Executed, this.SetSongsRoot_CanExecute));
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.StartCommand, this.Start_Executed, this.Start_CanExecute));
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.ClearQuestionsCommand, this.ClearQuestions_Executed, this.ClearQuestions_CanExecute));
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.SelectQuestionCommand, this.SelectQuestion_Executed, this.SelectQuestion_CanExecute));
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.SelectQuestionsByCategoryCommand, this.SelectQuestionsByCategory_Executed, this.SelectQuestionsByCategory_CanExecute));
			// Resume shares Start's CanExecute, so it is also disabled while no questions are
			// selected.
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.ResumeCommand, this.Resume_Executed, this.Start_CanExecute));
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.DisplayQuestionSetCommand, this.DisplayQuestionSet_Executed, this.DisplayQuestionSet_CanExecute));
			// Output text shares DisplayQuestionSet's CanExecute, which always allows it.
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.OutputTextCommand, this.OutputQuestionSet_Executed, this.DisplayQuestionSet_CanExecute));
			this.CommandBindings.Add(new CommandBinding(HyperMutus.Commands.ShowVersionCommand, this.ShowVersion_Executed, this.Always_CanExecute));
			this.CommandBindings.Add(new CommandBinding(Branetor.Wpf.Application.Commands.AboutCommand, this.About_Executed, this.Always_CanExecute));
			this.CommandBindings.Add(new CommandBinding(Branetor.Wpf.Application.Commands.ConfigCommand, this.Config_Executed, this.Always_CanExecute));

			// Each time the document raises Initialized, the selection is cleared and
			// current_category is reset.
			this.Document.Initialized += this.Document_Initialized;
		}

		void Document_Initialized(object sender, EventArgs e)
		{
			HyperMutus.Commands.ClearQuestionsCommand.Execute(null, this);
		}

		void Window_Initialized(object sender, EventArgs e)
		{
			// 設定の読み込み．
			// この辺をMutusDocumentに移した方がいいのかも．
			this.MutusDocument.WriterSettings.Indent = this.MySettings.WriterSettingsIndent;
			// Indent characters are stored in settings as Base64 of their ASCII bytes, the reverse
			// of the encoding done in MainWindow_Closed.
			this.MutusDocument.WriterSettings.IndentChars = Encoding.ASCII.GetString(Convert.FromBase64String(this.MySettings.WriterSettingsIndentChars));
			this.MutusDocument.WriterSettings.NewLineHandling = this.MySettings.WriterSettingsNewLineHandling;

			if (this.MySettings.WindowMaximized)
			{
				this.WindowState = WindowState.Maximized;
			}
			// System.Windows.Rectが使われているので, System.Drawing.Rectは無関係．
			if (!(this.MySettings.WindowRect.Size.IsEmpty))
			{
				// The saved rectangle is applied only when its size is not empty, so a first run
				// without a saved rectangle keeps the default placement.
				this.Left = this.MySettings.WindowRect.Left;
				this.Top = this.MySettings.WindowRect.Top;
				this.Width = this.MySettings.WindowRect.Width;
				this.Height = this.MySettings.WindowRect.Height;
			}
			this.FontSize = this.MySettings.FontSize;

		}

		HyperMutus.TimeShock.Properties.Settings MySettings { get { return App.Current.MySettings; } }

		protected override StringCollection FileHistory
		{
			get
			{
				return this.MySettings.FileHistory;
			}
			set
			{
				this.MySettings.FileHistory = value;
			}
		}

		protected override byte FileHistoryCount
		{
			get { return this.MySettings.FileHistoryCount; }
		}

		protected override byte FileHistoryDisplayCount
		{
			get { return this.MySettings.FileHistoryDisplayCount; }
		}

		private void MainWindow_Closed(object sender, EventArgs e)
		{
			this.MySettings.WriterSettingsIndent = this.MutusDocument.WriterSettings.Indent;
			// Encoded as Base64 of ASCII bytes so that the read in Window_Initialized can restore
			// them exactly.
			this.MySettings.WriterSettingsIndentChars = Convert.ToBase64String(Encoding.ASCII.GetBytes(this.MutusDocument.WriterSettings.IndentChars), Base64FormattingOptions.None);
			this.MySettings.WriterSettingsNewLineHandling = this.MutusDocument.WriterSettings.NewLineHandling;
			this.MySettings.WindowMaximized = (this.WindowState == WindowState.Maximized);
			this.MySettings.WindowRect = new Rect(
				new Point(this.Left, this.Top),
				new Size(this.Width, this.Height));

			this.MySettings.FontSize = this.FontSize;
		}
		#endregion 初期化

		#region commandActions
		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		protected override bool ConfirmToSave()
		{
			// Once the user has confirmed, the dialog is not shown again and saving proceeds.
			if (MySettings.UnderstoodSaveAs) return true;

			UnderstandSaveAsDialog dlg = new UnderstandSaveAsDialog();
			bool has_understood = (dlg.ShowDialog() == true);
			if (has_understood)
			{
				// The Understood flag is stored only when the dialog returns true, so if the
				// dialog is cancelled it appears again next time.
				MySettings.UnderstoodSaveAs = dlg.Understood;
			}
			return has_understood;
		}

		#region SetSongsRoot
		private void SetSongsRoot_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			string dir_path;
			dir_path = Helpers.SelectSongsRoot(this.MutusDocument.SongsRoot, this.FontSize);
			// A null path means no folder was chosen, and the song path is left unchanged.
			if (dir_path != null)
			{
				this.MutusDocument.ChangeSongPath(dir_path);
			}
		}

		private void SetSongsRoot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Changing the root is enabled only when the document already has a non-empty
			// SongsRoot.
			e.CanExecute = !(string.IsNullOrEmpty(this.MutusDocument.SongsRoot));
		}
		#endregion SetSongsRoot
			
		#region SelectQuestion
		/// <summary>
		/// 現在のカテゴリの出題を処理する。
		/// </summary>
		void SelectQuestion_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// これは文字列で動作するようにしておく。
			Question question;
			if (e.Parameter is Question)
			{
				question = (e.Parameter as Question);
			}
			else
			{
				// An Int32 parameter is used as the ID directly, and any other parameter is parsed
				// from its text, so "12" looks up the question with ID 12.
				question = this.MutusDocument.GetQuestion(e.Parameter is Int32 ? (Int32)e.Parameter : Int32.Parse(e.Parameter.ToString()));
			}

			IntroQuestion iquestion = question as IntroQuestion;
			if (iquestion != null)
			{
				// Selection toggles by ID: a question already selected is removed, and otherwise
				// it is added.
				IntroQuestion old_question = this.SelectedQuestions.FirstOrDefault((q) => (q.ID == iquestion.ID));
				if (old_question == null)
				{
					this.SelectedQuestions.Add(iquestion);
				}
				else
				{
					this.SelectedQuestions.Remove(old_question);
				}
				this.PostSelectQuestion(e.Source, true);
			}
			else
			{
				MessageBox.Show("IntroQuestionだけです．");
				this.PostSelectQuestion(e.Source, false);
			}
		}

		/// <summary>
		/// SelectQuestionCommand.Executedハンドラの最後で呼び出される仮想メッソド．
		/// deriveしたクラスで個別の処理を行うためのもの．
		/// </summary>
		protected virtual void PostSelectQuestion(object source, bool succeed)
		{ }

		private void SelectQuestion_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Parameter is Question)
			{
				e.CanExecute = true;
				return;
			}

			int id;
			if (e.Parameter is Int32)
			{
				id = (Int32)e.Parameter;
			}
			else if (e.Parameter is String && Int32.TryParse(e.Parameter as string, out id))
			{
				// 成功．
			}
			else
			{
				e.CanExecute = false;
				return;
			}

			// Enabled only for a Question object, or for an Int32 or numeric string that matches
			// the ID of an existing question.
			e.CanExecute = this.MutusDocument.Questions.Any((q) => (q.ID == id));
		}
		#endregion SelectQuestion

		#region SelectQuestionsByCategory
		/// <summary>
		/// カテゴリ名を引数にとり，そのカテゴリの問題を全て選択する。
		/// </summary>
		void SelectQuestionsByCategory_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Clearing first matters because SelectQuestionCommand toggles; without it, questions
			// already selected would be removed instead of added.
			HyperMutus.Commands.ClearQuestionsCommand.Execute(null, this);

			string category_name = (string)e.Parameter;
			// Numbered questions in the category are preferred, and all questions in the category
			// are used only when none are numbered.
			var selected_questions = this.MutusDocument.SelectNumberedQuestionsIn(category_name);
			if (selected_questions.Count() == 0)
			{
				selected_questions = this.MutusDocument.SelectQuestionsIn(category_name);
			}

			foreach (var question in selected_questions)
			{
				// Since selection toggles, a question listed twice in the category ends up
				// deselected.
				HyperMutus.Commands.SelectQuestionCommand.Execute(question, this);
			}
			// Set after the clear at the top, which resets current_category to empty; Start later
			// uses this value as the set name.
			this.current_category = category_name;
		}

		private void SelectQuestionsByCategory_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only for a string parameter that names one of the document's question
			// categories.
			e.CanExecute = ((e.Parameter is String) && this.MutusDocument.QuestionCategories.Contains(e.Parameter as String));
		}

		static IDComparer<Question> QuestionIDComparer = new IDComparer<Question>();

		protected string current_category = String.Empty;
		#endregion SelectQuestionsByCategory

		#region ClearQuestions
		public ObservableCollection<IntroQuestion> SelectedQuestions { get { return selectedQuestions; } }
		private ObservableCollection<IntroQuestion> selectedQuestions = new ObservableCollection<IntroQuestion>();

		private void ClearQuestions_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.SelectedQuestions.Clear();
			this.current_category = string.Empty;
		}

		private void ClearQuestions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Clearing is enabled only when something is selected.
			e.CanExecute = this.SelectedQuestions.Count > 0;
		}
		#endregion ClearQuestions

		#region Start

		private void Start_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.SelectedQuestions.Count > 0;
		}

		/// <summary>
		/// 出題を開始する．
		/// </summary>
		private void Start_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new PlayingDialog()
			{
				Volume = this.MySettings.Volume,
				DataContext = this.MutusDocument,
				MaximumIntroPlayers = this.MySettings.MaxIntroPlayers,
				// ウィンドウ状態の反映．
				WindowState = (this.MySettings.PlayingDialogMaximized ? WindowState.Maximized : WindowState.Normal),
				Left = this.MySettings.PlayingDialogRect.Left,
				Top = this.MySettings.PlayingDialogRect.Top,
				Width = this.MySettings.PlayingDialogRect.Width,
				Height = this.MySettings.PlayingDialogRect.Height,
				FontSize = this.FontSize
			};
			// 出題順ファイルにカテゴリ名が含まれていないとき
			dlg.SetName = (string.IsNullOrEmpty(current_category) ? GenerateSetName() : current_category);

			// Each volume change in the dialog is written straight into the settings.
			dlg.VolumeChanged += (sdr, ea) =>
				{
					MySettings.Volume = ea.NewVolume;
				};

			int seed;
			// e.Parameterが数値文字列か数値の場合
			if (e.Parameter is String && Int32.TryParse(e.Parameter as string, out seed))
			{
				dlg.SetQuestions(this.SelectedQuestions, true, seed);
			}
			else if (e.Parameter is Int32)
			{
				dlg.SetQuestions(this.SelectedQuestions, true, (Int32)e.Parameter);
			}
			else if (e.Parameter is Boolean && (Boolean)e.Parameter)
			{
				dlg.SetQuestions(this.SelectedQuestions, false, null);
			}
			else
			{
				// 通常の場合
				dlg.SetQuestions(this.SelectedQuestions);
			}

			dlg.ShowDialog();
		}
		// 番号つきで生成する．
		private string GenerateSetName()
		{
			// Counts up from 1 and returns the first name that no memo with code setname uses. If
			// 出題リスト1 and 出題リスト2 exist, it returns 出題リスト3. The loop ends because the memos are
			// finite.
			for (int i = 1; ; i++)
			{
				var candidate = string.Format("出題リスト{0}", i);
				if (!this.MutusDocument.Memos.Any((m) => (m.Code == "setname" && m.Value == candidate)))
				{
					return candidate;
				}
			}
		}
		#endregion Start

		#region Resume
		/// <summary>
		/// 出題の再開
		/// </summary>
		private void Resume_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ResumeDialog dlg = new ResumeDialog() { Seed = MySettings.LastSeed, FontSize = this.FontSize };
			// 「OK」ボタンが押された場合
			if (dlg.ShowDialog() == true)
			{
				// 出題を再開する．
				HyperMutus.Commands.StartCommand.Execute(dlg.Seed, this);
			}
		}
		#endregion Resume

		#region DisplayText
		private void DisplayQuestionSet_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			QuestionSetDialog dlg = new QuestionSetDialog()
			{
				DataContext = this.MutusDocument,
				FontSize=this.FontSize
			};
			dlg.ShowDialog();
		}

		private void DisplayQuestionSet_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion DisplayText

		#region OutputQuestionSet
		private void OutputQuestionSet_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			OutputTextDialog dlg = new OutputTextDialog()
			{
				FontSize = this.FontSize
			};

			if (dlg.ShowDialog()==true)
			{
				try
				{
					// FileMode.Create overwrites any existing file at the destination.
					using (var fs = new FileStream(dlg.MyConfig.Destination, FileMode.Create))
					{
						using (var sw = new StreamWriter(fs, dlg.MyConfig.Encoding))
						{
							sw.NewLine = dlg.MyConfig.LineBreakString;
							WriteQuestionSet(sw, this.MutusDocument, dlg.MyConfig.SeparatorString);
						}
						// Shown after the StreamWriter is disposed, so the text has already been
						// flushed. Any exception while writing, including a duplicate setname
						// memo, is caught below and shown as an error.
						MessageBox.Show("出力が完了しました。");
					}
				}
				catch (Exception excpt)
				{
					MessageBox.Show(excpt.Message, "エラー");
				}
			}
		}

		/// <summary>
		/// 出題リストを，セット名の行と「曲名（区切り）アーティスト名」の行で書き出します．
		/// </summary>
		internal static void WriteQuestionSet(TextWriter writer, MutusIntroDocument document, string separator)
		{
			// For each order, its set name line (when present) comes before its song line, so each
			// name heads the songs that follow it.
			foreach (var order in document.Orders)
			{
				// SingleOrDefault throws if an order carries more than one setname
				// memo. The callers report that as an error.
				var setname = order.Memos.SingleOrDefault((m) => (m.Code == "setname"));
				if (setname != null) writer.WriteLine(setname.Value);

				var question = (IntroQuestion)document.GetQuestion(order.QuestionID);
				// Placeholders put the separator between title and artist, so title "A", artist
				// "B" and separator "," give "A,B".
				writer.WriteLine(string.Format("{0}{2}{1}", question.Song.Title, question.Song.Artist, separator));
			}
		}
		#endregion OutputQuestionSet

		private void ShowVersion_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var version_items = new Dictionary<string, string>();
			// Dictionary.Add throws on a duplicate key, so the listed types must come from
			// distinct assemblies whose names differ from this first key.
			version_items.Add("アセンブリバージョン", Assembly.GetEntryAssembly().GetName().Version.ToString());
			// 主要アセンブリのバージョンを表示する
			foreach (var type in new[] { typeof(Song), typeof(Helpers), typeof(PlaySongDialog) })
			{
				var assemblyName = Assembly.GetAssembly(type).GetName();
				version_items.Add(assemblyName.Name, assemblyName.Version.ToString());
			}

			var dlg = new VersionDialog()
			{
				VersionItems = version_items
			};
			dlg.ShowDialog();
		}

		private void About_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new AboutDialog()
			{
				FontSize=this.FontSize
			};
			dlg.ShowDialog();
		}

		private void Config_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new ConfigDialog()
			{
				SettingFontSize = this.FontSize,
				FontSize = this.FontSize
			};
			if (dlg.ShowDialog() == true)
			{
				// The new font size is applied only when the dialog returns true.
				this.FontSize = dlg.SettingFontSize;
			}
		}


		#endregion commandActions
	}
}
