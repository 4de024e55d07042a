using System;
using System.Xml.Linq;
using System.Windows.Data;

namespace HyperMutus.Data
{
	public class OrderQuestionConverter : IValueConverter
	{
		public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			if (value is XElement)
			{
				XElement element = (XElement)value;
				// For example, id 3 and answer "Tokyo" give "3. Tokyo". A missing attribute or
				// element casts to null and formats as empty.
				return (string.Format("{0}. {1}", (string)element.Attribute("id"), (string)element.Element("answer")));
			}
			else
			{
				return string.Empty;
			}
		}

		public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			throw new NotImplementedException();
		}
	}
}
