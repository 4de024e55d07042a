/*
 * Builds the song-playing dialog and binds its duration slider and group box to the media events
 * it inherits from SongDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace HyperMutus
{
    /// <summary>
    /// Interaction logic for PlaySongDialog.xaml
    /// </summary>
    public partial class PlaySongDialog : SongDialog
    {
        public PlaySongDialog()
        {
            InitializeComponent();
            // Zeroes and locks the controls while a song loads, and MediaOpened later sets the
            // maximum in seconds, so a 90-second song gives a range of 0 to 90.
            OpeningMedia += (sdr, ea) => { sliderDuration.Value = 0; groupBox1.IsEnabled = false; };
            MediaOpened += (sdr, ea) => { sliderDuration.Maximum = SongPlayer.Duration.Value.TotalSeconds; groupBox1.IsEnabled = true; };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
