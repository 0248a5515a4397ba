/*
 * Runs the app in a phone host once for the whole class and drives its page with taps, holds,
 * typed text, spoken bytes and simulated time. Results are checked in three places: the static
 * FileManager list, the stored chunk files and the visible list box. All tests share that one
 * launched page and the store it writes, and no test resets state. So each test reads counts
 * before acting and finds its new memo at index 0, where the newest take is listed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace QuickRecorder.Tests
{
    /// <summary>
    /// A phone launch is a process of its own, so the app is launched once for all these tests.
    /// </summary>
    public class LaunchedApp
    {
        public readonly MainPage Page;

        public LaunchedApp()
        {
            Store.Clean();
            // Clean marks the list as loaded; clearing the flag again makes the launch below load
            // from the just-emptied store.
            Store.SetFileManager("IsLoaded", false);
            Page = (MainPage)Phone.Launch();
        }
    }

    public class PhoneTests : IClassFixture<LaunchedApp>
    {
        private readonly MainPage page;
        private readonly UIElement recordArea;
        private readonly ListBox list;

        public PhoneTests(LaunchedApp app)
        {
            page = app.Page;
            recordArea = ((Panel)page.FindName("ContentPanel")).Children[0];
            list = (ListBox)page.FindName("mListBox");
        }

        /// <summary>
        /// Seeding Random with 1 gives the same bytes for the same length: Pcm(2) is (int)(2 *
        /// 44100) * 2 = 176400 bytes, and Pcm(0.5) is 44100 bytes.
        /// </summary>
        private static byte[] Pcm(double seconds)
        {
            var pcm = new byte[(int)(seconds * 44100) * 2];
            new Random(1).NextBytes(pcm);
            return pcm;
        }

        /// <summary>
        /// Taps the toggle only when the mode differs, so calling it in the current mode changes
        /// nothing.
        /// </summary>
        private void Mode(bool repeat)
        {
            if (page.RepeatMode != repeat)
                Phone.Tap((ToggleButton)page.FindName("toggleButton"));
            Assert.Equal(repeat, page.RepeatMode);
        }

        /// <summary>
        /// Always records in save mode, so the memo returned from index 0 is the take just added.
        /// </summary>
        private RecordingInfo Record(byte[] pcm)
        {
            Mode(false);
            Phone.Press(recordArea);
            Phone.Say(pcm);
            Phone.Run(TimeSpan.FromMilliseconds(300));
            Phone.Release(recordArea);
            return FileManager.Recordings[0];
        }

        /// <summary>
        /// Concatenates the files id-0, id-1 and so on in order and stops at the first missing
        /// index, so a memo with no id-0 file yields an empty array.
        /// </summary>
        private static byte[] Chunks(int id)
        {
            var bytes = new MemoryStream();
            using (var storage = Store.Open())
                for (var i = 0; storage.FileExists(id + "-" + i); i++)
                    using (var file = storage.OpenFile(id + "-" + i, FileMode.Open))
                        file.CopyTo(bytes);
            return bytes.ToArray();
        }

        private static MenuItem MenuItem(UIElement element, string header)
        {
            // Single throws unless the held element's menu has exactly one item with that header.
            return Phone.Hold(element).Items.OfType<MenuItem>().Single(item => (string)item.Header == header);
        }

        [Fact]
        public void RepeatModePlaysTheTakeBackWithoutAddingIt()
        {
            var count = FileManager.Recordings.Count;
            Mode(true);
            Phone.Press(recordArea);
            Phone.Say(Pcm(2));
            Phone.Run(TimeSpan.FromMilliseconds(300));
            Phone.Release(recordArea);
            Assert.Equal(count, FileManager.Recordings.Count);
            // A take in repeat mode adds nothing to the list, and idle detection is off while it
            // is handled. It is still off 1.5 s after release and is on again by 3 s.
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.UserIdleDetectionMode);
            Phone.Run(TimeSpan.FromSeconds(1.5));
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.UserIdleDetectionMode);
            Phone.Run(TimeSpan.FromSeconds(1.5));
            Assert.Equal(IdleDetectionMode.Enabled, PhoneApplicationService.Current.UserIdleDetectionMode);
        }

        [Fact]
        public void SaveModeWritesTheTakeInChunksAndListsItOnTop()
        {
            var pcm = Pcm(12);
            Mode(true);
            // Starting from repeat mode, one tap on the toggle must switch to save mode.
            Phone.Tap((ToggleButton)page.FindName("toggleButton"));
            Assert.False(page.RepeatMode);
            var memo = Record(pcm);
            Assert.Same(memo, ((FrameworkElement)list.Items[0]).DataContext);
            Assert.Equal(memo.Date.ToString(), memo.Name);
            Assert.Equal(12, memo.Duration.TotalSeconds, 1);
            // Twelve seconds of input is 1058400 bytes. Exactly chunks 0 and 1 must exist, and
            // joined they must equal the input byte for byte.
            Assert.Equal(new[] { true, true, false }, new[] { 0, 1, 2 }.Select(i => Store.Exists(memo.Id + "-" + i)));
            Assert.Equal(pcm, Chunks(memo.Id));
        }

        [Fact]
        public void AReleaseWithin500msKeepsRecording()
        {
            Mode(false);
            var count = FileManager.Recordings.Count;
            Phone.Press(recordArea);
            Phone.Release(recordArea);
            // A release straight after the press adds nothing: the take keeps running, and the
            // bytes said afterwards form the whole memo once the later release ends it.
            Assert.Equal(count, FileManager.Recordings.Count);
            var pcm = Pcm(1);
            Phone.Say(pcm);
            Phone.Run(TimeSpan.FromMilliseconds(300));
            Phone.Release(recordArea);
            Assert.Equal(count + 1, FileManager.Recordings.Count);
            Assert.Equal(pcm, Chunks(FileManager.Recordings[0].Id));
        }

        [Fact]
        public void AMemoPlaysPausesResumesAndEnds()
        {
            var memo = Record(Pcm(2));
            var play = ((Panel)list.Items[0]).Children.OfType<Button>().Single();
            Phone.Tap(play);
            Assert.True(memo.IsPlaying);
            Phone.Run(TimeSpan.FromSeconds(1.2));
            Phone.Tap(play);
            Assert.False(memo.IsPlaying);
            Phone.Run(TimeSpan.FromSeconds(2));
            Assert.False(memo.IsPlaying);
            Phone.Tap(play);
            Assert.True(memo.IsPlaying);
            // What was left after the pause, 0.8 s, ends it; from the start it would play 2 s.
            Phone.Run(TimeSpan.FromSeconds(1.4));
            Assert.False(memo.IsPlaying);
        }

        [Fact]
        public void RenameChangesTheNameAndStartWritesIt()
        {
            var memo = Record(Pcm(0.5));
            var row = (FrameworkElement)list.Items[0];
            Phone.Tap(MenuItem(row, "rename"));
            // The rename item must show the row's text box. Tapping elsewhere commits the typed
            // name to the memo and to the first text block in the row.
            var box = (TextBox)row.FindName("mInputTextBox");
            Assert.Equal(Visibility.Visible, box.Visibility);
            Phone.Type(box, "groceries");
            Phone.TapElsewhere();
            Assert.Equal("groceries", memo.Name);
            Assert.Equal("groceries", ((Panel)row.FindName("RecordingGrid")).Children.OfType<TextBlock>().First().Text);
            // The deactivate and activate round trip must leave recordings.xml holding the new
            // name under this memo's id.
            Phone.Deactivate();
            Phone.Activate();
            Assert.Equal("groceries", (string)Store.SavedList().Elements().First(e => (int)e.Attribute("Id") == memo.Id).Attribute("Name"));
        }

        [Fact]
        public void DeleteRemovesOneMemoAndDeleteAllAsksFirst()
        {
            var first = Record(Pcm(0.5));
            var second = Record(Pcm(0.5));
            // The top row is the newer take, so this deletes second; its chunks go and first's
            // chunks stay.
            Phone.Tap(MenuItem((UIElement)list.Items[0], "delete"));
            Assert.DoesNotContain(second, FileManager.Recordings);
            Assert.Empty(Chunks(second.Id));
            Assert.NotEmpty(Chunks(first.Id));

            var input = Console.In;
            try
            {
                // The delete-all confirmation reads its answer from Console.In: cancel keeps
                // first, and ok clears the list, the list box and the chunks.
                Console.SetIn(new StringReader("cancel\n"));
                Phone.Tap(MenuItem(list, "delete all"));
                Assert.Contains(first, FileManager.Recordings);
                Console.SetIn(new StringReader("ok\n"));
                Phone.Tap(MenuItem(list, "delete all"));
            }
            finally
            {
                // Restored even when an assertion fails, so the swapped reader does not outlive
                // this test.
                Console.SetIn(input);
            }
            Assert.Empty(FileManager.Recordings);
            Assert.Empty(list.Items);
            Assert.Empty(Chunks(first.Id));
        }

        [Fact]
        public void StartDuringASaveModeTakeRegistersAndWritesIt()
        {
            Mode(false);
            var count = FileManager.Recordings.Count;
            Phone.Press(recordArea);
            Phone.Say(Pcm(1));
            // The take is still open, with no release, when the settings file is deleted and the
            // app deactivated. The round trip must register the take, write it to recordings.xml
            // and write the settings file again.
            Store.Delete("__ApplicationSettings");
            Phone.Deactivate();
            Phone.Activate();
            Assert.Equal(count + 1, FileManager.Recordings.Count);
            Assert.Contains(Store.SavedList().Elements(), e => (int)e.Attribute("Id") == FileManager.Recordings[0].Id);
            Assert.True(Store.Exists("__ApplicationSettings"));
        }
    }
}
