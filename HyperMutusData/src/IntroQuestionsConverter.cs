/*
 * Turns question XML elements into song titles using a MutusIntroDocument. The array overload
 * reads song_id from the first value and takes the document from the second. The single-value
 * overload maps a sequence of question elements to titles, taking the document from the converter
 * parameter.
 */
using System;
using System.Windows.Data;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

namespace HyperMutus.Data
{
	[Obsolete("よくわからないけど，2014年6月にObsoleteとなりました．")]
	public class IntroQuestionsConverter : IValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Casting a missing attribute to int? yields null, which skips the lookup.
			int? song_id = (int?)((XElement)values[0]).Attribute("song_id");
			if ((song_id != null) && (values.Length > 1))
			{
				MutusIntroDocument document = (values[1] as MutusIntroDocument);
				if (document != null)
				{
					return document.GetSong((int)song_id).Title;
				}
			}
			// Without a song_id, or without a document as the second value, the first value is
			// returned unchanged.
			return (values[0]);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			MutusIntroDocument document = (parameter as MutusIntroDocument);
			if ((document != null) && (value is IEnumerable<object>))
			{
				List<string> result = new List<string>();
				// Items that are not elements, or that lack song_id, are skipped, so the list can
				// be shorter than the input.
				foreach (object question in (value as IEnumerable<object>))
				{
					XElement question_elem = question as XElement;
					if (question_elem != null)
					{
						int? song_id = (int?)question_elem.Attribute("song_id");
						if (song_id != null)
						{
							result.Add(document.GetSong((int)song_id).Title);
						}
					}
				}
				return (result);
			}
			else
			{
				// A missing document or a non-enumerable value yields an empty array.
				return (new string[] { });
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
