/*
 * Builds a window caption from a bound file name and a modified flag. For example, values
 * "C:\q\quiz.xml" and true give "*quiz.xml - mutus", and an empty or null name shows the untitled
 * text.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace HyperMutus.Data
{
	[Obsolete("Branetor.Wpf.Utility.CaptionConverterクラスの使用を検討して下さい．")]
	public class CaptionConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo cultureInfo)
		{
			// この部分は旧コードと重複．
			string filename = (string)values[0];

			// Argument {1} is the modified mark and comes before the name, and values[1] must be a
			// bool.
			return string.Format("{1}{0} - mutus", string.IsNullOrEmpty(filename) ? "無題" : Path.GetFileName(filename),
				(bool)values[1] ? "*" : string.Empty);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo cultureInfo)
		{
			throw new NotImplementedException();
		}
	}
}
