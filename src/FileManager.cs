using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;

namespace QuickRecorder {
  internal class FileManager {
    static int mId;
    static bool modified;
    // Set when the stored list could not be read, until a save has kept that file aside.
    static bool unreadable;
    public static ObservableCollection<RecordingInfo> Recordings { get; private set; }
    static bool IsLoaded { get; set; }
    static FileManager() {
      IsLoaded = false;
      Recordings = new ObservableCollection<RecordingInfo>();
    }
    internal static int NextFileId() {
      // Numbers only move forward: mId is raised past the highest Id in the list, so with Ids 3
      // and 7 it returns 8 and the next call 9, even after recordings are deleted. An Id whose
      // chunks are still stored, as after an unreadable list, is skipped too.
      foreach (RecordingInfo recording in Recordings)
        if (mId <= recording.Id)
          mId = recording.Id + 1;
      using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
        while (storage.FileExists(mId + "-0"))
          mId++;
      return mId++;
    }
    internal static void LoadData() {
      if (IsLoaded)
        return;
      // Set before reading, so a missing or unreadable file still counts as loaded and later calls
      // never retry or wipe the list.
      IsLoaded = true;
      Recordings.Clear();
      try {
        using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
          if (storage.FileExists("recordings.xml"))
            using (var stream = new StreamReader(new IsolatedStorageFileStream("recordings.xml", System.IO.FileMode.Open, storage))) {
              var recordings = XElement.Parse(stream.ReadToEnd());
              try {
                // Date and Duration are stored as raw ticks; a missing or non-numeric attribute
                // throws inside the loop, keeping the items added before it.
                var items = recordings.Descendants("Recording").Select(xmlRecording => new RecordingInfo(
                  (int)xmlRecording.Attribute("Id"),
                  (string)xmlRecording.Attribute("Name"),
                  new DateTime((long)xmlRecording.Attribute("Date")),
                  new TimeSpan((long)xmlRecording.Attribute("Duration"))
                ));
                foreach (var item in items)
                  Recordings.Add(item);
              } catch {
                unreadable = true;
              }
            }
      } catch {
        unreadable = true;
      }
    }
    internal static void SaveData() {
      // Nothing is written unless Add, Rename or Remove ran since the last save that succeeded.
      if (!modified)
        return;
      try {
        using (var storage = IsolatedStorageFile.GetUserStoreForApplication()) {
          // A list that could not be read is kept as recordings.bad.xml before it is overwritten.
          if (unreadable && storage.FileExists("recordings.xml"))
            storage.CopyFile("recordings.xml", "recordings.bad.xml", true);
          unreadable = false;
          var xml = new XElement("Recordings");
          // Newest first, matching the order AddRecording inserts at.
          var recordings = from r in Recordings orderby r.Date descending select r;
          foreach (var recording in recordings) {
            var xmlRecording = new XElement("Recording",
              new XAttribute("Id", recording.Id),
              new XAttribute("Name", recording.Name),
              new XAttribute("Date", recording.Date.Ticks),
              new XAttribute("Duration", recording.Duration.Ticks)
            );
            xml.Add(xmlRecording);
          }
          // FileMode.Create truncates the old file, so the whole list is rewritten each time.
          using (var stream = new StreamWriter(new IsolatedStorageFileStream("recordings.xml", FileMode.Create, storage)))
            xml.Save(stream);
          modified = false;
        }
      } catch {
      }
    }
    internal static void AddRecording(RecordingInfo info) {
      modified = true;
      Recordings.Insert(0, info);
    }
    /// <summary>
    /// The name is changed on the object itself; this only marks the list for saving.
    /// </summary>
    internal static void RenameRecording(RecordingInfo recordingInfo) {
      modified = true;
    }
    internal static void RemoveRecording(RecordingInfo info) {
      modified = true;
      Recordings.Remove(info);
      try {
        using (var storage = IsolatedStorageFile.GetUserStoreForApplication()) {
          var i = 0;
          // Audio chunks are named "Id-0", "Id-1", and so on; deletion stops at the first missing
          // index, so chunks past a gap stay.
          while (true) {
            var fileName = info.Id + "-" + i;
            if (!storage.FileExists(fileName))
              break;
            storage.DeleteFile(fileName);
            i++;
          }
        }
      } catch {
      }
    }
    internal static void RemoveAll() {
      modified = true;
      // Copied first because Clear empties the collection the loop needs.
      var recordings = Recordings.ToArray();
      Recordings.Clear();
      foreach (var recording in recordings) {
        try {
          using (var storage = IsolatedStorageFile.GetUserStoreForApplication()) {
            var i = 0;
            while (true) {
              var fileName = recording.Id + "-" + i;
              if (!storage.FileExists(fileName))
                break;
              storage.DeleteFile(fileName);
              i++;
            }
          }
        } catch {
        }
      }
    }
  }
}
