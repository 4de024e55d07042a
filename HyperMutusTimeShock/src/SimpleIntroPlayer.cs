/*
 * Plays a slice of a song: Open records the start position and sets a timer to the slice length,
 * and Start seeks, plays and starts that timer. The first tick stops both the timer and the
 * player. The file also holds the event arguments for a volume change.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// 曲の一部（開始位置から停止位置まで）を再生するプレイヤーです。
	/// </summary>
	public class SimpleIntroPlayer
	{
		private readonly MediaPlayer player = new MediaPlayer();
		private readonly DispatcherTimer stopTimer = new DispatcherTimer();
		private TimeSpan start;

		public SimpleIntroPlayer()
		{
			// Stopping the timer in its own tick makes it fire once per Start.
			stopTimer.Tick += (sender, e) => { stopTimer.Stop(); player.Stop(); };
		}

		/// <summary>
		/// 出題に使う識別子などを保持します。
		/// </summary>
		public object Tag { get; set; }

		public double Volume
		{
			get { return player.Volume; }
			set { player.Volume = value; }
		}

		/// <summary>
		/// 曲を開き、start秒からstop秒までを再生する準備をします。
		/// </summary>
		public void Open(Uri source, decimal start, decimal stop)
		{
			this.start = TimeSpan.FromSeconds((double)start);
			// For start 12.5 and stop 15 the interval is 2.5 s; a stop before the start gives a
			// negative span, which DispatcherTimer.Interval rejects with
			// ArgumentOutOfRangeException.
			stopTimer.Interval = TimeSpan.FromSeconds((double)(stop - start));
			player.Open(source);
		}

		/// <summary>
		/// 開始位置から再生し、停止位置で止めます。
		/// </summary>
		public void Start()
		{
			player.Position = start;
			player.Play();
			stopTimer.Start();
		}

		public void Close()
		{
			stopTimer.Stop();
			player.Close();
		}
	}

	/// <summary>
	/// 音量が変わったときのイベント引数です。
	/// </summary>
	public class VolumeChangedEventArgs : EventArgs
	{
		public double NewVolume { get; set; }
	}
}
