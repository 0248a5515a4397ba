/*
 * Holds one memo's id, name, date and duration for the list. Name and IsPlaying raise
 * PropertyChanged so that bound list items update when a memo is renamed or starts and stops
 * playing.
 */
using System;
using System.ComponentModel;

namespace QuickRecorder
{
    public class RecordingInfo : INotifyPropertyChanged
    {
        private string mName;
        private bool mIsPlaying;
        

        public RecordingInfo(int id, string name, DateTime date, TimeSpan duration)
        {
            this.Id = id; 
            this.Name = name;
            this.Date = date;
            this.Duration = duration;
        }
        public string LeftDescription
        {
            get
            {
                // Uses the default DateTime text, the same text a new memo gets as its name.
                return Date.ToString();
            }
        }
        /// <summary>
        /// Shows only the Minutes and Seconds parts of Duration. A zero result shows as one second.
        /// Example: 75 s gives "1m 15s", 1000 s gives "16m 40s", and 0.4 s gives "0m 1s".
        /// </summary>
        public string RightDescription
        {
            get
            {
                var m = this.Duration.Minutes;
                var s = this.Duration.Seconds;
                if (m == 0 && s == 0)
                {
                    s = 1;
                }
                return string.Format("{0}m {1}s", m, s);
            }
        }

        /// <summary>
        /// Id, Date and Duration don't raise PropertyChanged, so changes to them don't reach bound
        /// views.
        /// </summary>
        public int Id { get; set; }
        public string Name { 
            get
            {
                return mName;
            }
            set
            {
                if (mName != value)
                {
                    mName = value;
                    Notify("Name");
                }
            }
        }
        public DateTime Date { get; set; }
        public TimeSpan Duration { get; set; }

        public bool IsPlaying
        {
            get
            {
                return mIsPlaying;
            }
            set
            {
                if (mIsPlaying != value)
                {
                    mIsPlaying = value;
                    Notify("IsPlaying");
                }
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string p)
        {
            if (PropertyChanged !=null) {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }
        #endregion
    }
}
