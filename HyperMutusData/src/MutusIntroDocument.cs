/*
 * Specialises MutusDocument for intro quizzes, where each intro question points at a song by
 * song_id. It raises IntroQuestions changes from the questions element's Changed event. Load2_21
 * converts an older layout of category-grouped songs into song elements plus numbered intro
 * questions. FindInfractions reports numbered questions whose type is not intro, and the nested
 * QuestionTypeInfraction can clear their numbers.
 */
using System;
using System.Linq;
using System.Windows;
using Branetor.Wpf;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections;

namespace HyperMutus.Data
{
	public class MutusIntroDocument : MutusDocument
	{
		/// <summary>
		/// イントロ問題のみを返します。
		/// </summary>
		public IEnumerable<IntroQuestion> IntroQuestions
		{
			get
			{
				return GetQuestions<IntroQuestion>();
			}
		}

		public MutusIntroDocument()
			: base()
		{
			// 現状無理やり．
			QuestionsElement.Changed += new EventHandler<XObjectChangeEventArgs>(QuestionsElement_Changed);
		}

		private void QuestionsElement_Changed(object sender, XObjectChangeEventArgs e)
		{
			// The sender is the XObject that changed. Adding or removing an intro element
			// notifies, but an attribute edit has the attribute as sender and does not.
			XElement question_elem = sender as XElement;
			if (question_elem != null)
			{
				if (question_elem.Name.LocalName == "intro")
				{
					NotifyPropertyChanged("IntroQuestions");
				}
			}
		}

		// この辺から下が旧・変換用コードと重複している部分．
		protected override void Load2_21(XElement source)
		{
			XElement songs_element = source.Element(SONGS_ELEMENT);
			// The old current_directory attribute is carried over as the song path attribute, but
			// only when it is non-empty.
			string cwd = (string)songs_element.Attribute("current_directory");

			if (!string.IsNullOrEmpty(cwd))
			{
				SongsElement.Add(new XAttribute(SONG_PATH_ATTRIBUTE, cwd));
			}

			foreach (XElement category_element in songs_element.Elements("category"))
			{
				string category_name = (string)category_element.Attribute("name");
				// Numbering restarts at 1 in every category.
				int practice_no = 1;
				foreach (XElement song_element in category_element.Elements("song"))
				{
					// Each old song must have a filename child. It is renamed to file_name by
					// adding the new element and removing the old one.
					XElement filename_element = song_element.Element("filename");
					song_element.Add(new XElement("file_name", filename_element.Value));
					filename_element.Remove();
					XAttribute pos_att = song_element.Attribute("sabipos");
					if (pos_att != null)
					{
						decimal? pos = (decimal?)pos_att;
						// Only a positive sabipos is kept, as sabi_pos. The old attribute is
						// removed whether or not it was kept.
						if (pos.HasValue && (pos.Value>0))
						{
							song_element.Add(new XAttribute("sabi_pos",pos.Value));
						}
						pos_att.Remove();
					}

					// The question is created before play and stop positions are read, because
					// those values go on the question and not on the song.
					IntroQuestion intro_question = AddIntroQuestion(Song.CreateFrom(song_element));

					XAttribute play_pos_att = song_element.Attribute("playpos");
					if (play_pos_att != null)
					{
						decimal? play_pos = (decimal?)play_pos_att;
						if (play_pos.HasValue && (play_pos.Value > 0))
						{
							intro_question.PlayPos = play_pos.Value;
						}
						play_pos_att.Remove();
					}
					XAttribute stop_pos_att = song_element.Attribute("stoppos");
					if (stop_pos_att != null)
					{
						decimal? stop_pos = (decimal?)stop_pos_att;
						if (stop_pos.HasValue && (stop_pos.Value > 0))
						{
							intro_question.StopPos = stop_pos.Value;
						}
						stop_pos_att.Remove();
					}

					// カテゴリを追加する。
					if (!string.IsNullOrEmpty(category_name) && category_name != "default")
					{
						intro_question.Category = category_name;
					}
					XAttribute no_att = song_element.Attribute("no");
					// A song whose no attribute is anything but "practice", including a missing
					// one, gets the next number. For example, practice, missing, 5 become null, 1,
					// 2, and the old number value is dropped.
					if ((string)no_att != "practice")
					{
						intro_question.No = practice_no++;
					}
					if (no_att != null)
					{
						no_att.Remove();
					}

					// song_element still belongs to source, so LINQ to XML adds a copy of it here.
					SongsElement.Add(song_element);
				}
			}

			// The Converted flag marks that the document was upgraded from the old layout.
			Converted = true;
		}

