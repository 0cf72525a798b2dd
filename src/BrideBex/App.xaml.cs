using System;
using System.Windows;

namespace BrideBex {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		public App() {
            // Set in the constructor so the key is in place before any window, and so any chart
            // surface, is created.
            SciChart.Charting.Visuals.SciChartSurface.SetRuntimeLicenseKey("<SCICHART_RUNTIME_LICENSE_KEY>");
		}

        /// <summary>
        /// Application startup - sets the culture and shows the splash window.
        /// </summary>
        /// <param name="sender">Sender Objec</param>
        /// <param name="e">Event arguments</param>
        private void Application_Startup(object sender, StartupEventArgs e) {
            // Only the current thread's CurrentCulture is fixed to en-US; CurrentUICulture keeps
            // the machine setting.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            SplashWindow startupWindow = new SplashWindow();
            startupWindow.Show();
        }

		/// <summary>
		/// Event handler that will display notification upon an unhandled exception occuring in the application and will terminate the now invalid application execution
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
			CrashWindow crashWindow = new CrashWindow(e.Exception);
			crashWindow.ShowDialog();
			// Marking the exception handled stops WPF's default termination. ShowDialog has
			// already returned, so Shutdown runs only after the user closes the crash window.
			e.Handled = true;
			this.Shutdown();
		}
	}
}
