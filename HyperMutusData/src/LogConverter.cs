using System;
using System.Windows.Data;
using Branetor.Wpf.Document;

namespace HyperMutus.Data
{
	public class LogConverter : IValueConverter
	{
		public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			if(value is Log)
			{
				Log log = (Log)value;

				// Placeholder {0} is never used, so the ID does not appear, e.g. "Taro,○=10"; no
				// PlayerID, or one with no matching player, shows "--".
				return string.Format("{1},{2}={3}",new object[]{log.ID,log.Player != null ? log.Player.Name : "--" , log.Code, log.Value});
			}
			else
			{
				// A value that is not a Log is shown as this fixed text.
				return("たぬき");
			}
		}

		public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
		{
			throw new NotImplementedException();
		}
	}

}