		public IntroQuestion AddIntroQuestion(Song song)
		{
			// The answer is the song title at this moment and does not follow later title edits.
			XElement question = new XElement("intro",
				new XAttribute("song_id", song.ID),
				new XElement("answer", song.Title));
			// Appending raises the Changed handler, which notifies IntroQuestions.
			QuestionsElement.Add(question);
			return (IntroQuestion.CreateFrom(question));
		}


		/// <summary>
		/// 作成されたQuestionに問題があるか検査します。
		/// </summary>
		/// <returns></returns>
		public override IEnumerable<Infraction> FindInfractions()
		{
			// Only numbered questions count, and their type names are listed once each.
			var unknown_types = Questions.Except(IntroQuestions).Where(q => q.No.HasValue).Select(q => q.QuestionType).Distinct();

			if (unknown_types.Count() > 0)
			{
				return (new Infraction[]{new QuestionTypeInfraction(unknown_types)});
			}
			
			// This returns null, not an empty sequence, when nothing is wrong, so callers must
			// check for null.
			return null;
		}

		// 本当はInfractionExceptionとして扱いたいけれど，
		// _questions_to_fixにアクセスできる唯一のメソッド、Fix()を公にしたくないので…
		// とはいえ根本的解決には程遠いような気がする。
		//匿名メソッドは…何か危うい感じがするのでnested classにした。
		#region nested class

		protected class QuestionTypeInfraction : Infraction
		{
			public QuestionTypeInfraction(IEnumerable<string> types) : base(
				"以下の問題タイプには対応していません．\n" + string.Join(",", types))
			{
			}
			/// <summary>
			/// Stays null until Check runs, and Fix relies on that to detect calls made in the
			/// wrong order.
			/// </summary>
			private IEnumerable<Question> _questions_to_fix = null;



			public bool Check(MutusIntroDocument document)
			{
				// The query is deferred, so Fix evaluates it against the document as it stands
				// when Fix runs.
				_questions_to_fix = document.Questions.Except(document.IntroQuestions).Where(q => q.No.HasValue);
				var unknown_types = _questions_to_fix.Select(q => q.QuestionType).Distinct();

				return (unknown_types.Count() > 0);
			}

			public void Fix()
			{
				if (_questions_to_fix == null) throw (new InvalidOperationException("Checkする前にFixすることはできません．"));
				foreach (Question question in _questions_to_fix)
				{
					// Clearing No removes the question from the numbered set, so a later Check no
					// longer reports it.
					question.No = null;
				}
			}
		}

		#endregion

	}


	/// <summary>
	/// 作成されたQuestionに問題があるときに生成されます。
	/// </summary>
	public class Infraction
	{
		#region プロパティ

		/// <summary>
		/// このデータのコメントを取得したりセットしたりします。
		/// </summary>
		public string Message
		{
			// Message is also the ToString result, so it is the text shown when an Infraction is
			// displayed directly.
			get { return (_message); }
			set
			{
				_message = value;
			}
		}
		string _message;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// 指定されたコメントを用いてInfractionオブジェクトを作成します。
		/// </summary>
		/// <param name="message">アプリケーションが表示するコメント</param>
		public Infraction(string message)
		{
			Message = message;
		}

		#endregion

		#region メソッド

		public override string ToString()
		{
			return (Message);
		}

		#endregion

	}
}
