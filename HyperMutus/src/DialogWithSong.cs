/*
 * A base window that owns one SongPlayer, sends the standard media Play, Pause and Stop commands
 * to it, and enables them only once the opened media reports a duration. Subclasses call PlaySong,
 * which raises OpeningMedia before opening the file and starting playback. The player's
 * MediaOpened is raised again from the window and makes WPF re-query command states. Closing the
 * window closes the player.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using HyperMutus.Data;

namespace HyperMutus
{
	/// <summary>
	/// 曲を再生するダイアログの基底クラスです。再生・一時停止・停止のコマンドを処理します。
	/// </summary>
	public class DialogWithSong : Window, INotifyPropertyChanged
	{
		public DialogWithSong()
		{
			// Without InvalidateRequerySuggested the buttons could stay disabled until some
			// unrelated input made WPF query CanExecute again.
			SongPlayer.MediaOpened += (sender, e) => { MediaOpened(this, e); CommandManager.InvalidateRequerySuggested(); };
			this.CommandBindings.Add(new CommandBinding(MediaCommands.Play, (sender, e) => { SongPlayer.Play(); }, Opened_CanExecute));
			this.CommandBindings.Add(new CommandBinding(MediaCommands.Pause, (sender, e) => { SongPlayer.Pause(); }, Opened_CanExecute));
			this.CommandBindings.Add(new CommandBinding(MediaCommands.Stop, (sender, e) => { SongPlayer.Stop(); }, Opened_CanExecute));
			this.Closed += (sender, e) => { SongPlayer.Close(); };
		}

		readonly SongPlayer songPlayer = new SongPlayer();
		public SongPlayer SongPlayer { get { return songPlayer; } }

		/// <summary>
		/// 曲を開き始める時に発生します。
		/// </summary>
		public event EventHandler OpeningMedia = delegate { };
		/// <summary>
		/// 曲が開かれ、長さが分かった時に発生します。
		/// </summary>
		public event EventHandler MediaOpened = delegate { };
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public double Volume
		{
			get { return SongPlayer.Volume; }
			set
			{
				// Only a real change raises PropertyChanged, so a binding that writes back the
				// same value causes no extra notice.
				if (SongPlayer.Volume != value)
				{
					SongPlayer.Volume = value;
					PropertyChanged(this, new PropertyChangedEventArgs("Volume"));
				}
			}
		}

		/// <summary>
		/// 指定した曲を開いて再生します。
		/// </summary>
		protected void PlaySong(Song song)
		{
			OpeningMedia(this, EventArgs.Empty);
			// FileName goes to the Uri constructor as is, so it must be an absolute path or URI; a
			// relative name throws UriFormatException.
			SongPlayer.Open(new Uri(song.FileName));
			SongPlayer.Play();
		}

		void Opened_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Duration stays null until the media is opened, so the commands stay disabled while a
			// file is still loading.
			e.CanExecute = SongPlayer.Duration.HasValue;
		}
	}
}
