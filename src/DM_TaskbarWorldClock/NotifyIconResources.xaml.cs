/*
 * Code-behind for the tray icon's resource dictionary. Menu and double-click handlers open the
 * single configuration window at a given tab. The other handlers turn hovering over the icon into
 * showing a popup: the library's tooltip is cancelled and replaced by a simulated middle click
 * that opens the popup. Two flags record whether the pointer is on the icon or on the popup, and
 * the popup is closed only when both are false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;

namespace DM_TaskbarWorldClock
{
    public partial class NotifyIconResources : ResourceDictionary
    {
        /// <summary>
        /// True while the pointer is inside the clock store popup, from its MouseEnter until its
        /// MouseLeave.
        /// </summary>
        bool pIsMouseOver = false;
        /// <summary>
        /// True from the icon's tooltip opening until it closes, i.e. while the pointer rests on
        /// the icon; it also decides whether the popup may open at all.
        /// </summary>
        bool pIsDummyToolTipOpen = false;

        // Event Handlers
        //
        private void mnuExitApp_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        private void mnuShowClockConfiguration_Click(object sender, RoutedEventArgs e)
        {
            this.ShowConfigurationWindow(0);
        }
        private void mnuShowOptions_Click(object sender, RoutedEventArgs e)
        {
            this.ShowConfigurationWindow(1);
        }
        private void TaskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.ShowConfigurationWindow(0);
        }
        private void mnuShowSimulator_Click(object sender, RoutedEventArgs e)
        {
            ShowConfigurationWindow(2);
        }

        private void ShowConfigurationWindow(int tabIndex = 0)
        {
            // Only one configuration window is kept; if one is open it is brought forward and
            // tabIndex is ignored, so it stays on its current tab.
            WinConfiguration config = DMUtils.GetOpenWindow<WinConfiguration>() as WinConfiguration;
            if (config == null)
            {
                config = new WinConfiguration(tabIndex);
                config.Show();
                return;
            }
            config.Activate();
        }
        /// <summary>
        /// Closes the popup, if conditions allow.
        /// </summary>
        private void ClosePopupIfNeeded()
        {
            DMTaskbarIcon _icon =
                Application.Current.FindResource("NotifyIcon") as DMTaskbarIcon;
            // Does nothing when the resource is not a DMTaskbarIcon or no popup has been resolved
            // yet.
            if (_icon == null || _icon.TrayPopupResolved == null)
            {
                return;
            }
            // Tray popup is closed if mouse is not over either of those.
            if (pIsMouseOver == false && pIsDummyToolTipOpen == false)
            {
                _icon.TrayPopupResolved.IsOpen = false;
            }
        }
        private void DMTaskbarIcon_PreviewTrayPopupOpen(object sender, RoutedEventArgs e)
        {
            // We want PreviewTrayToolTipOpen to force TrayPopupOpen when required
            // otherwise we fire no events
            if (pIsDummyToolTipOpen == false)
            {
                // Cancels any popup opening that did not come through the hover path below, which
                // sets the flag first.
                e.Handled = true;
                return;
            }
        }
        private void TaskbarIcon_PreviewTrayToolTipOpen(object sender, RoutedEventArgs e)
        {
            pIsDummyToolTipOpen = true;

            // The tooltip itself is suppressed; the flag must already be set before ShowTrayPopup,
            // or the preview handler above would cancel the popup.
            e.Handled = true;
            (sender as DMTaskbarIcon).ShowTrayPopup();
        }
        private void DMTaskbarIcon_TrayToolTipClose(object sender, RoutedEventArgs e)
        {
            // may need to close popup, but since mouse may have moved to popup,
            // wait and try to close popup later
            this.pIsDummyToolTipOpen = false;
            // The delay continues on a thread pool thread, so the check is sent back to the UI
            // thread through the dispatcher.
            Task.Delay(100).ContinueWith(t => Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClosePopupIfNeeded();
            })));
        }
        private void ucClockStorePopup_MouseEnter(object sender, MouseEventArgs e)
        {
            this.pIsMouseOver = true;
        }
        private void ucClockStorePopup_MouseLeave(object sender, MouseEventArgs e)
        {
            this.pIsMouseOver = false;
            this.ClosePopupIfNeeded();
        }
        private void ucClockStorePopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // Checks as soon as the popup appears, in case the pointer already left the icon
                // without entering the popup; no MouseLeave would then come to close it.
                this.ClosePopupIfNeeded();
                return;
            }
        }
    }
}
