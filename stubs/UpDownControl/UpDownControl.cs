// Stand-in for Branetor.Wpf.Controls.UpDownControl, the maker's up-down control, which no
// registry serves: two buttons that raise the routed events UpClick and DownClick.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Branetor.Wpf.Controls
{
	public class UpDownControl : UserControl
	{
		public static readonly RoutedEvent UpClickEvent = EventManager.RegisterRoutedEvent(
			"UpClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));
		public static readonly RoutedEvent DownClickEvent = EventManager.RegisterRoutedEvent(
			"DownClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UpDownControl));

		public event RoutedEventHandler UpClick
		{
			add { AddHandler(UpClickEvent, value); }
			remove { RemoveHandler(UpClickEvent, value); }
		}

		public event RoutedEventHandler DownClick
		{
			add { AddHandler(DownClickEvent, value); }
			remove { RemoveHandler(DownClickEvent, value); }
		}

		public UpDownControl()
		{
			var up = new RepeatButton { Content = "▲", FontSize = 8 };
			up.Click += (sender, e) => { RaiseEvent(new RoutedEventArgs(UpClickEvent, this)); };
			var down = new RepeatButton { Content = "▼", FontSize = 8 };
			down.Click += (sender, e) => { RaiseEvent(new RoutedEventArgs(DownClickEvent, this)); };
			var panel = new StackPanel();
			panel.Children.Add(up);
			panel.Children.Add(down);
			this.Content = panel;
		}
	}
}
