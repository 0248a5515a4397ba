/*
 * Builds five RecordingInfo items with ids 0 to 4, names "0" to "4", the same timestamp and 1000 s
 * each, which show as "16m 40s".
 */
using System;
using System.Collections.ObjectModel;

namespace QuickRecorder
{
    // You can base your application data on these sample objects
    public class SampleData
    {
        public SampleData()
        {
            Recordings = new ObservableCollection<RecordingInfo>();
            var interval = TimeSpan.FromSeconds(1000);
            var now = DateTime.Now;

            for (var i = 0; i < 5; i++)
            {
                Recordings.Add(new RecordingInfo(i, i.ToString(), now, interval));
            }
        }
        public ObservableCollection<RecordingInfo> Recordings { get; set; }
    }
}
