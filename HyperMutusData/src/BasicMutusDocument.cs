/*
 * Keeps quiz questions as child elements of a "questions" element inside an XDocument rooted at
 * "mutus", and exposes question lists as LINQ queries rebuilt from those elements on every
 * enumeration. Subclasses register creator and conversion delegates keyed by element local name,
 * which CreateQuestion and AddQuestion consult. The Changing and Changed handlers on the questions
 * element work as a pair: Changing records a question's old "no" value and category, or flags a
 * question removal, and Changed then renumbers the other numbered questions in that category,
 * records operation history and raises events. SlideQuestionsNo turns that handling off while it
 * edits numbers, so its own edits are not renumbered again. Clone round-trips the XML through
 * memory into a subclass's Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;

using Branetor.Wpf.Document;


namespace HyperMutus.Data
{
	/// <summary>
	/// ちょっと機能の制限されたMutusDocumentです。
	/// </summary>
	public abstract class BasicMutusDocument : Branetor.Wpf.Document.XmlDocument
	{
		/// <summary>
		/// 問題要素の名前を取得します。
		/// </summary>
		public const string QUESTIONS_ELEMENT = "questions";


		/// <summary>
		/// 新しいインスタンスを初期化します。
		/// </summary>
		public BasicMutusDocument()
			: base(new XDocument(XNamespace.None,
				new XElement(ROOT_ELEMENT,
					from name in ElementNames select new XElement(name))))
		{
			// QuestionsElement is looked up by name on Document.Root, so this works only because
			// the base constructor's document already holds an empty child for every name in
			// ElementNames, including "questions".
			questionIDManager = new IDManager(QuestionsElement);
			//問題番号の整理。

			AcceptAllQuestionTypes = true;

			// The Changing and Changed handlers are attached to this particular questions element,
			// which is why Initialize empties that element instead of replacing it.
			this.PropertyChanged += new PropertyChangedEventHandler(MutusDocument_PropertyChanged);
			QuestionsElement.Changed += new EventHandler<XObjectChangeEventArgs>(Questions_Changed);
			QuestionsElement.Changing += new EventHandler<XObjectChangeEventArgs>(QuestionsElement_Changing);
		}


		/// <summary>
		/// The constructor reads this name when building the root element.
		/// </summary>
		protected static string ROOT_ELEMENT = "mutus";

		private IDManager questionIDManager;

		/// <summary>
		/// The static constructor fills this list before any instance exists, so every new document
		/// gets one empty child per name; subclasses may add names.
		/// </summary>
		protected static List<string> ElementNames = new List<string>();

		static BasicMutusDocument()
		{
			ElementNames.AddRange(new[]{
				QUESTIONS_ELEMENT,
			});
		}

		/// <summary>
		/// 指定したリーダーからドキュメントを読み込みます。
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		protected abstract bool Load(XmlReader reader);


		/// <summary>
		/// 開始・終了に関係しない要素に対応するオブジェクトを生成するメソッドを格納するプロパティです。
		/// </summary>
		protected Dictionary<string, Func<XElement, Question>> creatorMethods
			= new Dictionary<string, Func<XElement, Question>>();

		/// <summary>
		/// 任意の要素に対して、それを現在必要としている別の要素に置き換える変換メソッドを格納するプロパティです。
		/// </summary>
		/// <remarks>
		/// 格納されているオブジェクトは、対応する要素（を抽象化したオブジェクト）を元に、適切な要素を返します。本当に「変換」しているだけで、何らかの処理が行われる訳ではありません。</remarks>
		protected Dictionary<string, Func<XElement, XElement>> conversionMethods
			= new Dictionary<string, Func<XElement, XElement>>();

		/// <summary>
		/// 問題リストを初期化するのに必要な操作を行います。
		/// </summary>
		protected override void Initialize()
		{
			// Marks the root with version "3.0".
			Document.Root.SetAttributeValue("version", "3.0");
			// ToList takes a snapshot, since removing from the live Elements() sequence would end
			// the loop early.
			foreach (XElement element in Document.Root.Elements().ToList())
			{
				// Listed elements are kept but emptied of children and attributes, and all others
				// are deleted. Keeping the questions element preserves the event subscriptions
				// made in the constructor.
				if (ElementNames.Contains(element.Name.LocalName))
				{
					element.RemoveAll();
				}
				else
				{
					element.Remove();
				}
			}
			// The setter turns null into an empty string and raises SongsRoot only if the old root
			// was not already empty.
			SongsRoot = null;

			// History is cleared after the content is removed, so the reset document starts with
			// no operations recorded.
			ClearOperationHistory();

			// These views are computed and never stored, so bindings on them must be told
			// explicitly to re-read.
			NotifyPropertyChanged("UsedQuestions");
			NotifyPropertyChanged("UsedOrderQuestions");
			NotifyPropertyChanged("Questions");
			NotifyPropertyChanged("QuestionCategories");

			base.Initialize();
		}


		/// <summary>
		/// マトゥードキュメントのプロパティが変更された時に呼ばれるハンドラです。
		/// </summary>
		/// <remarks>
		/// 各保持データに対応する PropertyChanged イベントを発生させます。
		/// </remarks>
		void MutusDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//プロパティの変更を捉えて、必要なデータのPropertyChangedイベントを発生させる。
			switch (e.PropertyName)
			{
				// A change in the operation count is passed on as IsModified, so bindings on
				// IsModified refresh whenever an operation is recorded or cleared.
				case "OperationCount":
					NotifyPropertyChanged("IsModified");
					break;
			}
		}

		/// <summary>
		/// 問題リストのルート要素です。
		/// </summary>
		public XElement QuestionsElement { get { return Document.Root.Element(QUESTIONS_ELEMENT); } }

		/// <summary>
		/// 問題リストにフィルタ処理がされた問題の列挙を返すプロパティです。
		/// </summary>
		public IEnumerable<Question> Questions
		{
			get
			{
				// Lazy: each enumeration calls CreateQuestion again for every current element, so
				// two enumerations yield different Question objects for the same element, and
				// every view below repeats that work.
				return
					QuestionsElement.Elements()
					.Select(q => CreateQuestion(q));
			}
		}

		/// <summary>
		/// 全ての種類の問題を許可するかどうかを設定するプロパティです。
		/// </summary>
		protected bool AcceptAllQuestionTypes { get; set; }

		/// <summary>
		/// T型の問題を昇順に列挙します。（仮番号付）
		/// </summary>
		/// <typeparam name="T">選択する問題の型</typeparam>
		/// <returns></returns>
		protected IEnumerable<T> GetQuestions<T>() where T : Question
		{
			// Keeps only questions whose runtime type is T, which is the same as OfType<T>.
			return Questions. Where(q => q is T).Select(q => (T)q);
		}

		#region 問題リスト（MutusDocument）との関わりで必要になるメソッドなど

		/// <summary>
		/// 要素に対応する問題を生成します。
		/// </summary>
		/// <param name="questionElement"></param>
		/// <returns></returns>
		public Question CreateQuestion(XElement questionElement)
		{
			Func<XElement, Question> method;
			// A creator registered for the element's local name takes precedence. For example, a
			// creator registered under "question" would receive every element added by
			// AddQuestion(string). Unregistered names go to Question.CreateFrom.
			if (creatorMethods.TryGetValue(questionElement.Name.LocalName, out method))
			{
				//専用メソッドが登録されていればそちらを用いる。
				return method(questionElement);
			}
			return Question.CreateFrom(questionElement);
		}

		/// <summary>
		/// 問題リストの問題で、仮番号の付いているもの。
		/// </summary>
		public IEnumerable<Question> NumberedQuestions
		{
			get
			{
				// Questions without a number are skipped, and the rest are sorted ascending by
				// number.
				return from question in Questions
					   where question.No.HasValue
					   orderby question.No.Value
					   select question;
			}
		}

		/// <summary>
		/// 問題リストの問題で、仮番号の付いていないもの。
		/// </summary>
		public IEnumerable<Question> UnnumberedQuestions
		{
			get
			{
				return from question in Questions
						where !question.No.HasValue
					   select question;
			}
		}


		/// <summary>
		/// 指定したIDの問題を返します。
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public Question GetQuestion(int id)
		{
			// Single throws when no question or more than one question has this ID, so IDs must be
			// unique among question elements.
			return Questions.Single(q => q.ID == id);
		}

		/// <summary>
		/// 問題リスト中でまだカテゴライズされていない問題を返します。
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Question> UncategorizedQuestions
		{
			get
			{
				// Only a null category counts as uncategorized here, while QuestionCategories also
				// leaves out empty strings.
				return from q in Questions
					   where q.Category == null
					   select q;
			}
		}

		/// <summary>
		/// 指定されたカテゴリに含まれる、番号付きの問題を、仮番号順に返します。
		/// </summary>
		/// <param name="category">問題を選択するカテゴリの名称。</param>
		/// <returns>listNoが設定されており、categoryNameで指定したカテゴリに属している曲。</returns>
		public IEnumerable<Question> SelectNumberedQuestionsIn(string category)
		{
			// Filters the already sorted NumberedQuestions, so the result stays in number order. A
			// null category selects the uncategorized numbered questions.
			return from q in NumberedQuestions
				   where q.Category == category
				   select q;
		}

		/// <summary>
		/// Same filter without the number condition, in document order.
		/// </summary>
		public IEnumerable<Question> SelectQuestionsIn(string category)
		{
			return from q in Questions
				   where q.Category == category
				   select q;
		}

		/// <summary>
		/// 問題リストの問題で使用されているカテゴリの一覧を取得します。
		/// </summary>
		public IEnumerable<string> QuestionCategories
		{
			get
			{
				// Distinct runs before null and empty categories are filtered out, so each
				// remaining category appears once.
				return (from q in Questions
						select q.Category).Distinct().Where(category => !string.IsNullOrEmpty(category));
			}
		}

		#endregion


		#region QuestionsElementに対するイベントハンドラ

		//仮想カテゴリ番号の変更に関わるイベントに対する処理を記述するのに使用。
		private NoChangingCache _noChangingCache = null;

		/// <summary>
		/// Question要素が削除されるときを検知するためのフラグです。
		/// </summary>
		bool _questionElementRemovingFlag = false;

		/// <summary>
		/// 問題リスト要素（および子孫）が changing 状態に遷移した際に呼ばれるハンドラです。
		/// </summary>
		private void QuestionsElement_Changing(object sender, XObjectChangeEventArgs e)
		{
			// While SlideQuestionsNo is running, its own "no" edits must neither overwrite the
			// cache nor set the removal flag.
			if (!_raise_Questions_Changed)
			{
				//Changedイベントが発生しない時にこのハンドラが呼び出されていたら無視して良い。
				return;
			}

			//まず、仮想カテゴリ番号の変更（属性の置き換え操作）を検知する。
			XAttribute xa = sender as XAttribute;
			if (xa != null)
			{
				switch (xa.Name.LocalName)
				{
					// An added attribute has no previous value, so nothing is cached. Changed
					// takes a missing cache to mean a number was newly assigned.
					case "no":
						if (e.ObjectChange != XObjectChange.Add)
						{
							// The element and category are captured now because, once an attribute
							// is removed, its Parent is null in the Changed handler.
							_noChangingCache = new NoChangingCache(xa.Parent, (int?)xa, Question.GetCategory(xa.Parent));
						}
						break;
				}
			}

			//質問要素の削除を検知する。
			if (e.ObjectChange == XObjectChange.Remove && sender is XElement &&
				((XElement)sender).Parent == QuestionsElement)
			{
				//検知したら、フラグを立てておく。
				_questionElementRemovingFlag = true;
			}
		}

		/// <summary>
		/// このドキュメントの関する仮番号の範囲を指定するために、指定した仮番号より大きい（あるいは小さい）ものを全てずらすメソッドのフラグです。
		/// </summary>
		private bool _raise_Questions_Changed = true;


		/// <summary>
		/// 問題リスト要素（および子孫）が changed 状態に遷移した際に呼ばれるハンドラです。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Questions_Changed(object sender, XObjectChangeEventArgs e)
		{
			if (!_raise_Questions_Changed)
			{
				return;
			}

			//質問の削除
			//（ちなみに入れ替えは ObjectChnage.Value として感知される。
			if (_questionElementRemovingFlag)
			{
				//質問要素の削除を検知する場合。
				//一応、削除される質問のnoの属性を読んでおく。
				XAttribute no_attr = ((XElement)sender).Attribute("no");
				// A detached element keeps its attributes, so its old number and category can
				// still be read here.
				string current_category = Question.GetCategory((XElement)sender);
				if (no_attr != null)
				{
					int no = (int)no_attr;
					// Closes the gap. For example, removing the question numbered 2 from a
					// category numbered 1,2,3,4 turns 3 into 2 and 4 into 3.
					SlideQuestionsNo(SelectNumberedQuestionsIn(current_category).Where(q => q.No > no),
						DirectionSlidingNo.Decrement);
				}
				QuestionRemoved(this, new QuestionEventArgs() { QuestionElement = (XElement)sender });
				// The same Changed call then falls through to the non-attribute branch, where the
				// Remove case refreshes the numbered and unnumbered lists.
				_questionElementRemovingFlag = false;
				//以降、Changedイベントは呼ばれないことに注意！
			}

			if (sender is XAttribute)
			{
				//番号・カテゴリへの変更を検知する場合。
				XAttribute xa = (XAttribute)sender;
				switch (xa.Name.LocalName)
				{
					case "no":
						{
							// For a Remove, the attribute still holds its old value; for a value
							// change, it holds the new one.
							int new_no = (int)xa;
							if (_noChangingCache != null)
							{
								string category = _noChangingCache.Category;
								var questions_in_category = SelectNumberedQuestionsIn(category);
								// The number was taken away, so the history records the old number
								// changing to null and higher numbers in the category each drop by
								// one.
								if (e.ObjectChange == XObjectChange.Remove)
								{
									//変更よりも大きい仮番号を持つ曲を、-1ずつ。
									UseAutoSaveOperationHistory = false;
									// The cached element is used because the removed attribute no
									// longer has a parent.
									AddOperationHistory(new ChangeNoOperationCache(
										new Question(_noChangingCache.QuestionElement),
										_noChangingCache.PreviousNo, null));

									SlideQuestionsNo(questions_in_category.Where(q => q.No > _noChangingCache.PreviousNo),
										DirectionSlidingNo.Decrement);

									QuestionNumberChanged(this, new NoChangedEventArgs()
									{
										CategoryName = category,
										ChangeType = NoChangeType.Remove
									});
								}
								else
								{
									// A replaced attribute is still attached, so its element's ID
									// can be read.
									int my_id = PrimitiveItem.GetID(xa.Parent);

									UseAutoSaveOperationHistory = false;
									AddOperationHistory(new ChangeNoOperationCache(
										GetQuestion(my_id),
										_noChangingCache.PreviousNo, new_no));

									// Example of moving up from 2 to 5: the other questions
									// numbered 3, 4 and 5 become 2, 3 and 4. Moving down from 5 to
									// 2 raises 2, 3 and 4 to 3, 4 and 5. The moved question is
									// excluded because it already holds new_no.
									if (new_no > _noChangingCache.PreviousNo)
									{
										//変更前の仮番号以上で、new_id以下の番号の曲を、-1されます。
										SlideQuestionsNo(questions_in_category.
											Where(q => q.No > _noChangingCache.PreviousNo && q.No <= new_no && q.ID != my_id),
											DirectionSlidingNo.Decrement);
									}
									else
									{
										//new_id以上で、変更前の番号以下の番号の曲を、+1されます。
										SlideQuestionsNo(questions_in_category.
											Where(q => q.No >= new_no && q.No < _noChangingCache.PreviousNo && q.ID != my_id),
											DirectionSlidingNo.Increment);
									}

									QuestionNumberChanged(this, new NoChangedEventArgs()
									{
										CategoryName = category,
										ChangeType = NoChangeType.Change
									});
								}
								// Clearing the cache ensures a later attribute Add, which caches
								// nothing, reaches the branch for a newly assigned number.
								_noChangingCache = null;
								NotifyPropertyChanged("NumberedQuestions");
								//曲数が変動しないと即座には実行されないと思われるプロパティ。
								switch (e.ObjectChange)
								{
									// The set of unnumbered questions changes only when a number
									// appears or disappears, not when one is replaced.
									case XObjectChange.Add:
									case XObjectChange.Remove:
										NotifyPropertyChanged("UnnumberedQuestions");
										break;
								}
							}
							else
							{
								//仮番号の変更によるカテゴリの削除が回避された時
								int my_id = PrimitiveItem.GetID(xa.Parent);

								UseAutoSaveOperationHistory = false;
								AddOperationHistory(new ChangeNoOperationCache(
									GetQuestion(my_id),
									null, new_no));

								// With no cache, the category is read directly from the element.
								var questions_in_category = SelectNumberedQuestionsIn(Question.GetCategory(xa.Parent));

								SlideQuestionsNo(questions_in_category.
											Where(q => q.No >= new_no && q.ID != my_id),
											DirectionSlidingNo.Increment);

								QuestionNumberChanged(this, new NoChangedEventArgs()
								{
									CategoryName = Question.GetCategory(xa.Parent),
									ChangeType = NoChangeType.Add
								});
								NotifyPropertyChanged("NumberedQuestions");
								NotifyPropertyChanged("UnnumberedQuestions");
							}
							break;
						}
					case "category":
						// Only the category list is refreshed; numbers in the old or new category
						// are not adjusted here.
						NotifyPropertyChanged("QuestionCategories");
						break;
				}
			}
			else
			{
				switch (e.ObjectChange)
				{
					case XObjectChange.Add:
						// Only direct children of the questions element count as added questions;
						// content added inside a question raises no events.
						if (sender is XElement && ((XElement)sender).Parent == QuestionsElement)
						{
							QuestionAdded(this, new QuestionEventArgs() { QuestionElement = (XElement)sender });
							NotifyPropertyChanged("Questions");
							NotifyPropertyChanged("NumberedQuestions");
							NotifyPropertyChanged("UnnumberedQuestions");
							NotifyPropertyChanged("UsedQuestions");
							NotifyPropertyChanged("UsedOrderQuestions");
							NotifyPropertyChanged("WaitingQuestions");
						}
						break;
					case XObjectChange.Remove:
						// Every non-attribute removal ends here, including a question removal
						// already handled above.
						NotifyPropertyChanged("NumberedQuestions");
						NotifyPropertyChanged("UnnumberedQuestions");
						break;
				}
			}
		}

		/// <summary>
		/// 問題リストに仮番号の変更が加えられた際に発生するイベントです。
		/// </summary>
		public event EventHandler<NoChangedEventArgs> QuestionNumberChanged = (e, l) => { };
		/// <summary>
		/// 問題を追加した際に発生するイベントです。
		/// </summary>
		public event EventHandler<QuestionEventArgs> QuestionAdded=(e,l)=>{};
		/// <summary>
		/// 問題を削除した際に発生するイベントです。
		/// </summary>
		public event EventHandler<QuestionEventArgs> QuestionRemoved = (e, l) => { };

		/// <summary>
		/// 仮想カテゴリ番号の変更情報を保持するメンバです。
		/// </summary>
		private class NoChangingCache
		{
			/// <summary>
			/// Kept separately because the attribute may be detached by the time Changed runs.
			/// </summary>
			public readonly XElement QuestionElement;
			readonly int? previousNo;
			readonly string category;

			public int? PreviousNo
			{
				get { return previousNo; }
			}

			public string Category
			{
				get { return category; }
			}


			public NoChangingCache(XElement question_element, int? no, string category)
			{
				QuestionElement = question_element;
				this.previousNo = no;
				this.category = category;
			}
		}

		/// <summary>
		/// 仮想カテゴリ番号の変更履歴の、増加・減少・変更を指定するのに用います。
		/// </summary>
		public enum NoChangeType
		{
			/// <summary>
			/// Add when a question receives a number, Remove when it loses one, Change when its
			/// number is replaced.
			/// </summary>
			Add, Remove, Change
		}

		/// <summary>
		/// 仮想カテゴリ番号の変更に使用されるイベントにつき、そのイベント引数です。
		/// </summary>
		public class NoChangedEventArgs : EventArgs
		{
			/// <summary>
			/// Category read when the change happened; it may be null.
			/// </summary>
			public string CategoryName { get; set; }
			public NoChangeType ChangeType { get; set; }
		}

		/// <summary>
		/// 各種問題の操作に使用されるイベントにつき、それらのイベント引数です。
		/// </summary>
		public class QuestionEventArgs : EventArgs
		{
			/// <summary>
			/// For removals, this element has already been detached from the questions element.
			/// </summary>
			public XElement QuestionElement { get; set; }
		}
		#endregion

		/// <summary>
		/// 問題の仮番号を併せてずらす際の方向を指定するのに使用します。
		/// </summary>
		protected enum DirectionSlidingNo
		{
			/// <summary>
			/// Each question's number is changed by exactly one.
			/// </summary>
			Increment, Decrement
		}

		/// <summary>
		/// 問題の仮番号を併せてずらします。
		/// </summary>
		/// <param name="questions"></param>
		/// <param name="direction"></param>
		protected void SlideQuestionsNo(IEnumerable<Question> questions, DirectionSlidingNo direction)
		{
			//まずイベントの呼び出しを抑止する。
			_raise_Questions_Changed = false;
			// The finally block turns handling back on even if a number setter throws; otherwise
			// every later change would be ignored.
			try
			{
				Action<Question> method = null;
				switch (direction)
				{
					case DirectionSlidingNo.Increment:
						method = question => question.No += 1;
						break;

					case DirectionSlidingNo.Decrement:
						method = question => question.No -= 1;
						break;
				}

				foreach (Question question in questions)
				{
					method(question);
				}
			}
			finally
			{
				_raise_Questions_Changed = true;
			}
		}

		#region 問題要素（子孫含む）の追加・削除関係

		/// <summary>
		/// 指定した文字列を問題として追加します。
		/// </summary>
		/// <param name="answer">問題として追加する文字列を指定します。</param>
		/// <remarks>
		/// とあるパーサのテスト目的で作成されたメソッドです。</remarks>
		public void AddQuestion(string answer)
		{
			// Takes the AcceptAllQuestionTypes path, and the Changed handler then raises
			// QuestionAdded.
			QuestionsElement.Add(
				new XElement("question", new XElement("answer", answer)));
		}

		/// <summary>
		/// 問題要素を追加します。
		/// </summary>
		/// <param name="questionElement">追加する問題要素を指定します。要素名は各ドキュメントの仕様に従う必要があります。</param>
		protected void AddQuestion(XElement questionElement)
		{
			// The constructor sets this to true, so unless a subclass clears it, every element is
			// added unchanged.
			if (AcceptAllQuestionTypes)
			{
				QuestionsElement.Add(questionElement);
				return;
			}

			string element_name = questionElement.Name.LocalName;
			if (creatorMethods.Keys.Contains(element_name))
			{
				QuestionsElement.Add(questionElement);
				return;
			}
			if (conversionMethods.Keys.Contains(element_name))
			{
				// Once one conversion has been accepted and Converted is set, later conversions
				// run without asking Confirm again.
				if (Converted || Confirm(string.Format(
					"問題タイプ {0} を，このドキュメントに対応させるために変換を行います．よろしいですか？", element_name)))
				{
					QuestionsElement.Add(conversionMethods[element_name](questionElement));
					Converted = true;
					return;
				}
			}
			// Also reached when the user declines the conversion.
			throw new XmlException(string.Format("問題タイプ {0} は，このドキュメントに対応していません．", element_name));
		}


		/// <summary>
		/// 指定した問題を削除します。
		/// </summary>
		/// <param name="question">削除する問題を指定します。</param>
		public void RemoveQuestion(Question question)
		{
			RemoveQuestions(question);
		}

		/// <summary>
		/// 特定IDを持つ問題を削除します。
		/// </summary>
		/// <param name="id">削除する問題のIDを指定します。</param>
		public void RemoveQuestion(int id)
		{
			RemoveQuestions(id);
		}
		/// <summary>
		/// 指定されたIDを持つ複数の問題を削除します。
		/// </summary>
		/// <param name="question_ids">削除する問題のIDを指定します。複数指定可能です。</param>
		public void RemoveQuestions(params int[] question_ids)
		{
			// Built before anything is removed. A duplicate ID makes ToDictionary throw, a missing
			// or repeated element makes Single throw, and an element with no "id" makes the int
			// cast throw, so invalid input removes nothing.
			var target_q_elements = question_ids.ToDictionary(id => id, id =>
				QuestionsElement.Elements().Single(elem => (int)elem.Attribute("id") == id));

			//ひとまずは履歴を残さない。
			UseAutoSaveOperationHistory = false;
			try
			{
				// Each Remove raises the handlers, which renumber the remaining questions and
				// raise QuestionRemoved. The finally block turns automatic history back on even if
				// a removal fails.
				foreach (var pair in target_q_elements)
				{
					pair.Value.Remove();
				}

				//まとめて一つの履歴として追加。
				AddOperationHistory(
					new RemoveQuestionsOperationCache(this, target_q_elements));
			}
			finally
			{
				//履歴の保存をリセット。
				UseAutoSaveOperationHistory = true;
			}
		}
		/// <summary>
		/// 指定した複数の問題を削除します。
		/// </summary>
		/// <param name="questions">削除する問題を指定します。複数指定可能です。</param>
		public void RemoveQuestions(params Question[] questions)
		{
			// Distinct lets the same question be passed twice without making ToDictionary throw.
			RemoveQuestions((from q in questions select q.ID).Distinct().ToArray());
		}

		/// <summary>
		/// 削除した問題のIDを解放します。外からは直接使用しません。
		/// </summary>
		/// <param name="id"></param>
		public void ReviveQuestion(int id)
		{
			questionIDManager.Revive(id);
		}


		#endregion

		/// <summary>
		/// Empty means no root is set.
		/// </summary>
		private string _songsRoot = string.Empty;

		/// <summary>
		/// 曲ファイルのルートを取得あるいは設定します。
		/// </summary>
		public string SongsRoot
		{
			get { return _songsRoot; }
			set
			{
				// Null and empty are treated alike. A relative value such as "Songs" throws, while
				// a rooted path is stored and raises SongsRoot only if it differs from the current
				// value.
				if (string.IsNullOrEmpty(value))
				{
					//絶対ファイル名のみを使用するならばこちらかも知れない。
					value = string.Empty;
				}

				if (value == string.Empty || Path.IsPathRooted(value))
				{
					if (_songsRoot != value)
					{
						_songsRoot = value;
						NotifyPropertyChanged("SongsRoot");
					}
				}
				else
				{
					throw new ArgumentException("SongsRootプロパティには絶対パスのみを設定することができます．");
				}
			}
		}

		/// <summary>
		/// SongsRootプロパティを設定します。
		/// </summary>
		/// <param name="songsRoot"></param>
		[Obsolete("今後はSongsRootプロパティのsetterを使用して下さい．")]
		public void SetSongsRoot(string songsRoot)
		{
			// Goes through the setter, so the same validation applies.
			SongsRoot = songsRoot;
		}

		/// <summary>
		/// IO用のモードを保持する列挙型です。
		/// </summary>
		protected enum IOMode
		{
			Mtu, Mtq
		}

		/// <summary>
		/// 現在のドキュメントを元に、内容が全く等しいインスタンスを作り出します。
		/// </summary>
		/// <typeparam name="T">BasicMutusDocument と同型または派生クラス</typeparam>
		/// <returns>作り出したインスタンス。</returns>
		public T Clone<T>() where T : BasicMutusDocument, new()
		{
			// The new instance has its own handlers and elements, which Load then fills.
			T result = new T();

			using (MemoryStream stream = new MemoryStream())
			{
				// The writer is disposed before seeking, so all output is in the stream when
				// reading starts from position 0.
				using (var writer = XmlWriter.Create(stream))
				{
					Document.WriteTo(writer);
					writer.Flush();
				}
				stream.Seek(0, SeekOrigin.Begin);
				using (var reader = XmlReader.Create(stream))
					result.Load(reader);
			}
			// These settings are not part of the XML, so they are copied separately; the writer
			// settings are cloned rather than shared.
			result.SongsRoot = this.SongsRoot;
			result.WriterSettings = this.WriterSettings.Clone();

			return result;
		}
	}
}
