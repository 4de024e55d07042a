/*
 * Wraps a WPF MediaPlayer and, while playing, raises PropertyChanged for Position every 200 ms so
 * bound controls follow playback. Play starts the timer; Pause, Stop and Close stop it, and Stop
 * sends one last Position notice so bindings show the reset position.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;

namespace HyperMutus
{
	/// <summary>
	/// 曲を再生するプレイヤーです。再生中は Position の変更を通知します。
	/// </summary>
	public class SongPlayer : INotifyPropertyChanged
	{
		readonly MediaPlayer player = new MediaPlayer();
		/// <summary>
		/// A DispatcherTimer ticks on the dispatcher of the thread that created it, so the player
		/// must be created on the UI thread.
		/// </summary>
		readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

		public SongPlayer()
		{
			player.MediaOpened += (sender, e) => { MediaOpened(this, e); };
			timer.Tick += (sender, e) => { NotifyPropertyChanged("Position"); };
		}

		public event EventHandler MediaOpened = delegate { };
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// 曲の長さです。メディアが開かれるまではnullです。
		/// </summary>
		public TimeSpan? Duration
		{
			// NaturalDuration has no TimeSpan before the media is opened; that case is mapped to
			// null.
			get { return player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan : (TimeSpan?)null; }
		}

		/// <summary>
		/// 再生位置（秒）です。
		/// </summary>
		public double Position
		{
			get { return player.Position.TotalSeconds; }
			// Seconds as a double: 1.5 sets the position to 1500 ms.
			set { player.Position = TimeSpan.FromSeconds(value); }
		}

		public double Volume
		{
			get { return player.Volume; }
			set { player.Volume = value; }
		}

		public void Open(Uri source)
		{
			player.Open(source);
		}

		public void Play()
		{
			player.Play();
			timer.Start();
		}

		public void Pause()
		{
			player.Pause();
			timer.Stop();
		}

		public void Stop()
		{
			player.Stop();
			timer.Stop();
			NotifyPropertyChanged("Position");
		}

		public void Close()
		{
			timer.Stop();
			player.Close();
		}
	}
}
