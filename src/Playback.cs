/*
 * Plays audio through one streaming sound instance at the microphone's sample rate in mono, so
 * recorded bytes play back at their own speed. An in-memory take is submitted as one buffer. A
 * stored memo is read part by part from the isolated-storage files named "id-0", "id-1" and so on,
 * which the Recorder writes. Three parts are queued up front. Each BufferNeeded event then reads
 * one more part, until the queue runs dry and the playing flag is cleared. mCurrentInfo is the
 * memo being played or paused, and its IsPlaying flag is kept in step with the player.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;
using System.IO.IsolatedStorage;
using System.IO;


namespace QuickRecorder
{
	class Playback
	{
		private DynamicSoundEffectInstance playback;
        private RecordingInfo mCurrentInfo;
        /// <summary>
        /// Number of the next file part to read for mCurrentInfo.
        /// </summary>
        private int mCurrentInfoPart;
        
        public Playback()
		{
			playback = new DynamicSoundEffectInstance(Microphone.Default.SampleRate, AudioChannels.Mono);
			playback.BufferNeeded += new EventHandler<EventArgs>(OnPlaybackBufferNeeded);
		}

		// submit a new buffer and start playback before the existing buffers have finished playing
		private void OnPlaybackBufferNeeded(object sender, EventArgs e)
		{
			// stop the playback if the XNA Framework queue is empty
			if (playback.PendingBufferCount == 0)
			{
				StopUI();
				return;
			}

            // 読み込みはファイル先読み戦略で良し.
            // 再生しない場合は、ファイルの切り替えをしない
            if (mCurrentInfo != null)
            {
                var fileName = mCurrentInfo.Id.ToString() + "-" + mCurrentInfoPart.ToString();
                mCurrentInfoPart++;
                SubmitBuffer(fileName);
            }
		}


        /// <summary>
        /// Loads one whole part file into a single buffer. A name with no file is skipped, and
        /// returns false.
        /// </summary>
        private bool SubmitBuffer(string fileName)
        {
            using (var storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storageFile.FileExists(fileName))
                {
                    using (var fs = storageFile.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        var buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        playback.SubmitBuffer(buffer);
                    }
                    return true; // continue
                }
            }
            return false; // end
        }


		/// <summary>
		/// Clearing mCurrentInfo here is what stops the BufferNeeded handler from reading further
		/// parts.
		/// </summary>
		private void StopUI()
		{
			PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
            if (mCurrentInfo != null)
            {
                mCurrentInfo.IsPlaying = false;
                mCurrentInfo = null;
            }
		}

        /// <summary>
        /// Stops the player only when it isn't already stopped.
        /// </summary>
        internal void Stop()
        {
            StopUI();
            if (playback.State != SoundState.Stopped)
            {
                playback.Stop();
            }
        }

        internal void Play(byte[] buffer)
		{
			Stop();

			if (buffer != null)
			{
				playback.SubmitBuffer(buffer);
				playback.Play();
				PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
			}
		}

        /// <summary>
        /// mCurrentInfo is kept, so that a later Play with the same memo resumes from where it
        /// stopped instead of starting over.
        /// </summary>
        internal void Pause()
        {
            playback.Pause();
            if (mCurrentInfo != null)
            {
                mCurrentInfo.IsPlaying = false;
            }
        }

        internal void Play(RecordingInfo info)
        {
            // Resuming needs both the same memo object and a paused player.
            if (mCurrentInfo == info && playback.State == SoundState.Paused)
            {
                mCurrentInfo.IsPlaying = true;
                playback.Resume();
                return;
            }

            Stop();

            using (var storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Reading starts over at part 0. For id 4, parts "4-0", "4-1" and "4-2" are queued
                // before Play, and "4-3" is read on the first BufferNeeded.
                mCurrentInfoPart = 0;

                var fileName = info.Id.ToString() + "-" + mCurrentInfoPart.ToString();
                mCurrentInfoPart++;
                SubmitBuffer(fileName);

                fileName = info.Id.ToString() + "-" + mCurrentInfoPart.ToString();
                mCurrentInfoPart++;
                SubmitBuffer(fileName);

                fileName = info.Id.ToString() + "-" + mCurrentInfoPart.ToString();
                mCurrentInfoPart++;
                SubmitBuffer(fileName);

                playback.Play();

                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                info.IsPlaying = true;
                mCurrentInfo = info;
            }
        }
    }
}
