/*
 * Keeps a quiz document's songs, players and logs as three XML sections under the document root
 * and serves them as Song, Player, Order, Log and Memo wrappers that are rebuilt from the elements
 * on every enumeration. Change events on those sections become property-change notices, and any
 * change under the logs section recomputes each player's ○/× counts and score. Song removal
 * cascades to the questions that use the song, after asking. Saving and loading pick a format by
 * file extension, where ".mtq" keeps only songs and questions, and they store song paths relative
 * to the songs root and that root relative to the file's folder, reversing this on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Text;

using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	/// <summary>
	/// Holds no copies of its data: each collection property queries Document.Root again, so
	/// results always reflect the current XML.
	/// </summary>
	public class MutusDocument : BasicMutusDocument
	{
		/// <summary>
		/// Names of the root's child sections; the static constructor adds the first three to
		/// ElementNames.
		/// </summary>
		public const string SONGS_ELEMENT = "songs";
		public const string PLAYERS_ELEMENT = "players";
		public const string LOGS_ELEMENT = "logs";
		/// <summary>
		/// Attribute on the songs section that holds the songs root in a saved file, relative to
		/// the file's folder when it lies inside it.
		/// </summary>
		public const string SONG_PATH_ATTRIBUTE = "path";

		/// <summary>
		/// One ID manager per section, each built over its section element in the constructor and
		/// initialized again in Initialize.
		/// </summary>
		private IDManager songsIDManager;
		private IDManager playerIDManager;
		private IDManager logIDManager;

		/// <summary>
		/// The section properties read Document.Root here, so the root and its songs, players and
		/// logs children must already exist before this body runs. The handlers are attached to
		/// these particular element instances.
		/// </summary>
		public MutusDocument()
		{
			songsIDManager = new IDManager(SongsElement);
			playerIDManager = new IDManager(PlayersElement);
			logIDManager = new IDManager(LogsElement, "log");

			// Maps the name "intro" to IntroQuestion.CreateFrom in creatorMethods.
			creatorMethods.Add("intro", (element) => IntroQuestion.CreateFrom(element));

			SongsElement.Changing += SongsElement_Changing;
			SongsElement.Changed += SongsElement_Changed;
			LogsElement.Changed += Logs_Changed;
			PlayersElement.Changed += PlayersElement_Changed;
		}
		/// <summary>
		/// Runs once per type, before first use, and extends the shared ElementNames list.
		/// </summary>
		static MutusDocument()
		{
			ElementNames.AddRange(new string[] { SONGS_ELEMENT, PLAYERS_ELEMENT, LOGS_ELEMENT });
		}

		/// <summary>
		/// Taken only around the insertion in AddSong(string, int?).
		/// </summary>
		private object lockAddSong=new object();

		/// <summary>
		/// Codes whose log values are summed into a player's Score in Logs_Changed. ToList gives a
		/// List, so a subclass can change it through ScoreLogCodes.
		/// </summary>
		IList<string> _scoreLogCodes = new string[] { "○", "×" }.ToList();

		/// <summary>
		/// Initializes the three ID managers, raises change notices for the collections, then lets
		/// the base class finish.
		/// </summary>
		protected override void Initialize()
		{
			songsIDManager.Initialize();
			logIDManager.Initialize();
			playerIDManager.Initialize();

			NotifyPropertyChanged("Players");
			NotifyPropertyChanged("Orders");
			NotifyPropertyChanged("Songs");

			base.Initialize();
		}

		#region 曲集合関連
		#region 曲集合の取得

		protected XElement SongsElement { get { return Document.Root.Element(SONGS_ELEMENT); } }

		public IEnumerable<Song> Songs
		{
			get
			{
				// Only direct "song" children count, and each enumeration makes new Song objects.
				return SongsElement.Elements("song").Select(s => Song.CreateFrom(s));
			}
		}

		/// <summary>
		/// LINQ to XML raises Changing and Changed on ancestors too, with the changed node as
		/// sender. During Changing, a song being removed still has SongsElement as its Parent, but
		/// by Changed it has none, so this flag carries the fact across the two events.
		/// </summary>
		bool _songElementRemovingFlag = false;
		private void SongsElement_Changing(object sender, XObjectChangeEventArgs e)
		{
			if (e.ObjectChange==XObjectChange.Remove && (sender is XElement) && 
				((XElement)sender).Parent==SongsElement)
			{
				_songElementRemovingFlag = true;
			}
		}

		private void SongsElement_Changed(object sender, XObjectChangeEventArgs e)
		{
			// Removals are only caught here: the removed element is already detached, so the
			// Parent test below cannot match it.
			if (_songElementRemovingFlag)
			{
				NotifyPropertyChanged("Songs");
				_songElementRemovingFlag = false;
			}
			if (sender is XElement)
			{
				XElement element = (XElement)sender;
				// Added or renamed songs land here. Edits inside a song have an attribute or a
				// nested element as sender and raise nothing.
				if (element.Parent == SongsElement)
				{
					NotifyPropertyChanged("Songs");
				}
			}
		}

		/// <summary>
		/// 指定したIDに対応する曲情報を返します．
		/// </summary>
		/// <param name="id">曲のID．</param>
		/// <returns>指定したIDに対応する曲情報．</returns>
		public Song GetSong(int id)
		{
			// First throws InvalidOperationException when no song has this id.
			return Songs.First(song => song.ID == id);
		}

		#endregion
		#region 曲の追加

		/// <summary>
		/// 指定したファイル名の曲を作成して追加します．
		/// </summary>
		/// <param name="fileName">曲のファイル名．</param>
		/// <param name="id">曲のID．</param>
		/// <returns>作成に成功した場合は，作成したSongオブジェクトのID．作成に失敗した場合はnull．</returns>
		/// <remarks>
		/// 指定した名前をもつ曲が既に作成されている場合はnullを返します．
		/// </remarks>
		public int? AddSong(string fileName, int? id=null)
		{
			// Duplicate file names are found by comparing lower-cased strings, so "A.mp3" and
			// "a.mp3" clash and the method returns null.
			if (Songs.Any(s => s.FileName.ToLower() == fileName.ToLower())) return null;
			XElement songElement = Song.CreateElement();
			// A given id is written as the id attribute before the element enters the tree;
			// otherwise the element keeps whatever Song.CreateElement produced.
			if (id != null)
			{
				songElement.SetAttributeValue("id", id.Value);
			}
			lock (lockAddSong)
			{
				SongsElement.Add(songElement);
			}
			// Initialize runs only after the element has been added, and the ID is read back from
			// the Song afterwards.
			Song song = Song.CreateFrom(songElement);
			song.Initialize(fileName);
			return song.ID;
		}
		public int? AddSong(Song song)
		{
			if (Songs.Any(s => s.FileName.ToLower() == song.FileName.ToLower())) return null;
			return AddSong(song.MyElement);
		}
		/// <summary>
		/// Adds the element as it is, with no duplicate check. It returns its id attribute, or null
		/// when the attribute is absent.
		/// </summary>
		public int? AddSong(XElement songElement)
		{
			SongsElement.Add(songElement);
			return (int?)songElement.Attribute("id");
		}
		/// <summary>
		/// 指定した曲を削除します．
		/// その曲を使用している問題がある場合は，確認の上でそれらの問題も削除します．
		/// </summary>
		/// <param name="song">削除するSongオブジェクト．</param>
		/// <returns>削除に成功した場合はtrue，失敗した場合はfalse．</returns>
		/// <remarks>
		/// ここで削除を行ったとしても，元の曲ファイルへの変更などは行いません．
		/// </remarks>
		public bool RemoveSong(Song song)
		{
			// The query is lazy, so each Count() runs it again. The count in the message is taken
			// before anything is removed.
			IEnumerable<Question> removed_questions = Questions.Where(q => q.SongsID.Contains(song.ID));
			if (removed_questions.Count() > 0)
			{
				string message = string.Format("{1} を使用している問題 {0}問も同時に削除されます．よろしいですか？", removed_questions.Count(), string.IsNullOrEmpty(song.Title) ? Path.GetFileName(song.FileName) : song.Title);
				// On cancel nothing has been removed yet.
				if (!Confirm(message)) return false;	// キャンセルした場合は，falseを返して処理を終了する．
				// ToArray takes a snapshot, so removing questions does not end the lazy query early.
				foreach (Question question in removed_questions.ToArray())
				{
					RemoveQuestion(question);
				}
			}
			// First throws when no element carries the song's id. Removing the element triggers
			// the Changing and Changed pair above, which raises "Songs".
			XElement song_element = SongsElement.Elements().First(elem => song.ID == (int?)elem.Attribute("id"));
			song_element.Remove();
			return true;
		}

		/// <summary>
		/// Elements are looked up before anything changes. Single throws when an id is missing or
		/// matches several elements, and ToDictionary throws on repeated ids. Automatic history is
		/// switched off so that all removals form one RemoveSongsOperationCache entry; finally
		/// switches it back on even when an exception escapes.
		/// </summary>
		public void RemoveSongs(params int[] song_ids)
		{
			Dictionary<int, XElement> song_dictionary = song_ids.ToDictionary(id => id, id => SongsElement.Elements().Single(elem => (int)elem.Attribute("id") == id));
			UseAutoSaveOperationHistory = false;
			try
			{
				List<int> result_ids = new List<int>();
				bool first_remove_flag = true;
				foreach (KeyValuePair<int, XElement> kvp in song_dictionary)
				{
					Song song = Song.CreateFrom(kvp.Value);
					var removed_questions = Questions.Where(q => q.SongsID.Contains(song.ID));
					// Only songs used by questions trigger a prompt; unused songs are removed
					// without asking.
					if (removed_questions.Count() > 0)
					{
						// Yes removes this song and asks again for the next one. No skips this
						// song, because continue inside the switch continues the foreach. YesToAll
						// stops all further prompts. Abort ends the loop but keeps the removals
						// already done.
						if (first_remove_flag)
						{
							string message = string.Format("{1} を使用している問題 {0}問も同時に削除されます．よろしいですか？", removed_questions.Count(), string.IsNullOrEmpty(song.Title) ? Path.GetFileName(song.FileName) : song.Title);
							bool abort_flag = false;
							switch (ConfirmCollectively(message))
							{
								case ConfirmCollectivelyAnswer.Yes:
									break;
								case ConfirmCollectivelyAnswer.No:	// 次の曲の処理を開始．
									continue;
								case ConfirmCollectivelyAnswer.YesToAll:
									first_remove_flag = false;
									break;
								case ConfirmCollectivelyAnswer.Abort:	// 強制終了．
									abort_flag = true;
									break;
							}
							// Leaves the foreach; songs removed before this point are still
							// recorded in the history below.
							if (abort_flag) break;
						}
						RemoveQuestions(removed_questions.ToArray());
					}
					kvp.Value.Remove();
					result_ids.Add(kvp.Key);
				}
				// Only the ids actually removed, with their detached elements, go into the history
				// entry.
				AddOperationHistory(new RemoveSongsOperationCache(this, result_ids.ToDictionary(id => id, id => song_dictionary[id])));
			}
			finally
			{
				UseAutoSaveOperationHistory = true;
			}
		}
		public void RemoveSongs(params Song[] songs)
		{
			// Distinct prevents the repeated-key exception in the id overload when the same song
			// is passed twice.
			RemoveSongs(songs.Select(s => s.ID).Distinct().ToArray());
		}

		public void ReviveSong(int id)
		{
			songsIDManager.Revive(id);
		}
		#endregion
		#region 曲のルートパスの変更

		/// <summary>
		/// Does nothing when the current SongsRoot is not absolute. Each song gets the old root
		/// before SongsRoot is overwritten; in the reverse order old and new would be equal.
		/// </summary>
		public void ChangeSongPath(string newSongPath)
		{
			if (!Path.IsPathRooted(SongsRoot)) { return; }
			if (!Path.IsPathRooted(newSongPath)) throw new ArgumentException("ChangeSongPathメソッドの引数には絶対パスを与えて下さい．", "newSongPath");

			foreach (Song song in Songs)
			{
				song.ChangeRoot(SongsRoot, newSongPath);
			}
			SongsRoot = newSongPath;
		}

		#endregion
		#endregion


		#region Logs,Orders関連
		/// <summary>
		/// Numbered questions that no order refers to yet; Except also drops duplicates.
		/// </summary>
		public IEnumerable<Question> WaitingQuestions { get { return NumberedQuestions.Except(UsedQuestions); } }

		#region ログ集合の取得
		public XElement LogsElement
		{
			get { return Document.Root.Element(LOGS_ELEMENT); }
		}

		public IEnumerable<Order> Orders
		{
			get
			{
				return LogsElement.Elements("order").Select(o => Order.CreateFrom(o));
			}
		}
		public IEnumerable<Log> Logs
		{
			// Direct logs plus the logs of every order. Union rather than Concat, so entries that
			// compare equal appear only once.
			get { return DirectLogs.Union(Orders.SelectMany(o => o.Logs, (o,l) => l)); }
		}
		/// <summary>
		/// （問題に関わらない）直接記録されたLogオブジェクトをすべて返します．
		/// </summary>
		IEnumerable<Log> DirectLogs
		{
			get
			{
				// Only "log" children directly under the logs section, which are logs added while
				// no order existed. Logs inside orders and "memo" elements are not included.
				return LogsElement.Elements("log").Select(l => Log.CreateFrom(l));
			}
		}
		public IEnumerable<Memo> Memos
		{
			// Taken from orders only; memos stored directly under the logs section do not appear.
			get { return Orders.SelectMany(o => o.Memos, (o,m) => m); }
		}
		#endregion

		/// <summary>
		/// The number of orders so far, so with three orders the next question number is 4.
		/// </summary>
		public int CurrentQuestionNo { get { return Orders.Count(); } }
		/// <summary>
		/// Last "order" element in document order, or null when there is none.
		/// </summary>
		XElement CurrentOrderElement { get { return LogsElement.Elements("order").LastOrDefault(); } }
		/// <summary>
		/// AddLog and AddMemo test this for null to decide whether an entry goes directly under the
		/// logs section.
		/// </summary>
		public Order CurrentOrder { get { return Order.CreateFrom(CurrentOrderElement); } }
		/// <summary>
		/// Sorted by ID rather than document order: for IDs 1, 2 and 3 this gives 2, and it gives
		/// null when there are fewer than two orders.
		/// </summary>
		public Order PreviousOrder { get { return Orders.OrderByDescending(o => o.ID).Skip(1).FirstOrDefault(); } }
		/// <summary>
		/// Element counterpart of PreviousOrder; the (int) cast throws if an order lacks an id.
		/// </summary>
		public XElement PreviousOrderElement { get { return LogsElement.Elements("order").OrderByDescending(o => (int)o.Attribute("id")).Skip(1).FirstOrDefault(); } }


		/// <summary>
		/// 記録されている（＝問題順の中に実際に使われている）Questionオブジェクトを返します．
		/// </summary>
		public IEnumerable<Question> UsedQuestions { get { return Questions.Where(q => Orders.Any(o => o.QuestionID == q.ID)); } }
		/// <summary>
		/// First throws if an order names a question that does not exist.
		/// </summary>
		public IEnumerable<OrderQuestion> UsedOrderQuestions { get { return Orders.Select(o => new OrderQuestion(o, Questions.First(q => q.ID == o.QuestionID))); } }
		public Question GetNextQuestion() { return GetQuestionAfter(CurrentQuestionNo); }
		/// <summary>
		/// Returns the first numbered question with No above questionNo, or null. For example,
		/// after three orders it returns question 4, or 5 if there is no 4.
		/// </summary>
		public Question GetQuestionAfter(int questionNo)
		{
			return NumberedQuestions.Where(q => q.No > questionNo).FirstOrDefault();
		}

		protected IList<string> ScoreLogCodes
		{
			get { return _scoreLogCodes; }
		}
		/// <summary>
		/// Fires for any change in the logs subtree, including logs nested in orders. Adding an
		/// order refreshes the question-progress properties, while a removal refreshes only
		/// CurrentQuestionNo.
		/// </summary>
		private void Logs_Changed(object sender, XObjectChangeEventArgs e)
		{
			switch (e.ObjectChange)
			{
				case XObjectChange.Add:
					// Additions whose sender is an attribute skip the name switch.
					if (sender is XElement)	// 直接追加されるのは稀かもしれない．
					{
						switch (((XElement)sender).Name.LocalName)
						{
							case "log":		// 〇×を追加する時など．

								break;
							case "order":	// 問題が進行した時．
								NotifyPropertyChanged("CurrentQuestionNo");
								NotifyPropertyChanged("UsedQuestions");
								NotifyPropertyChanged("UsedOrderQuestions");
								NotifyPropertyChanged("WaitingQuestions");
								NotifyPropertyChanged("Orders");
								break;
							default:
								break;
						}
					}
					break;
				case XObjectChange.Remove:
					NotifyPropertyChanged("CurrentQuestionNo");
					break;
				default:
					break;
			}
			// Logsプロパティはここで一括して処理．
			foreach (Player player in Players)
			{
				if (player != null)
				{
					// Descendants covers direct logs and logs inside orders; a log without
					// player_id matches no player. For example, ○ with value 10 and × with value
					// -5 give Maru 1, Batsu 1 and Score 5.
					IEnumerable<XElement> logs = LogsElement.Descendants("log").Where(log => (int?)log.Attribute("player_id") == player.ID);
					player.Maru = logs.Count(log => (string)log.Attribute("code") == "○");
					player.Batsu = logs.Count(log => (string)log.Attribute("code") == "×");
					player.Score = logs.Where(log => ScoreLogCodes.Contains((string)log.Attribute("code"))).Sum(log => (decimal?)log.Attribute("value")) ?? 0;
				}
			}
		}
		#region 要素追加／要素削除

		/// <summary>
		/// The first argument is one more than the order count, so 3 when two orders exist. The
		/// addition raises Logs_Changed with an "order" sender.
		/// </summary>
		public void AddOrder(int questionID)
		{
			LogsElement.Add(Order.CreateElement(CurrentQuestionNo + 1, questionID));
		}
		/// <summary>
		/// Adds the element as it is, with no renumbering.
		/// </summary>
		public void AddOrder(XElement orderElement)
		{
			LogsElement.Add(orderElement);
		}

		/// <summary>
		/// ログを現在の問題に追加します．
		/// </summary>
		/// <param name="playerID">プレイヤーのID．</param>
		/// <param name="code">ログのコード．</param>
		/// <param name="value">ログの値</param>
		/// <remarks>
		/// 詳細は，Order.AddLog(int?, string, decimal)を参照して下さい．
		/// </remarks>
		public void AddLog(int? playerID, string code, decimal value)
		{
			// With no order yet, the log goes directly under the logs section; otherwise it goes
			// into the last order. CurrentOrder is rebuilt on each access.
			if (CurrentOrder == null)
			{
				AddLog(Log.CreateElement(playerID, code, value));
			}
			else
			{
				CurrentOrder.AddLog(playerID, code, value);
			}
		}
		/// <summary>
		/// プレイヤーを特定しないでログを現在の問題に追加します．
		/// </summary>
		/// <param name="code">ログのコード．</param>
		/// <param name="value">ログの値</param>
		/// <remarks>
		/// 詳細は，Order.AddLog(int?, string, decimal)を参照して下さい．
		/// </remarks>
		public void AddLog(string code, decimal value)
		{
			AddLog(null, code, value);
		}
		#endregion

		#endregion
		#region Logのみの関連

		/// <summary>
		/// 決まった問題に属さないログを追加します．
		/// </summary>
		void AddLog(XElement logElement)
		{
			// Also used by Load3 for memo elements.
			LogsElement.Add(logElement);
		}

		public void AddMemo(string code, string value, int? playerID=null)
		{
			if (CurrentOrder == null)
			{
				LogsElement.Add(Memo.CreateElement(code, value, playerID));
			}
			else
			{
				CurrentOrder.AddMemo(code, value, playerID);
			}
		}

		/// <summary>
		/// With fewer than two orders PreviousOrder is null and this call throws.
		/// </summary>
		public void AddLogToPreviousQuestion(int? playerID, string code, decimal value)
		{
			PreviousOrder.AddLog(playerID, code, value);
		}
		public void AddLogToPreviousQuestion(string code, decimal value)
		{
			AddLogToPreviousQuestion(null, code, value);
		}
		#endregion
		#region プレイヤー集合関連
		#region プレイヤー集合の取得

		public XElement PlayersElement { get { return Document.Root.Element(PLAYERS_ELEMENT); } }

		/// <summary>
		/// Takes every child element, whatever its name, unlike Songs.
		/// </summary>
		public IEnumerable<Player> Players { get { return PlayersElement.Elements().Select(p => Player.CreateFrom(p)); } }

		/// <summary>
		/// Runs for any change anywhere in the players subtree.
		/// </summary>
		private void PlayersElement_Changed(object sender, XObjectChangeEventArgs e)
		{
			NotifyPropertyChanged("Players");
		}


		/// <summary>
		/// 指定したIDに対応するプレイヤー情報を返します．
		/// </summary>
		/// <param name="id">プレイヤーのID．</param>
		/// <returns>指定したIDに対応するプレイヤー情報．</returns>
		public Player GetPlayer(int id) { return Players.First(player => player.ID == id); }

		/// <summary>
		/// Returns the first player with the key, or null.
		/// </summary>
		public Player FindPlayerByKey(char key)
		{
			return Players.FirstOrDefault(player => player.Key == key);
		}

		#endregion
		#region プレイヤーの追加

		public Player AddPlayer(string name)
		{
			XElement element = Player.CreateElement(name);
			PlayersElement.Add(element);
			return Player.CreateFrom(element);
		}
		public Player AddPlayer(XElement playerElement)
		{
			PlayersElement.Add(playerElement);
			return Player.CreateFrom(playerElement);
		}
		#endregion
		#endregion
		#region データの出力（テキスト）

		public void OutputSongsList(Stream destination)
		{
			OutputSongsList(destination, Encoding.UTF8);
		}
		public void OutputSongsList(Stream destination, Encoding encoding)
		{
			// Writes one line per song, title and artist separated by a tab. Disposing the writer
			// also closes destination.
			using (StreamWriter sw = new StreamWriter(destination, encoding))
			{
				foreach (Song song in Songs)
				{
					sw.Write(song.Title);
					sw.Write("\t");
					sw.WriteLine(song.Artist);
				}
			}
		}

		public void OutputQuestionsList(Stream destination)
		{
			OutputQuestionsList(destination, Encoding.UTF8);
		}
		public void OutputQuestionsList(Stream destination, Encoding encoding)
		{
			using (StreamWriter sw = new StreamWriter(destination, encoding))
			{
				// Numbered questions first, then unnumbered ones; Union drops duplicates.
				foreach (Question question in NumberedQuestions.Union(UnnumberedQuestions))
				{
					sw.WriteLine(OutputQuestion(question));
				}
			}
		}

		/// <summary>
		/// Produces, for example, "3. [intro]Title／Artist", "--. [normal]Answer (Query)" for an
		/// unnumbered question, or "--. [???]" for any other type.
		/// </summary>
		public string OutputQuestion(Question question)
		{
			if (question is IntroQuestion)
			{
				Song song = ((IntroQuestion)question).Song;
				return string.Format("{0}. [{1}]{2}／{3}", question.No.HasValue ? question.No.ToString() : "--", "intro", song.Title, song.Artist);
			}
			if (question is NormalQuestion)
			{
				NormalQuestion normalQuestion = (NormalQuestion)question;
				return string.Format("{0}. [{1}]{2} ({3})", question.No.HasValue ? question.No.ToString() : "--", "normal", normalQuestion.Answer, normalQuestion.Query);
			}
			else
			{
				return string.Format("{0}. [???]", (question.No.HasValue ? question.No.ToString() : "--"));
			}

		}
		#endregion	データの出力

		#region マイフォーマットのファイル入出力

		/// <summary>
		/// When true, saving to ".mtq" skips the confirmation prompt.
		/// </summary>
		bool _understandMtq = false;
		public bool UnderstandMtq
		{
			get { return _understandMtq; }
			set { _understandMtq = value; }
		}

		/// <summary>
		/// The path rewriting below works on a copy: the whole Document for ".mtu", or a new root
		/// with copies of only songs and questions for ".mtq". The live document keeps its absolute
		/// paths. Returns false only when the ".mtq" prompt is declined.
		/// </summary>
		protected override bool SaveDocument(string fileName)
		{
			IOMode mode = IOMode.Mtu;
			if (Path.GetExtension(fileName).ToLower() == ".mtq")
			{
				if (UnderstandMtq || Confirm("問題情報と曲情報以外は保存されません．それでもいいですか？"))
				{
					mode= IOMode.Mtq;
				}
				else
				{
					return false;	// 保存をキャンセルする．
				}
			}

			XDocument saved = null;
			switch (mode)
			{
				case IOMode.Mtu:
					saved = new XDocument(Document);
					saved.Root.SetAttributeValue("version", "3.0");
					break;
				case IOMode.Mtq:
					saved = new XDocument(new XElement(ROOT_ELEMENT, new XAttribute("version", "3.0")));
					saved.Root.Add(new XElement(SongsElement), new XElement(QuestionsElement));
					break;
			}
			// ファイル名を書き込む．
			foreach (XElement element in saved.Root.Element(SONGS_ELEMENT).Elements("song"))
			{
				string song_file_name = Song.GetFileNameElementValue(element);
				// Song paths under SongsRoot are stored relative to it, for example root C:\m and
				// file C:\m\a\b.mp3 give a\b.mp3; a file in C:\m2 stays as it is.
				if (song_file_name.StartsWith(SongsRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
				{
					// Substring followed by TrimStart handles a root given with or without a
					// trailing separator.
					Song.SetFileNameElement(element, song_file_name.Substring(SongsRoot.Length).TrimStart(Path.DirectorySeparatorChar));
				}
			}
			string songs_root = SongsRoot;
			string document_directory = Path.GetDirectoryName(fileName);
			// The songs root is stored relative to the file's folder when it is or lies inside it;
			// an empty result drops the attribute, meaning the document's folder.
			if ((SongsRoot + Path.DirectorySeparatorChar).StartsWith(document_directory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
			{
				// For example, file C:\d\x.mtu with SongsRoot C:\d\songs gives "songs", and
				// SongsRoot C:\d gives an empty string.
				songs_root = SongsRoot.Substring(document_directory.Length).TrimStart(Path.DirectorySeparatorChar);
			}
			saved.Root.Element(SONGS_ELEMENT).SetAttributeValue(SONG_PATH_ATTRIBUTE, string.IsNullOrEmpty(songs_root) ? null : songs_root);

			using (XmlWriter writer = XmlWriter.Create(fileName, WriterSettings))
			{
				saved.Save(writer);
			}

			return true;
		}

		protected override bool LoadDocument(string fileName)
		{
			// XML parse errors become DocumentFormatException; the reader is disposed either way.
			IOMode mode = Path.GetExtension(fileName).ToLower() == ".mtq" ? IOMode.Mtq : IOMode.Mtu;
			using (XmlReader reader = XmlReader.Create(fileName))
			{
                try
                {
                    return Load(reader, mode);
                }
                catch (XmlException ex)
                {
					throw new DocumentFormatException(ex.Message, ex);
				}
					
            }
		}

		protected override bool Load(XmlReader reader)
		{
			return Load(reader, IOMode.Mtu);
		}

		/// <summary>
		/// Compares the root's version attribute as a decimal. A missing version gives null and
		/// takes the unsupported-version prompt; on yes the source is read as 3.0 and Converted is
		/// set.
		/// </summary>
		protected bool Load(XmlReader reader, IOMode mode)
		{
			XElement source = XElement.Load(reader);

			decimal? version = (decimal?)source.Attribute("version");
			if (version == new decimal(2.21))
			{
				Load2_21(source);
			}
			else if (version == new decimal(3.0))
			{
				Load3(source, mode);
			}
			else
			{
				if (Confirm("未対応のバージョンです．読み込みに成功するかもしれませんが，その場合も一旦上書き保存することを推奨します．読み込みを続行しますか？"))
				{
					Load3(source, mode);
					Converted = true;
				}
				else
				{
					return false;
				}
			}

			NotifyPropertyChanged("QuestionCategories");

			// Paths are resolved only when the reader knows its location. For example, file
			// C:\d\x.mtu with path "songs" and song "a\b.mp3" gives C:\d\songs\a\b.mp3, the
			// reverse of SaveDocument.
			if (reader.BaseURI != string.Empty)
			{
				string songsPath = (string)SongsElement.Attribute(SONG_PATH_ATTRIBUTE);
				if (string.IsNullOrEmpty(songsPath) || !Path.IsPathRooted(songsPath))
				{
					System.Uri documentUri = new Uri(reader.BaseURI);
					string documentDirectory = Path.GetDirectoryName(documentUri.LocalPath);
					songsPath = string.IsNullOrEmpty(songsPath) ? documentDirectory : Path.Combine(documentDirectory, songsPath);

				}
				foreach (XElement element in SongsElement.Elements("song"))
				{
					string songFilePath = Song.GetFileNameElementValue(element);
					if (!Path.IsPathRooted(songFilePath))
					{
						Song.SetFileNameElement(element, Path.Combine(songsPath, songFilePath));
					}
				}
				SongsRoot = songsPath;
			}

			return true;
		}

		/// <summary>
		/// 旧バージョン(HyperMutus.NET 2.21)のファイルを読み込みます．
		/// </summary>
		/// <param name="source"></param>
        protected virtual void Load2_21(XElement source)
		{
			XElement songCollection = source.Element(SONGS_ELEMENT);
			string currentDirectory = (string)songCollection.Attribute("current_directory");
			// ファイル名の付け替え
			foreach (XElement category in songCollection.Elements("category"))
			{
				foreach (XElement song in category.Elements("song"))
				{
					XElement filenameElement = song.Element("filename");
					// Without current_directory, the old file name is kept as it is.
					song.Add(new XElement("file_name", Path.Combine(currentDirectory??string.Empty, filenameElement.Value)));
					filenameElement.Remove();

					// サビ位置を付け替え
					XAttribute sabiPosAttribute = song.Attribute("sabipos");
					decimal? sabiPos = (decimal?)sabiPosAttribute;
					// A zero or negative sabipos is dropped rather than carried over.
					if (sabiPos.HasValue && sabiPos.Value > 0)
					{
						song.Add(new XAttribute("sabi_pos", sabiPos.Value));
					}
					if (sabiPosAttribute != null) sabiPosAttribute.Remove();

					// 古い属性の削除
					XAttribute attr = song.Attribute("playpos");
					if (attr != null) attr.Remove();
					attr = song.Attribute("stoppos");
					if (attr != null) attr.Remove();
					attr = song.Attribute("no");
					if (attr != null) attr.Remove();

					// 移動
					SongsElement.Add(song);
				}

				
			}
		}

		/// <summary>
		/// ".mtq" skips players and logs, which otherwise must be present or the Element calls
		/// yield null and throw. Songs go through AddSong(XElement), so duplicate file names are
		/// not checked. A missing path attribute is null, and Add ignores it.
		/// </summary>
		protected virtual void Load3(XElement source, IOMode mode)
		{
			if (mode != IOMode.Mtq)
			{
				// Player要素の取り込み
				foreach (XElement player in source.Element(PLAYERS_ELEMENT).Elements("player"))
				{
					AddPlayer(player);
				}
			}

			// サブツリーの取り込み
			SongsElement.Add(source.Element(SONGS_ELEMENT).Attribute(SONG_PATH_ATTRIBUTE));
			foreach (XElement song in source.Element(SONGS_ELEMENT).Elements("song"))
			{
				AddSong(song);
			}

			// 各問題のログを取り込む．
			if (mode != IOMode.Mtq)
			{
				XElement logs = source.Element(LOGS_ELEMENT);
				// Direct logs and memos both go under the logs section before any orders.
				foreach (XElement log in logs.Elements("log").Union(logs.Elements("memo")))
				{
					AddLog(log);
				}
				foreach (XElement order in source.Element(LOGS_ELEMENT).Elements("order"))	//問題順記録を取り込む．
				{
					AddOrder(order);
				}
			}
			// 問題本体を取り込む．
			foreach (XElement question in source.Element(QUESTIONS_ELEMENT).Elements())
			{
				AddQuestion(question);
			}

		}
		[Obsolete("Load3メソッドを使用して下さい．")]
		protected virtual void Load2_8(XElement source, IOMode mode)
		{
			Load3(source, mode);
		}

		/// <summary>
		/// 問題順で不正な点はないか調査します．
		/// </summary>
		public virtual IEnumerable<Infraction> FindInfractions()
		{
			// Returns null rather than an empty sequence, so callers must check for it.
			return null;
		}
		#endregion


	}
}
