/*
 * Plays a timed run of short song clips, one per question, and then lets each song be replayed in
 * a separate dialog. SetQuestions fills a queue and the list view in play order, shuffling by a
 * seed when asked. The Start command can skip ahead to the selected row, preloads players up to
 * MaximumIntroPlayers and starts a timer. Each tick closes the previous clip, preloads one more,
 * logs the question and starts the next clip. After the last clip the mode becomes Relieved, where
 * Play opens the replay dialog. CurrentMode controls which labels and config inputs are enabled,
 * and closing the window stops playback and saves interval, duration and window placement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace HyperMutus.TimeShock {
	public partial class PlayingDialog : Window {
		private DispatcherTimer timer;
		/// <summary>
		/// Position in introPlayers of the next clip to start; it only grows, and the players
		/// before it stay in the list after being closed.
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// List row the run began from, added to currentIndex so the selected row matches the clip
		/// being played.
		/// </summary>
		private int startIndex;
		private PlayIntroQuestionDialog playIntroQuestionDialog;

		/// <summary>
		/// Questions that have no player yet, taken from the front by Start_Executed and
		/// AddNextIntroPlayer.
		/// </summary>
		private Queue<HyperMutus.Data.IntroQuestion> _playingQuestionQueue = new Queue<HyperMutus.Data.IntroQuestion>();
		/// <summary>
		/// Starts from the duration and interval saved in settings, which Window_Closed writes
		/// back.
		/// </summary>
		private Config _config = new Config { Duration = MySettings.DefaultDuration, Interval = MySettings.DefaultInterval };
		private int _maximumIntroPlayers = 5;
		private List<SimpleIntroPlayer> introPlayers = new List<SimpleIntroPlayer>();

		public event EventHandler<VolumeChangedEventArgs> VolumeChanged = delegate { };

		public static readonly DependencyProperty CurrentModeProperty = DependencyProperty.Register(
			"CurrentMode", typeof(Mode), typeof(PlayingDialog),
			new PropertyMetadata(new PropertyChangedCallback(OnCurrentModeChanged)));

		public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
			"Volume", typeof(double), typeof(PlayingDialog),
			new PropertyMetadata {
				DefaultValue = 0.5,
				CoerceValueCallback = (d, baseValue) => {
					// Clamps instead of rejecting, so 1.3 is stored as 1.0 and -0.2 as 0.0.
					if ((double)baseValue > 1.0) {
						return 1.0;
					}
					if ((double)baseValue < 0.0) {
						return 0.0;
					}
					return baseValue;
				}
			});

		public static readonly DependencyProperty SetNameProperty = DependencyProperty.Register(
			"SetName", typeof(string), typeof(PlayingDialog), new PropertyMetadata());

		public Mode CurrentMode {
			get { return (Mode)GetValue(CurrentModeProperty); }
			set { SetValue(CurrentModeProperty, value); }
		}

		public double Volume {
			get { return (double)GetValue(VolumeProperty); }
			set { SetValue(VolumeProperty, value); }
		}

		public Config MyConfig {
			get { return _config; }
		}

		private static HyperMutus.TimeShock.Properties.Settings MySettings {
			get { return App.Current.MySettings; }
		}

		public int MaximumIntroPlayers {
			get { return _maximumIntroPlayers; }
			set {
				if (value > 0) {
					_maximumIntroPlayers = value;
				} else {
					throw new ArgumentOutOfRangeException("MaximumIntroPlayersには正の値を設定して下さい．", (Exception)null);
				}
			}
		}

		public string SetName {
			get { return (string)GetValue(SetNameProperty); }
			set { SetValue(SetNameProperty, value); }
		}

		private HyperMutus.Data.MutusIntroDocument MyDocument {
			get { return this.DataContext as HyperMutus.Data.MutusIntroDocument; }
		}

		public PlayingDialog() {
			InitializeComponent();
			CurrentMode = Mode.Ready;
		}

		/// <summary>
		/// Runs whenever the mode actually changes value, so labels and input enabling always
		/// follow CurrentMode.
		/// </summary>
		private static void OnCurrentModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var dialog = (PlayingDialog)d;
			dialog.ShowLabels((Mode)e.NewValue);
			dialog.ChangeTextBoxSetName((Mode)e.NewValue);
		}

		public void ShowLabels(Mode mode) {
			labelAnswer.Visibility = mode == Mode.Relieved ? Visibility.Visible : Visibility.Collapsed;
			labelStart.Visibility = mode == Mode.Ready ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Set name, duration and interval can be edited only in Ready, so they cannot change
		/// during or after a run.
		/// </summary>
		public void ChangeTextBoxSetName(Mode mode) {
			bool ready = mode == Mode.Ready;
			textBoxSetName.IsEnabled = ready;
			textBoxDuration.IsEnabled = ready;
			textBoxInterval.IsEnabled = ready;
			upDownDuration.IsEnabled = ready;
			upDownInterval.IsEnabled = ready;
		}

		/// <summary>
		/// Each question draws a random key in ID order, so the same seed and the same set of IDs
		/// give the same order whatever order the list arrives in. For example, IDs 1, 2 and 3
		/// drawing 70, 10 and 40 play as 2, 3, 1. Equal keys keep ID order because OrderBy is
		/// stable. A missing or negative seed is replaced by a fresh one, and the seed used is
		/// saved as LastSeed. Questions are appended, not replacing earlier ones.
		/// </summary>
		public void SetQuestions(IList<HyperMutus.Data.IntroQuestion> questions, bool randomize = true, int? seed = null) {
			if (randomize) {
				var keys = new Dictionary<HyperMutus.Data.IntroQuestion, int>(questions.Count);
				MyConfig.Seed = (seed.HasValue && seed.Value >= 0) ? seed.Value : new Random().Next();
				var random = new Random(MyConfig.Seed);
				foreach (var question in questions.OrderBy(q => q.ID)) {
					keys.Add(question, random.Next());
				}
				foreach (var item in keys.OrderBy(item => item.Value)) {
					_playingQuestionQueue.Enqueue(item.Key);
					listViewQuestions.Items.Add(item.Key);
				}
				MySettings.LastSeed = MyConfig.Seed;
				MySettings.Save();
			} else {
				foreach (var question in questions) {
					_playingQuestionQueue.Enqueue(question);
					listViewQuestions.Items.Add(question);
				}
			}
		}

		private void Start_Executed(object sender, ExecutedRoutedEventArgs e) {
			int index = listViewQuestions.SelectedIndex;
			// Index 0 and -1 (no selection) both start from the top without asking; the message
			// shows the 1-based row, so index 2 reads as the third song.
			if (index > 0) {
				var question = (HyperMutus.Data.IntroQuestion)listViewQuestions.SelectedItem;
				string title = question.Song.Title;
				string message;
				if (string.IsNullOrEmpty(title)) {
					message = string.Format("{0}曲目から出題します。よろしいですか？", index + 1);
				} else {
					message = string.Format("{0}曲目の「{1}」から出題します。よろしいですか？", index + 1, title);
				}
				if (MessageBox.Show(message, "確認", MessageBoxButton.OKCancel) != MessageBoxResult.OK) {
					return;
				}
				startIndex = index;
				// Drops the rows above the selection so that the queue starts at the chosen
				// question.
				for (; index > 0; index--) {
					_playingQuestionQueue.Dequeue();
				}
			}

			// A DispatcherTimer first ticks after one full Interval, so the first clip starts one
			// interval after Start.
			timer = new DispatcherTimer(DispatcherPriority.Send);
			timer.Interval = TimeSpan.FromSeconds(MyConfig.Interval);
			timer.Tick += timer_Tick;
			// Preloads players so that each clip is already opened before its tick comes.
			while (_playingQuestionQueue.Count > 0 && introPlayers.Count < MaximumIntroPlayers) {
				AddNextIntroPlayer();
			}
			timer.Start();
			CurrentMode = Mode.Playing;
		}

		private void AddNextIntroPlayer() {
			AddIntroPlayer(_playingQuestionQueue.Dequeue());
		}

		private void AddIntroPlayer(HyperMutus.Data.IntroQuestion question) {
			var player = new SimpleIntroPlayer();
			player.Volume = Volume;
			// Each player plays only from PlayPos to PlayPos plus Duration; Tag keeps the question
			// ID for logging.
			player.Open(new Uri(question.Song.FileName), question.PlayPos, question.PlayPos + MyConfig.Duration);
			player.Tag = question.ID;
			introPlayers.Add(player);
		}

		/// <summary>
		/// With three players and an empty queue, ticks one to three start players 0 to 2, and tick
		/// four closes player 2 and, since currentIndex now equals Count, stops the run. While the
		/// queue has questions, each tick adds one player, keeping the preloaded lead.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e) {
			if (currentIndex > 0) {
				introPlayers[currentIndex - 1].Close();
			}
			if (currentIndex < introPlayers.Count) {
				if (_playingQuestionQueue.Count > 0) {
					AddNextIntroPlayer();
				}
				listViewQuestions.SelectedIndex = currentIndex + startIndex;
				if (introPlayers[currentIndex].Tag is int && MyDocument != null) {
					WriteLog((int)introPlayers[currentIndex].Tag, currentIndex == 0);
				}
				// Volume is applied again at start because it may have changed since the player
				// was preloaded.
				introPlayers[currentIndex].Volume = Volume;
				introPlayers[currentIndex++].Start();
			} else {
				((DispatcherTimer)sender).Stop();
				MessageBox.Show("終了");
				CurrentMode = Mode.Relieved;
				listViewQuestions.SelectedIndex = startIndex;
				listViewQuestions.Focus();
			}
		}

		/// <summary>
		/// Appends every started question to the order; the first clip of a run also records the
		/// set name, interval, duration and seed once.
		/// </summary>
		private void WriteLog(int questionID, bool first) {
			MyDocument.AddOrder(questionID);
			if (first) {
				MyDocument.AddMemo("setname", SetName, null);
				MyDocument.AddLog("interval", Convert.ToDecimal(MyConfig.Interval));
				MyDocument.AddLog("duration", Convert.ToDecimal(MyConfig.Duration));
				// Seed stays -1 unless SetQuestions shuffled, so only seeded runs log a seed.
				if (MyConfig.Seed >= 0) {
					MyDocument.AddLog("seed", MyConfig.Seed);
				}
			}
		}

		private void Start_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Start needs Interval strictly greater than Duration, so each clip ends before the
			// next tick.
			e.CanExecute = CurrentMode == Mode.Ready && MyConfig.IsReady;
		}

		/// <summary>
		/// Suspending just closes the window; Window_Closed stops the timer and players.
		/// </summary>
		private void Suspend_Executed(object sender, ExecutedRoutedEventArgs e) {
			Close();
		}

		private void Suspend_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = CurrentMode == Mode.Playing;
		}

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e) {
			Close();
		}

		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = CurrentMode == Mode.Ready || CurrentMode == Mode.Relieved;
		}

		/// <summary>
		/// Moves to Relieved the same way the end of a run does, only when DevelopMode is set.
		/// </summary>
		private void Relieve_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (MySettings.DevelopMode) {
				CurrentMode = Mode.Relieved;
				listViewQuestions.SelectedIndex = startIndex;
				listViewQuestions.Focus();
			}
		}

		private void Relieve_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = MySettings.DevelopMode;
		}

		/// <summary>
		/// Stops the timer before closing players so that no tick runs against a cleared list.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e) {
			if (timer != null) {
				timer.Stop();
			}
			foreach (var player in introPlayers) {
				player.Close();
			}
			introPlayers.Clear();
			if (playIntroQuestionDialog != null) {
				playIntroQuestionDialog.Close();
			}
			MySettings.DefaultInterval = MyConfig.Interval;
			MySettings.DefaultDuration = MyConfig.Duration;
			MySettings.PlayingDialogMaximized = WindowState == WindowState.Maximized;
			MySettings.PlayingDialogRect = new Rect(new Point(Left, Top), new Size(this.Width, this.Height));
		}

		/// <summary>
		/// One replay dialog is reused; its Closed handler clears the field so the next call builds
		/// a new one.
		/// </summary>
		private void PlaySong(HyperMutus.Data.IntroQuestion question) {
			if (playIntroQuestionDialog == null) {
				playIntroQuestionDialog = new PlayIntroQuestionDialog { Volume = Volume, FontSize = this.FontSize };
				playIntroQuestionDialog.CommandBindings.Add(new CommandBinding(MediaCommands.NextTrack, NextTrackCommand_Executed, Always_CanExecute));
				playIntroQuestionDialog.CommandBindings.Add(new CommandBinding(MediaCommands.PreviousTrack, PreviousTrackCommand_Executed, Always_CanExecute));
				playIntroQuestionDialog.Closed += (sender, e) => { playIntroQuestionDialog = null; };
				// Volume changes made in the replay dialog are copied back into this window's
				// Volume.
				playIntroQuestionDialog.PropertyChanged += PlayingDialog_PropertyChanged;
			}
			if (playIntroQuestionDialog.IsVisible) {
				ChangePlayingQuestion(question);
				playIntroQuestionDialog.Activate();
			} else {
				playIntroQuestionDialog.MyQuestion = question;
				playIntroQuestionDialog.Show();
			}
		}

		private void NextTrackCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			var dialog = (PlayIntroQuestionDialog)sender;
			int index = GetPlayingQuestionIndex(dialog);
			// Moves only when the current question was found and is not the last row; -1 means it
			// was not found.
			if (index >= 0 && index < listViewQuestions.Items.Count - 1) {
				var question = (HyperMutus.Data.IntroQuestion)listViewQuestions.Items.GetItemAt(index + 1);
				ChangePlayingQuestion(question);
			}
		}

		private void PreviousTrackCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			var dialog = (PlayIntroQuestionDialog)sender;
			int index = GetPlayingQuestionIndex(dialog);
			if (index >= 1) {
				var question = (HyperMutus.Data.IntroQuestion)listViewQuestions.Items.GetItemAt(index - 1);
				ChangePlayingQuestion(question);
			}
		}

		/// <summary>
		/// Matches by ID and returns the first matching row, or -1.
		/// </summary>
		private int GetPlayingQuestionIndex(PlayIntroQuestionDialog dialog) {
			for (int n = 0; n < listViewQuestions.Items.Count; n++) {
				if (((HyperMutus.Data.IntroQuestion)listViewQuestions.Items[n]).ID == dialog.MyQuestion.ID) {
					return n;
				}
			}
			return -1;
		}

		private void ChangePlayingQuestion(HyperMutus.Data.IntroQuestion question) {
			playIntroQuestionDialog.ChangeQuestion(question);
		}

		private void Always_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

		private void PlayingDialog_PropertyChanged(object sender, EventArgs e) {
			Volume = ((DialogWithSong)sender).Volume;
		}

		private void Play_Executed(object sender, ExecutedRoutedEventArgs e) {
			PlaySong((HyperMutus.Data.IntroQuestion)e.Parameter);
		}

		private void Play_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Replay is offered only after the run, and only when the command parameter is a
			// question.
			e.CanExecute = CurrentMode == Mode.Relieved && e.Parameter is HyperMutus.Data.IntroQuestion;
		}

		/// <summary>
		/// Raises VolumeChanged with the coerced value each time Volume changes.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			switch (e.Property.Name) {
				case "Volume":
					VolumeChanged(this, new VolumeChangedEventArgs { NewVolume = (double)e.NewValue });
					break;
			}
		}

		private void upDownInterval_UpClick(object sender, RoutedEventArgs e) {
			// Interval is a double, so repeated 0.1 steps can leave values that are not exact
			// tenths.
			MyConfig.Interval += 0.1;
		}

		private void upDownInterval_DownClick(object sender, RoutedEventArgs e) {
			// Decreases only while above 0.1, so the step never takes Interval to zero or below.
			if (MyConfig.Interval > 0.1) {
				MyConfig.Interval -= 0.1;
			}
		}

		private void upDownDuration_UpClick(object sender, RoutedEventArgs e) {
			// Duration is a decimal, so its 0.1 steps stay exact.
			MyConfig.Duration += 0.1m;
		}

		private void upDownDuration_DownClick(object sender, RoutedEventArgs e) {
			if (MyConfig.Duration > 0.1m) {
				MyConfig.Duration -= 0.1m;
			}
		}

		/// <summary>
		/// Holds the run settings. IsReady converts Interval to decimal before comparing, so 5.0
		/// against 3.5 is ready while 3.5 against 3.5 is not.
		/// </summary>
		public class Config : INotifyPropertyChanged {
			private double _interval = 5.0;
			private decimal _duration = 3.5m;
			/// <summary>
			/// -1 means no shuffle seed was used.
			/// </summary>
			private int _seed = -1;

			public event PropertyChangedEventHandler PropertyChanged = delegate { };

			public bool IsReady {
				get { return Duration > 0 && Convert.ToDecimal(Interval) > Duration; }
			}

			public double Interval {
				get { return _interval; }
				set {
					// IsReady is also notified because it depends on this value, so anything bound
					// to it refreshes.
					if (_interval != value) {
						_interval = value;
						NotifyPropertyChanged("Interval");
						NotifyPropertyChanged("IsReady");
					}
				}
			}

			public decimal Duration {
				get { return _duration; }
				set {
					if (_duration != value) {
						_duration = value;
						NotifyPropertyChanged("Duration");
						NotifyPropertyChanged("IsReady");
					}
				}
			}

			public int Seed {
				get { return _seed; }
				set { _seed = value; }
			}

			public void NotifyPropertyChanged(string propertyName) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Ready lets the settings be edited, Playing runs the timer, and Relieved allows replay
		/// and closing.
		/// </summary>
		public enum Mode {
			Ready = 0,
			Playing = 1,
			Suspended = 2,
			Relieved = 3
		}
	}
}
