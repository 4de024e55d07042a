/*
 * Repeats one character count times. The character is a char parameter, or the first character of
 * a non-empty string parameter, or otherwise ○.
 */
using System;
using System.Windows.Data;

namespace HyperMutus.Data
{
	[Obsolete("Branetor.Wpf.Utility.RepeatConverterを使用して下さい．")]
	public class RepeatConverter : IValueConverter
	{
		public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			// For example, 3 with "×" gives "×××". Zero or a negative count gives an empty string.
			int count = System.Convert.ToInt32(value);
			string result = string.Empty;
			char c = parameter is char ? (char)parameter :	//charだったら
				parameter is string && !string.IsNullOrEmpty((string)parameter) ? ((string)parameter)[0] :	//stringだったら
				'○';		//おまじない

			for (int i = 0; i < count; i++)
				result += c;
			return result;
		}

		public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			throw new NotImplementedException();
		}
	}
}
