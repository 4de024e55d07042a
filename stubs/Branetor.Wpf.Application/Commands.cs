// Stand-in for Branetor.Wpf.Application.Commands, the maker's application commands, which no
// registry serves.
using System.Windows.Input;

namespace Branetor.Wpf.Application
{
	public static class Commands
	{
		public static readonly RoutedCommand AboutCommand = new RoutedCommand("About", typeof(Commands));
		public static readonly RoutedCommand ConfigCommand = new RoutedCommand("Config", typeof(Commands));
	}
}
