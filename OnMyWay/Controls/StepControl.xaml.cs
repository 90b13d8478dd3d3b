/*
 * Plays one animation step. Begin makes both bars visible and starts MainStory. On completion, the
 * handler hides the bars and then passes the story's sender and arguments on to the Completed
 * delegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace OnMyWay.Controls
{
    public partial class StepControl : UserControl, IStep
    {
        public StepControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Because this is a plain delegate field, any caller can invoke it or overwrite it with =,
        /// which drops handlers that were added earlier.
        /// </summary>
        public EventHandler Completed;

        private void MainStory_Completed(object sender, EventArgs e)
        {
            this.LeftBar.Opacity = 0;
            this.RightBar.Opacity = 0;

            if (this.Completed != null)
                this.Completed(sender, e);
        }

        public void Begin()
        {
            this.LeftBar.Opacity = 1;
            this.RightBar.Opacity = 1;
            this.MainStory.Begin();
        }

        public void Pause()
        {
            if (this.MainStory.GetCurrentState() != ClockState.Filling)
            {
                this.MainStory.Pause();
            }
        }

        public void Resume()
        {
            this.MainStory.Resume();
        }

        public void Stop()
        {
            // Stopping is skipped while MainStory is Filling, that is, after it has finished and
            // is holding its final values.
            if (this.MainStory.GetCurrentState() != ClockState.Filling)
            {
                this.MainStory.Stop();
            }
        }
    }
}
