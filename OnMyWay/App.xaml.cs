/*
 * Sets up the Windows Phone application. The constructor hooks global error handling, builds one
 * TransitionFrame as the root frame and shows it after its first navigation. A fresh launch
 * applies the defaults from Common.SettingsUtil. Navigation failures and unhandled exceptions only
 * break into an attached debugger.
 */
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace OnMyWay
{
    public partial class App : Application
    {
        /// <summary>
        /// This runs only on a fresh start, not when the app returns from the background, so the
        /// defaults are applied here rather than in Application_Activated.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Common.SettingsUtil.SetAnimationDefult();
            Common.SettingsUtil.SetNotifyDefult();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
                // An unhandled exception has occurred; break into the debugger
            }
        }

        #region Phone application initialization

        private bool phoneApplicationInitialized = false;

        public PhoneApplicationFrame RootFrame { get; private set; }

        private void InitializePhoneApplication()
        {
            // The guard stops a second call from creating another frame and attaching the handlers
            // twice.
            if (phoneApplicationInitialized)
                return;

            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // This runs after the first completed navigation, so the frame becomes the visible
            // root only once it holds a page. Removing the handler afterwards keeps it to a single
            // run.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
        public App()
        {
            // The handler is hooked before InitializeComponent so that errors raised while loading
            // the XAML also reach it.
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();

            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }
    }
}
