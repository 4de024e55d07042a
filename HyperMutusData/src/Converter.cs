/*
 * Holds display converters for list bindings. QuestionConverter prefixes a question's text with
 * its No, its ID or nothing, chosen by the binding parameter. IntroQuestionConverter formats the
 * question's song, and SongConverter shows a song as title and artist.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace HyperMutus.Data
{
	/// <summary>
	/// Questionに搭載されている情報を表示形式に変換するためのコンバーターです。
	/// </summary>
	public class QuestionConverter : DependencyObject, IValueConverter
	{
		public enum Numbering { No, Id, None }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Question question = value as Question;
			if (question == null)
			{
				return string.Empty;
			}

			// 番号の形式
			Numbering numberingop = Numbering.No;
			// A string parameter passes this check only if it names a member exactly, such as
			// "Id". Otherwise the default No is kept.
			if (parameter != null && Enum.IsDefined(typeof(Numbering), parameter))
			{
				if (parameter is Numbering)
				{
					numberingop = (Numbering) parameter;
				}
				else if (parameter is string)
				{
					numberingop = (Numbering) Enum.Parse(typeof(Numbering), (string) parameter);
				}
				else
				{
					// A defined value of another type, such as the integer 1, still falls back to
					// No here.
					numberingop = Numbering.No;
				}
			}

			string numbering = string.Empty;
			switch (numberingop)
			{
				case Numbering.No:
					// For example, No 3 gives "3. " and an unnumbered question gives "--. ",
					// followed by the question's ToString text.
					numbering = string.Format("{0}. ", (question.No.HasValue) ? question.No.Value.ToString() : "--");
					break;
				case Numbering.Id:
					// For example, ID 12 gives the prefix "[12] ".
					numbering = string.Format("[{0}] ", question.ID);
					break;
				default:
					numbering = string.Empty;
					break;
			}
			return (string.Format("{0}{1}", numbering, question.ToString()));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class IntroQuestionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// This is a direct cast, so the bound value must be an IntroQuestion. When the
			// parameter is a string, it is passed to the song's own ToString overload.
			IntroQuestion introquestion = (IntroQuestion) value;
			if (parameter is string)
			{
				return introquestion.Song.ToString((string) parameter);
			}
			else
			{
				return introquestion.Song.ToString();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class SongConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Song song = value as Song;
			if (song != null)
			{
				// For example, the result is "Title ／ Artist", joined with a full-width slash, and
				// a non-Song value gives an empty string.
				return string.Format("{0} ／ {1}", song.Title, song.Artist);
			}
			else
			{
				return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
