/*
 * Runs a looping animation built from the steps Step1 to Step22, where each finished step's
 * Completed handler starts the next one. The chain branches at random in three places: after Step8
 * to Step9 or Step14, after Step13 to Step1 or Step14, and after Step22 to Step1 or Step9, so it
 * never ends on its own. Play starts the chain at one of three entry points, but only when
 * Common.SettingsUtil reports that animation is enabled. Pause, Resume and Stop act on every IStep
 * placed directly in LayoutRoot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace OnMyWay.Controls
{
    public partial class BoardControl : UserControl
    {

        /// <summary>
        /// Play sets this and only Stop clears it. While it is true, further Play calls do nothing,
        /// so the chain is not started twice.
        /// </summary>
        bool isPlaying = false;

        public BoardControl()
        {
            InitializeComponent();

            Step1.Completed += (s, e) =>
            {
                // Step Two
                Step2.Begin();
            };

            Step2.Completed += (s, e) =>
            {
                // Step Three
                Step3.Begin();
            };

            Step3.Completed += (s, e) =>
            {
                // Step Four
                Step4.Begin();
            };

            Step4.Completed += (s, e) =>
            {
                // Step Five
                Step5.Begin();
            };

            Step5.Completed += (s, e) =>
            {
                // Step Six
                Step6.Begin();
            };

            Step6.Completed += (s, e) =>
            {
                // Step Seven
                Step7.Begin();
            };

            Step7.Completed += (s, e) =>
            {
                // Step Eight
                Step8.Begin();
            };

            Step8.Completed += (s, e) =>
            {
                // Step Nine or Step Fourteen
                Random r = new Random();
                // Next returns a non-negative int, so t%2 is 0 or 1 and each branch has even odds.
                // For example, t=8 picks Step9 and t=9 picks Step14.
                int t = r.Next();
                if (t%2==0)
                {
                    Step9.Begin();
                }
                else
                {
                    Step14.Begin();
                }
        
            };

            Step9.Completed += (s, e) =>
            {
                // Step Ten
                Step10.Begin();
            };

            Step10.Completed += (s, e) =>
            {
                // Step Eleven
                Step11.Begin();
            };

            Step11.Completed += (s, e) =>
            {
                // Step Twelve
                Step12.Begin();
            };

            Step12.Completed += (s, e) =>
            {
                // Step Thirteen
                Step13.Begin();
            };

            Step13.Completed += (s, e) =>
            {
                // Step One or Step Fourteen
                Random r = new Random();
                // The same coin flip applies here: an even value restarts from Step1 and an odd
                // value jumps to Step14.
                int t = r.Next();
                if( t%2==0)
                {
                    Step1.Begin();
                }
                else
                {
                    Step14.Begin();
                }
            };

            Step14.Completed += (s, e) =>
            {
                // Step Fiveteen
                Step15.Begin();
            };

            Step15.Completed += (s, e) =>
            {
                // Step Sixteen
                Step16.Begin();
            };

            Step16.Completed += (s, e) =>
            {
                // Step Seventeen
                Step17.Begin();
            };

            Step17.Completed += (s, e) =>
            {
                // Step Eighteen
                Step18.Begin();
            };

            Step18.Completed += (s, e) =>
            {
                // Step Nineteen
                Step19.Begin();
            };

            Step19.Completed += (s, e) =>
            {
                // Step Twenty
                Step20.Begin();
            };

            Step20.Completed += (s, e) =>
            {
                // Step Twenty-one
                Step21.Begin();
            };

            // Go back steps
            Step21.Completed += (s, e) =>
            {
                // Step Twenty-two
                Step22.Begin();
            };

            Step22.Completed += (s, e) =>
            {
                // Step One or Step Nine
                Random r = new Random();
                int t = r.Next();
                // This closes the loop: an even value restarts from Step1 and an odd value from
                // Step9, so Step14 is reached again only through Step8 or Step13.
                if (t%2==0)
                {
                    Step1.Begin();
                }
                else
                {
                    Step9.Begin();
                }
            };
        }

        public void Play()
        {
            if (Common.SettingsUtil.GetAnimationEnabled() && !isPlaying)
            {
                // Stop resets every step and clears isPlaying before a new entry point begins, so
                // no earlier step is left mid-run.
                this.Stop();

                Random r = new Random();
                int t = r.Next();
                // Because t is non-negative, t%3 is 0, 1 or 2 and picks Step1, Step9 or Step14
                // with even odds. For t=7, 7%3=1, which starts Step9.
                if (t%3 == 0)
                {
                    Step1.Begin();
                }
                else if (t%3 == 1)
                {
                    Step9.Begin();
                }
                else
                {
                    Step14.Begin();
                }
                
                // Pause does not clear this flag, so a Play call after Pause has no effect and
                // Resume is needed instead.
                isPlaying = true;
            }


        }

        public void Pause()
        {
            // Only direct children of LayoutRoot that implement IStep are reached; elements nested
            // deeper are not touched.
            foreach (var item in LayoutRoot.Children)
            {
                if (item is IStep)
                {
                    var step = item as IStep;
                    step.Pause();
                }
            }
        }

        public void Resume()
        {
            foreach (var item in LayoutRoot.Children)
            {
                if (item is IStep)
                {
                    var step = item as IStep;
                    step.Resume();
                }
            }
        }

        public void Stop()
        {
            foreach (var item in LayoutRoot.Children)
            {
                if (item is IStep)
                {
                    var step = item as IStep;
                    step.Stop();
                }
            }

            // This is cleared last so that a later Play call can start the chain again.
            isPlaying = false;
        }
    }
}
