/*
 * Ties a dialog's duration slider and its group box to the base class's media events, so the
 * controls follow the song player's loading state.
 */
using System.Windows;
using System.Windows.Controls;

namespace HyperMutus
{
    /// <summary>
    /// Interaction logic for PlayIntroQuestionDialog.xaml
    /// </summary>
    public partial class PlayIntroQuestionDialog : DialogWithIntroQuestion
    {
        public PlayIntroQuestionDialog()
        {
            InitializeComponent();
            OpeningMedia += (sdr, ea) => { sliderDuration.Value = 0; groupBox1.IsEnabled = false; };
            // The slider counts whole seconds, so a song lasting 3 minutes 30 seconds sets the
            // maximum to 210, and the group disabled on opening is enabled again.
            MediaOpened += (sdr, ea) => { sliderDuration.Maximum = SongPlayer.Duration.Value.TotalSeconds; groupBox1.IsEnabled = true; };
        }
    }
}
