using System;
using System.Windows;
using Microsoft.Xna.Framework;

namespace QuickRecorder
{
    /// <summary>
    /// This class provides the managed XNA wrapper for the native XNA update that updates
    /// libraries and checks for input and device changes.
    /// </summary>
    public class XnaFrameworkDispatcherService: IApplicationService
    {
        private readonly System.Windows.Threading.DispatcherTimer timer;

        public XnaFrameworkDispatcherService()
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            // 333333 ticks is about 33 ms, close to 30 updates a second. XNA audio such as the
            // Microphone and DynamicSoundEffectInstance events needs FrameworkDispatcher.Update to
            // be pumped regularly inside a Silverlight app.
            timer.Interval = TimeSpan.FromTicks(333333);
            timer.Tick += OnTimerTick;

            // One update is pumped at once so that XNA objects created before the timer starts can
            // be used.
            FrameworkDispatcher.Update();
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            timer.Start();
        }

        void IApplicationService.StopService()
        {
            timer.Stop();
        }
            

        private void OnTimerTick(object sender, EventArgs args)
        {
            FrameworkDispatcher.Update();
        }
    }

}
