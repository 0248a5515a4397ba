/*
 * Reads and writes application settings, replacing any exception with a fallback or a silent
 * no-op, and turns a memo id into its file name text.
 */
using System.IO.IsolatedStorage;

namespace QuickRecorder
{
	class Utils
	{
		#region Settings

		public static T GetVariableSafely<T>(string name, T fallback)
		{
			try
			{
				// A missing key or a stored value of another type throws here, and the fallback is
				// returned instead.
				return (T)IsolatedStorageSettings.ApplicationSettings[name];
			}
			catch
			{
				return fallback;
			}
		}

		internal static void SetVariableSafely<T>(string name, T value)
		{
			try
			{
				// Any failure to store the value is ignored.
				IsolatedStorageSettings.ApplicationSettings[name] = value;
			}
			catch
			{
			}
		}
		#endregion

		internal static string GetFilePathFromId(int id)
		{
			return id.ToString();
		}
	}
}
