/*
 * Gives the tests short helpers over the application's isolated user store, and sets FileManager's
 * non-public static members by reflection. Test parallelization is off for the assembly because
 * every test shares that one store and FileManager's static state.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Xml.Linq;
using QuickRecorder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickRecorder.Tests
{
    /// <summary>
    /// FileManager is static and loads once per process: tests start from an empty store and an
    /// empty, loaded list.
    /// </summary>
    internal static class Store
    {
        internal static IsolatedStorageFile Open()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        internal static void Clean()
        {
            using (var storage = Open())
                foreach (var name in storage.GetFileNames())
                    storage.DeleteFile(name);
            // Resetting mId to 0 and clearing modified and unreadable keeps one test's id counter
            // and flags from reaching the next.
            FileManager.Recordings.Clear();
            SetFileManager("IsLoaded", true);
            SetFileManager("modified", false);
            SetFileManager("unreadable", false);
            SetFileManager("mId", 0);
        }

        internal static void SetFileManager(string member, object value)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            // A non-public static property of that name is tried first, then a field. A name
            // matching neither leaves GetField returning null, and the call throws.
            var property = typeof(FileManager).GetProperty(member, flags);
            if (property != null)
                property.SetValue(null, value);
            else
                typeof(FileManager).GetField(member, flags).SetValue(null, value);
        }

        internal static bool Exists(string name)
        {
            using (var storage = Open())
                return storage.FileExists(name);
        }

        internal static XElement SavedList()
        {
            // Throws if recordings.xml is absent, so call it only after a save has written the
            // file.
            using (var storage = Open())
            using (var file = storage.OpenFile("recordings.xml", FileMode.Open))
                return XElement.Load(file);
        }

        internal static void Delete(string name)
        {
            using (var storage = Open())
                storage.DeleteFile(name);
        }

        internal static void Write(string name, byte[] bytes)
        {
            using (var storage = Open())
            using (var stream = storage.CreateFile(name))
                stream.Write(bytes, 0, bytes.Length);
        }
    }
}
