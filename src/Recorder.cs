/*
 * Records from the default microphone by collecting each BufferReady block into a list. A negative
 * save id keeps the whole take in memory, for up to about ten minutes, and joins it into one array
 * at stop. Any other id flushes the collected blocks to an isolated-storage file "id-n" whenever a
 * little over ten seconds have gathered, and writes the tail as the last part at stop. StartRecord
 * must come before StopRecord. Both public StopRecord overloads lead to the private one, which
 * reads the last partial block before stopping the microphone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace QuickRecorder
{
	internal class Recorder
	{
		private Microphone microphone;
		/// <summary>
		/// Time collected since the last flush to storage.
		/// </summary>
		private TimeSpan mTimeRecorded;
		private TimeSpan mTotalTimeRecorded; // max 600 sec;
		private List<byte[]> memoBufferCollection = new List<byte[]>();
		private readonly MainPage mainPage;

		/// <summary>
		/// A negative value means memory mode; otherwise it is the id used to build the part file
		/// names.
		/// </summary>
		private int mSaveId = -1;
		/// <summary>
		/// Number of the next part file, counted from 0 for each take.
		/// </summary>
		private int mCurrentPostfix;
		
		public Recorder(MainPage mainPage)
		{
			microphone = Microphone.Default;
			microphone.BufferReady += new EventHandler<EventArgs>(OnMicrophoneBufferReady);

			this.mainPage = mainPage;
		}

		private void OnMicrophoneBufferReady(object sender, EventArgs e)
		{
			var bufferSize = microphone.GetSampleSizeInBytes(microphone.BufferDuration);
			var buffer = new byte[bufferSize];
			// BufferReady can come before a whole buffer is ready, so only what GetData read is
			// kept and counted.
			Array.Resize(ref buffer, microphone.GetData(buffer));
			memoBufferCollection.Add(buffer);

			// Both counters grow by the length of this block. Only mTimeRecorded is reset after a
			// flush, so mTotalTimeRecorded becomes the take's duration.
			mTimeRecorded += microphone.GetSampleDuration(buffer.Length);
			mTotalTimeRecorded += microphone.GetSampleDuration(buffer.Length);

			if (mSaveId < 0)
			{
				if (mTimeRecorded > TimeSpan.FromMinutes(10))
				{
					// In memory mode the take is ended through the page, which then stops it and
					// plays it back.
					StopUI();
				}
			}
			else
			{
				// Example: with id 7, the first flush after a little over 10 s writes "7-0", the
				// next writes "7-1", and the tail left at stop goes to "7-2".
				if (mTimeRecorded > TimeSpan.FromSeconds(10))
				{
					// keep memory to be minimum
					try
					{
						SaveCurrent();
					}
					catch
					{
						StopUI();
					}
					// The counter is reset even when the save threw, after the take has been
					// ended.
					mTimeRecorded = TimeSpan.FromTicks(0);
				}
			}
		}

		/// <summary>
		/// Writes the collected blocks in order into one new part file, then empties the list so
		/// that memory only holds the current chunk.
		/// </summary>
		private void SaveCurrent()
		{
			var fileName = mSaveId.ToString() + "-" + mCurrentPostfix.ToString();
			mCurrentPostfix++;
			using (var storageFile = IsolatedStorageFile.GetUserStoreForApplication())
			{
				using (var fs = storageFile.CreateFile(fileName))
				{
					foreach (var b in memoBufferCollection)
					{
						fs.Write(b, 0, b.Length);
					}
				}
			}
			memoBufferCollection.Clear();
		}

		private void StopUI()
		{
			mainPage.CompleteRecording();
		}

		public bool IsRecording { get; private set; }

        internal void StartRecord()
        {
            StartRecord(-1);
        }


        /// <summary>
        /// A call while a take is running is ignored. Otherwise all counters, the block list and
        /// the part number start fresh.
        /// </summary>
        internal void StartRecord(int saveId)
		{
			if (IsRecording)
			{
				return;
			}
			IsRecording = true;
			memoBufferCollection.Clear();
			mTimeRecorded = TimeSpan.FromSeconds(0);
			mTotalTimeRecorded = TimeSpan.FromSeconds(0);

			mSaveId = saveId;
			mCurrentPostfix = 0;

			microphone.Start();
			PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
		}


        #region Stop recording
        // 録音を停止して、dataを返す.
        internal byte[] StopRecord()
        {
            byte[] data;
            StopRecord(out data);
            return data;
        }

        // 録音して、保存し、録音のidとdurationを返す.
        internal int StopRecord(out TimeSpan duration)
        {
            byte[] data;
            duration = StopRecord(out data);

            // In memory mode this is -1.
            return mSaveId;
        }

		/// <summary>
		/// When no take is running, this returns zero time and a null buffer, which is why calling
		/// StopRecord twice is harmless.
		/// </summary>
		private TimeSpan StopRecord(out byte[] buff)
		{
			buff = null;
			if (!IsRecording)
			{
				return TimeSpan.FromSeconds(0);
			}
			IsRecording = false;
			PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;

			var bufferSize = microphone.GetSampleSizeInBytes(microphone.BufferDuration);
			var lastBytes = new byte[bufferSize];
			// The data still waiting in the microphone is read before Stop so that the end of the
			// take isn't lost.
			var lastReadBytes = microphone.GetData(lastBytes);
			microphone.Stop();

            if (mSaveId < 0)
            {
                // The total is the collected buffers' lengths plus the tail. For example, 3
                // buffers of 3200 bytes and a tail of 800 give 10400 bytes.
                var length = memoBufferCollection.Sum(b => b.Length) + lastReadBytes;
                var index = 0;
                buff = new byte[length];
                for (int i = 0; i < memoBufferCollection.Count; i++)
                {
                    var buffer = memoBufferCollection[i];

                    for (int j = 0; j < buffer.Length; j++)
                    {
                        buff[index++] = buffer[j];
                    }
                }

                for (int i = 0; i < lastReadBytes; i++)
                {
                    buff[index++] = lastBytes[i];
                }
            }
            else
            {
                // save to isolatedstorage
                var fileName = mSaveId.ToString() + "-" + mCurrentPostfix.ToString();
                mCurrentPostfix++;
                using (var storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var fs = storageFile.CreateFile(fileName))
                    {
                        foreach (var b in memoBufferCollection)
                        {
                            fs.Write(b, 0, b.Length);
                        }
                        fs.Write(lastBytes, 0, lastReadBytes);
                    }
                }
            }

			memoBufferCollection.Clear();
			mTimeRecorded = TimeSpan.FromSeconds(0);

			// This total counts only the blocks that BufferReady delivered.
			return mTotalTimeRecorded;
		}

		#endregion

    }
}
