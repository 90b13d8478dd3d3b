/*
 * Plays one animation step. Begin shows the left and right bars and starts MainStory. When the
 * story completes, the bars are hidden again and the Completed delegate is invoked with the story
 * as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace OnMyWay.Controls
{
    public partial class StepBackControl : UserControl, IStep
    {
        public StepBackControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is a public delegate field rather than an event, so assigning to it with = replaces
        /// any handler already added with +=.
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
            // Pausing is skipped in the Filling state, when MainStory has finished and holds its
            // end values.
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
            if (this.MainStory.GetCurrentState() != ClockState.Filling)
            {
                this.MainStory.Stop();
            }
        }
    }
}
