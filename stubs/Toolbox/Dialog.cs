// Stand-in for the host's UI library Toolbox: the dialog window that ImportAVCHDDll uses.
using System;
using System.Windows;

using Microsoft.Win32;

namespace Toolbox {
    /// <summary>
    /// A window that raises SystemSuspending and SystemResuming on its own thread when the
    /// system suspends and resumes.
    /// </summary>
    public class Dialog : Window {
        public static readonly RoutedEvent SystemSuspendingEvent = EventManager.RegisterRoutedEvent(
            "SystemSuspending", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog));

        public static readonly RoutedEvent SystemResumingEvent = EventManager.RegisterRoutedEvent(
            "SystemResuming", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Dialog));

        public event RoutedEventHandler SystemSuspending {
            add { AddHandler(SystemSuspendingEvent, value); }
            remove { RemoveHandler(SystemSuspendingEvent, value); }
        }

        public event RoutedEventHandler SystemResuming {
            add { AddHandler(SystemResumingEvent, value); }
            remove { RemoveHandler(SystemResumingEvent, value); }
        }

        public Dialog() {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            Closed += OnClosed;
        }

        private void OnClosed(object sender, EventArgs e) {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            RoutedEvent routedEvent = null;
            if (e.Mode == PowerModes.Suspend) {
                routedEvent = SystemSuspendingEvent;
            }
            else if (e.Mode == PowerModes.Resume) {
                routedEvent = SystemResumingEvent;
            }

            if (routedEvent != null) {
                // SystemEvents calls from its own thread, so the event is raised on the dialog's.
                Dispatcher.BeginInvoke(new Action(() => RaiseEvent(new RoutedEventArgs(routedEvent, this))));
            }
        }
    }
}
