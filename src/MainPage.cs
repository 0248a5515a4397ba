/*
 * Runs the press-and-hold recorder page and its list of saved memos. Pressing the grid starts the
 * Recorder, and releasing it ends the take through CompleteRecording. In repeat mode the take is
 * kept in memory and played back at once through Playback. Otherwise it is written to storage
 * under an id from FileManager and added to the list as a RecordingInfo. List item menus rename,
 * delete and play or pause memos. The pivot page and the repeat setting are stored through Utils
 * so that the next start restores them.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System.ComponentModel;



namespace QuickRecorder
{
    public partial class MainPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Owned by this page for its whole life, and shared by the press, release and navigation
        /// handlers.
        /// </summary>
        private Playback mPlayback;
        private Recorder mRecorder;
        private int mCurrentId;
        
        /// <summary>
        /// Tick count of the last press that started a take. It stays -1 until then, which turns
        /// off the short-press guard in CompleteRecording.
        /// </summary>
        private int mLastDown = -1;
        private bool mRepeatMode = true;

		// Constructor
		public MainPage()
		{

			mPlayback = new Playback();
			// The recorder gets the page so that it can end a take itself by calling
			// CompleteRecording when it hits its time limit or a save fails.
			mRecorder = new Recorder(this);

			InitializeComponent();

			//quick and dirty way of letting the state machine setup the initial layout
			VisualStateManager.GoToState(this, "Normal", false);
			VisualStateManager.GoToState(this, "NoLabel", false);

			// Restores the pivot page that OnNavigatedFrom stored. It falls back to the first page
			// when no value is stored.
			mPivot.SelectedIndex = Utils.GetVariableSafely("LastViewPage", 0);
			FileManager.LoadData();
			// Going through the property means the value is stored and announced only when it
			// differs from the field's starting value of true.
			RepeatMode = Utils.GetVariableSafely("RepeatMode", true);
			// Bindings in the page resolve RepeatMode and Recordings against the page itself.
			DataContext = this;
		}

        #region Storyboard

        /// <summary>
        /// Does nothing while a take is running, so a second press can't restart the recorder.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Read first, so that the 500 ms guard in CompleteRecording measures from the moment
            // of the press.
            int tick = Environment.TickCount;
            if (!mRecorder.IsRecording)
            {
                // Before recording
                mPlayback.Stop();

                if (RepeatMode)
                {
                    VisualStateManager.GoToState(this, "RecordingRepeat", false);
                    mCurrentId = -1;
                    // The overload without an id passes -1, which the Recorder treats as
                    // keep-in-memory mode.
                    mRecorder.StartRecord();
                }
                else
                {
                    VisualStateManager.GoToState(this, "RecordingRecord", false);
                    mCurrentId = FileManager.NextFileId();
                    mRecorder.StartRecord(mCurrentId);
                }
                // The list stays disabled for the whole take. CompleteRecording and StopAll turn
                // it back on.
                mListBox.IsEnabled = false;
                mLastDown = tick;
    

                // Capture
                ((Grid)sender).CaptureMouse();
            }
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing -- and Re-Recording...
            CompleteRecording();
        }

        /// <summary>
        /// Called on release, by the Recorder at its limit, and by StopAll. It does nothing when no
        /// take is running.
        /// </summary>
        public void CompleteRecording()
        {
            int current = Environment.TickCount;
            if (mRecorder.IsRecording)
            {
                // Example: a press at tick 10000 and a release at 10300 returns here, because
                // 10300 < 10500, and the take goes on. A release at 10600 ends it.
                if (mLastDown > 0 && current < (mLastDown + 500))
                {
                    // to prevent immediate release after pushing.
                    return;
                }
                Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;

                // After recording
                mListBox.IsEnabled = true;

                if (RepeatMode)
                {
                    // In repeat mode the whole take comes back as one byte array and is played at
                    // once. Nothing is stored.
                    var memoBuffer = mRecorder.StopRecord();
                    mPlayback.Play(memoBuffer);
                }
                else
                {
                    TimeSpan duration;
                    // In stored mode the recorder returns the id it was started with and the total
                    // recorded time.
                    int id = mRecorder.StopRecord(out duration);

                    // Register RecordingInfo to Collection.
                    var date = DateTime.Now;
                    // The new memo is named after its own date text until it is renamed.
                    var info = new RecordingInfo(id, date.ToString(), date, duration);
                    FileManager.AddRecording(info);
                }
                VisualStateManager.GoToState(this, "Normal", false);
            }
        }

        #endregion

        /// <summary>
        /// Ends any take or playback before the page is left, then stores the pivot index for the
        /// constructor to restore.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            StopAll();
            base.OnNavigatedFrom(e);
			Utils.SetVariableSafely("LastViewPage", this.mPivot.SelectedIndex);
        }

		/// <summary>
		/// In stored mode CompleteRecording runs first, so that a running take is registered in the
		/// list. The StopRecord call after it does nothing when no take is still running.
		/// </summary>
		internal void StopAll()
		{
			if (!RepeatMode)
			{
				CompleteRecording();
			}
			mPlayback.Stop();
            mRecorder.StopRecord();
			// A take that was cut short leaves the list and the page out of their recording state too.
			mListBox.IsEnabled = true;
			VisualStateManager.GoToState(this, "Normal", false);
		}

		private void RepeatButton_Click(object sender, RoutedEventArgs e)
		{

		}

		private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{

		}

        public bool RepeatMode
        {
            get { return mRepeatMode; }
            set
            {
                if (mRepeatMode != value)
                {
                    mRepeatMode = value;
					Utils.SetVariableSafely ("RepeatMode", mRepeatMode);
                    Notify("RepeatMode");
                }
            }
        }

        /// <summary>
        /// Returns FileManager's collection itself, so the list on this page shows the same items
        /// that FileManager changes.
        /// </summary>
        public ObservableCollection<RecordingInfo> Recordings
        {
            get
            {
                return FileManager.Recordings;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when something has subscribed.
        /// </summary>
        private void Notify(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        #endregion

        /// <summary>
        /// Loads the recordings again when the page loads. The constructor and App activation also
        /// call LoadData.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            FileManager.LoadData();
        }

        #region UI Events

        /// <summary>
        /// A press shows the label at once. The MouseEnter and MouseLeave handlers switch the same
        /// states with transitions.
        /// </summary>
        private void ModeToggleButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "WithLabel", false);
        }

        private void ModeToggleButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "NoLabel", false);
        }

        private void toggleButton_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "WithLabel", true);
        }
        private void toggleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "NoLabel", true);
        }

        /// <summary>
        /// The menu item's Tag holds the name TextBox, and that TextBox's Tag holds the Grid that
        /// shows the name. If either Tag is missing, nothing happens.
        /// </summary>
        private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as Microsoft.Phone.Controls.MenuItem;
            if (mi == null)
            {
                return;
            }
            var tb = mi.Tag as TextBox;
            if (tb == null)
            {
                return;
            }
            
            tb.Visibility = System.Windows.Visibility.Visible;
            tb.Focus();
            // Puts the caret after the last character with no selection, so typing adds to the
            // name.
            tb.Select(tb.Text.Length, 0);
            
            var gr = tb.Tag as Grid;
            if (gr != null)
            {
                // The name grid is hidden rather than removed, so its layout space stays while the
                // editor sits on top of it.
                gr.Opacity = 0.0;
            }
        }

        /// <summary>
        /// Losing focus ends the edit: the name grid is shown again, the editor is collapsed, and
        /// FileManager is told that renaming is finished.
        /// </summary>
        private void mInputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            var rec = tb.Tag as Grid;
            if (rec != null)
            {
                rec.Opacity = 1.0;
            }
            tb.Visibility = System.Windows.Visibility.Collapsed;
            FileManager.RenameRecording(null);
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as Microsoft.Phone.Controls.MenuItem;
            if (mi == null)
            {
                return;
            }
            // Each delete menu item carries its RecordingInfo in Tag.
            var info = mi.Tag as RecordingInfo;
            if (info == null) {
                return;
            }
            FileManager.RemoveRecording(info);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control == null)
            {
                return;
            }
            var info = control.Tag as RecordingInfo;
            if (info == null)
            {
                return;
            }

            // The same button toggles: it pauses a playing memo. Otherwise Playback.Play either
            // resumes this memo if it was paused or starts it from its first part.
            if (info.IsPlaying)
            {
                // pause
                mPlayback.Pause();
                return;
            }
            mPlayback.Play(info);
        }

        private void DeleteAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The delete runs only after the user confirms with OK.
            var mr = MessageBox.Show("Do you really want to delete all memos?", "Caution!", MessageBoxButton.OKCancel);
            if (mr == MessageBoxResult.OK)
            {
                FileManager.RemoveAll();
            }
        }

        private void RecordingGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        #endregion
    }
}
