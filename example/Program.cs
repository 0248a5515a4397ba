// Does the phone's part for a person: launches the app, then reads one user's action a line from
// standard input until input ends or "back" (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using QuickRecorder;

// The named elements are looked up once after launch and reused for every input line; a cast
// throws if a name finds an element of another type.
var page = Phone.Launch();
var pivot = (Pivot)page.FindName("mPivot");
var list = (ListBox)page.FindName("mListBox");
var toggle = (ToggleButton)page.FindName("toggleButton");
var recordArea = ((Panel)page.FindName("ContentPanel")).Children[0];

string line;
while ((line = Console.ReadLine()) != null)
{
    // At most three parts, so a name keeps its spaces: "rename 2 my memo" gives rename, 2 and "my
    // memo".
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (words.Length == 0)
        continue;
    // Numbers are 1-based; with three rows, "play 4" or "play x" leaves memo null, so the guarded
    // cases below don't match and the plain play, rename and delete cases further down report the
    // missing memo.
    var memo = words.Length > 1 && int.TryParse(words[1], out var number) && number >= 1 && number <= list.Items.Count
        ? (FrameworkElement)list.Items[number - 1] : null;
    switch (words[0])
    {
        case "press":
            Phone.Press(recordArea);
            break;
        case "release":
            Phone.Release(recordArea);
            break;
        case "say":
            // Everything after "say" is the file's path, spaces included.
            Phone.Say(File.ReadAllBytes(line.Trim().Substring(3).Trim()));
            break;
        case "wait":
            // Invariant culture, so "wait 1.5" runs the timers for one and a half seconds whatever
            // the locale.
            Phone.Run(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
            break;
        case "toggle":
            Phone.Tap(toggle);
            break;
        case "swipe":
            Phone.Swipe(pivot);
            break;
        case "list":
            Console.WriteLine("page: " + ((PivotItem)pivot.Items[pivot.SelectedIndex]).Header);
            Console.WriteLine(toggle.Content + ": " + (toggle.IsChecked == true ? "on" : "off"));
            for (var i = 0; i < list.Items.Count; i++)
            {
                var row = (FrameworkElement)list.Items[i];
                var texts = ((Panel)row.FindName("RecordingGrid")).Children.OfType<TextBlock>().Select(text => text.Text);
                Console.WriteLine((i + 1) + ". " + string.Join("  ", texts) + (((RecordingInfo)row.DataContext).IsPlaying ? "  playing" : ""));
            }
            break;
        case "play" when memo != null:
            // The memo row is taken as a panel and its first direct Button child is tapped.
            Phone.Tap(((Panel)memo).Children.OfType<Button>().First());
            break;
        case "rename" when memo != null:
            // A hold gives the row's context menu; after the name is typed into the row's box, a
            // tap elsewhere raises LostFocus on the control that last took focus. A missing name
            // types an empty string.
            Phone.Tap(MenuItem(Phone.Hold(memo), "rename"));
            Phone.Type((TextBox)memo.FindName("mInputTextBox"), words.ElementAtOrDefault(2) ?? "");
            Phone.TapElsewhere();
            break;
        case "delete" when memo != null:
            Phone.Tap(MenuItem(Phone.Hold(memo), "delete"));
            break;
        case "deleteall":
            Phone.Tap(MenuItem(Phone.Hold(list), "delete all"));
            break;
        case "start":
            // Leaving by Start and coming back; Deactivate also saves the settings.
            Phone.Deactivate();
            Phone.Activate();
            break;
        case "back":
            // Return ends the top-level program, so no later line is read.
            Phone.Close();
            return;
        case "play":
        case "rename":
        case "delete":
            Console.WriteLine("no memo " + words.ElementAtOrDefault(1) + " in the list");
            break;
        default:
            Console.WriteLine("unknown command: " + words[0]);
            break;
    }
}

// First throws when no item has exactly that header.
static MenuItem MenuItem(ContextMenu menu, string header)
{
    return menu.Items.OfType<MenuItem>().First(item => (string)item.Header == header);
}
