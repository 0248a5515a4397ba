/*
 * Drives the Example program as a separate process through text commands on standard input and
 * reads its screen from standard output, checking that state survives a relaunch. The first launch
 * turns save mode on, records one take, renames memo 1 and swipes to the memos page, then must
 * exit with code 0. The second launch must open on that page, in that mode, with the renamed memo
 * listed first.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace QuickRecorder.Tests
{
    public class ExampleTests
    {
        private static Process Start()
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(info);
        }

        [Fact]
        public void ANewLaunchShowsTheRenamedMemoInSaveModeOnTheMemosPage()
        {
            var pcm = Path.GetTempFileName();
            File.WriteAllBytes(pcm, new byte[44100]);
            // The tick suffix keeps the name unique, so a memo left by an earlier run cannot
            // satisfy the final check.
            var name = "memo" + DateTime.Now.Ticks;

            using (var first = Start())
            {
                first.StandardInput.WriteLine("list");
                var page = first.StandardOutput.ReadLine();
                var toggle = first.StandardOutput.ReadLine();
                if (toggle == "repeat: on")
                    first.StandardInput.WriteLine("toggle");
                first.StandardInput.WriteLine("press\nsay " + pcm + "\nwait 0.3\nrelease\nrename 1 " + name);
                first.StandardInput.WriteLine(page == "page: record" ? "swipe" : "swipe\nswipe");
                first.StandardInput.WriteLine("back");
                // Reading the output to its end before WaitForExit keeps a full output pipe from
                // blocking the exit.
                first.StandardOutput.ReadToEnd();
                first.WaitForExit();
                Assert.Equal(0, first.ExitCode);
            }

            using (var second = Start())
            {
                second.StandardInput.WriteLine("list\nback");
                var screen = second.StandardOutput.ReadToEnd().Split('\n');
                Assert.Equal(new[] { "page: memos", "repeat: off" }, screen[..2]);
                Assert.StartsWith("1. " + name + "  ", screen[2]);
            }
        }
    }
}
