/*
 * Checks FileManager's id, load and save rules and the display helpers directly, without launching
 * the app. xUnit builds a new instance for each test, so the constructor empties the store and the
 * static list before each one.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using Xunit;

namespace QuickRecorder.Tests
{
    public class RuleTests
    {
        public RuleTests()
        {
            Store.Clean();
        }

        private static RecordingInfo Memo(int id, int day)
        {
            // The id doubles as the duration in seconds, and a later day makes a newer memo.
            return new RecordingInfo(id, "memo " + id, new DateTime(2026, 1, day), TimeSpan.FromSeconds(id));
        }

        [Fact]
        public void NextFileIdMovesPastTheHighestIdAndKeepsRisingAfterADelete()
        {
            FileManager.AddRecording(Memo(3, 1));
            var seven = Memo(7, 2);
            FileManager.AddRecording(seven);
            // With ids 3 and 7 listed, the next id is 8. After removing 7 it is 9, not 8 again, so
            // ids keep rising instead of following the highest listed id.
            Assert.Equal(8, FileManager.NextFileId());
            FileManager.RemoveRecording(seven);
            Assert.Equal(9, FileManager.NextFileId());
        }

        [Fact]
        public void LoadDataKeepsTheMemosBeforeAMalformedOneAndDoesNotReadAgain()
        {
            Store.Write("recordings.xml", Encoding.UTF8.GetBytes(
                "<Recordings><Recording Id='1' Name='a' Date='10' Duration='20'/><Recording Id='2' Name='b' Date='x' Duration='20'/>"
                + "<Recording Id='3' Name='c' Date='10' Duration='20'/></Recordings>"));
            Store.SetFileManager("IsLoaded", false);
            FileManager.LoadData();
            // Reading stops at the record with Date='x': memo 1 is kept and memo 3 after it is
            // dropped. Date and Duration are read as raw ticks, 10 and 20.
            var memo = Assert.Single(FileManager.Recordings);
            Assert.Equal(new[] { 1, 10L, 20L }, new[] { memo.Id, memo.Date.Ticks, memo.Duration.Ticks });

            Store.Write("recordings.xml", Encoding.UTF8.GetBytes("<Recordings/>"));
            // IsLoaded is still set, so this load ignores the emptied file and keeps the same
            // instance.
            FileManager.LoadData();
            Assert.Same(memo, Assert.Single(FileManager.Recordings));
        }

        [Fact]
        public void SaveDataWritesOnlyAfterAChangeNewestFirst()
        {
            var older = Memo(1, 1);
            var newer = Memo(2, 2);
            FileManager.Recordings.Add(newer);
            FileManager.Recordings.Add(older);
            // Adding to Recordings directly does not mark a change, so this save writes no file.
            FileManager.SaveData();
            Assert.False(Store.Exists("recordings.xml"));

            Action[] changes =
            {
                () => FileManager.AddRecording(Memo(3, 3)),
                () => FileManager.RenameRecording(null),
                () => FileManager.RemoveRecording(FileManager.Recordings[0]),
                () => FileManager.RemoveAll(),
            };
            foreach (var change in changes)
            {
                change();
                FileManager.SaveData();
                Assert.True(Store.Exists("recordings.xml"));
                // Each change, even a rename with null, is saved newest first by Date. Deleting
                // the file and saving again writes nothing, so a save clears the change flag.
                Assert.Equal(FileManager.Recordings.OrderByDescending(r => r.Date).Select(r => r.Id),
                    Store.SavedList().Elements().Select(e => (int)e.Attribute("Id")));
                Store.Delete("recordings.xml");
                FileManager.SaveData();
                Assert.False(Store.Exists("recordings.xml"));
            }

            // A write that fails leaves the change for the next save.
            FileManager.AddRecording(Memo(4, 4));
            // A directory named recordings.xml makes the file write fail. Once the directory is
            // gone, the next save writes the list, which after RemoveAll holds only memo 4.
            using (var storage = Store.Open())
                storage.CreateDirectory("recordings.xml");
            FileManager.SaveData();
            using (var storage = Store.Open())
                storage.DeleteDirectory("recordings.xml");
            FileManager.SaveData();
            Assert.Equal(4, (int)Assert.Single(Store.SavedList().Elements()).Attribute("Id"));
        }

        [Fact]
        public void AnUnreadableListIsKeptAsideAndItsChunksAreNotReused()
        {
            const string damaged = "<Recordings><Recording Id='0' Name='a' Date='10' Dura";
            Store.Write("recordings.xml", Encoding.UTF8.GetBytes(damaged));
            Store.Write("0-0", new byte[] { 1 });
            Store.SetFileManager("IsLoaded", false);
            // The truncated text cannot be parsed, so the list loads empty and the next id is 1.
            // That skips id 0, whose chunk 0-0 is still stored.
            FileManager.LoadData();
            Assert.Empty(FileManager.Recordings);
            Assert.Equal(1, FileManager.NextFileId());
            FileManager.AddRecording(Memo(1, 1));
            FileManager.SaveData();
            // The first save afterwards keeps the damaged text, unchanged, in recordings.bad.xml
            // beside the new list.
            using (var storage = Store.Open())
            using (var reader = new StreamReader(storage.OpenFile("recordings.bad.xml", FileMode.Open)))
                Assert.Equal(damaged, reader.ReadToEnd());
            Assert.Equal(1, (int)Assert.Single(Store.SavedList().Elements()).Attribute("Id"));
        }

        [Fact]
        public void RemoveRecordingDeletesTheChunksUpToTheFirstMissingOne()
        {
            foreach (var name in new[] { "5-0", "5-1", "5-3", "6-0" })
                Store.Write(name, new byte[] { 1 });
            var memo = Memo(5, 1);
            FileManager.AddRecording(memo);
            // Chunks 5-0 and 5-1 are deleted, and the gap at 5-2 stops the walk, so 5-3 survives;
            // 6-0 belongs to another memo.
            FileManager.RemoveRecording(memo);
            Assert.Empty(FileManager.Recordings);
            using (var storage = Store.Open())
                Assert.Equal(new[] { "5-3", "6-0" }, storage.GetFileNames().OrderBy(n => n));
        }

        [Theory]
        [InlineData(400, "0m 1s")]
        [InlineData(3723000, "2m 3s")]
        public void RightDescriptionShowsMinutesAndSeconds(int milliseconds, string shown)
        {
            // 400 ms shows as 1 s rather than 0. 3723 s is 62 min 3 s but shows as 2m, so only the
            // minutes past the hour appear.
            Assert.Equal(shown, new RecordingInfo(1, "", DateTime.Now, TimeSpan.FromMilliseconds(milliseconds)).RightDescription);
        }

        [Fact]
        public void ConvertersMapToVisibility()
        {
            var empty = new EmptyToShowConverter();
            Assert.Equal(Visibility.Collapsed, empty.Convert(2, null, null, CultureInfo.InvariantCulture));
            Assert.Equal(Visibility.Visible, empty.Convert(0, null, null, CultureInfo.InvariantCulture));
            // A string holding 2 is not counted and maps the same way as 0.
            Assert.Equal(Visibility.Visible, empty.Convert("2", null, null, CultureInfo.InvariantCulture));

            var boolean = new BooleanToVisibilityConverter();
            Assert.Equal(Visibility.Visible, boolean.Convert(true, null, null, CultureInfo.InvariantCulture));
            // Parameter "1" inverts the mapping, and ConvertBack undoes Convert for both
            // parameters and both values.
            Assert.Equal(Visibility.Collapsed, boolean.Convert(true, null, "1", CultureInfo.InvariantCulture));
            foreach (var parameter in new[] { null, "1" })
                foreach (var value in new[] { true, false })
                    Assert.Equal(value, boolean.ConvertBack(boolean.Convert(value, null, parameter, null), null, parameter, null));
        }

        [Fact]
        public void GetVariableSafelyFallsBackOnAMissingKeyOrAnotherType()
        {
            IsolatedStorageSettings.ApplicationSettings["RuleTests"] = "text";
            Assert.Equal("text", Utils.GetVariableSafely("RuleTests", "fallback"));
            // A stored string does not match an int fallback, so the fallback comes back, just as
            // for a missing key.
            Assert.Equal(5, Utils.GetVariableSafely("RuleTests", 5));
            Assert.Equal(5, Utils.GetVariableSafely("RuleTests missing", 5));
        }
    }
}
