/*
 * Hooks the simple dialog's slider and group box to its inherited media events, locking input
 * while a song loads and unlocking it once the song is open.
 */
using System.Windows;
using System.Windows.Controls;

namespace HyperMutus
{
    /// <summary>
    /// Interaction logic for PlayIntroQuestionSimpleDialog.xaml
    /// </summary>
    public partial class PlayIntroQuestionSimpleDialog : DialogWithIntroQuestion
    {
        public PlayIntroQuestionSimpleDialog()
        {
            InitializeComponent();
            // While a new song opens, the slider goes back to zero and its group stays disabled
            // until the MediaOpened handler sets the new length.
            OpeningMedia += (sdr, ea) => { sliderDuration.Value = 0; groupBox1.IsEnabled = false; };
            MediaOpened += (sdr, ea) => { sliderDuration.Maximum = SongPlayer.Duration.Value.TotalSeconds; groupBox1.IsEnabled = true; };
        }
    }
}
