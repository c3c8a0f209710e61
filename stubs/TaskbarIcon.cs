// Stand-in for the tray-icon library's TaskbarIcon (Hardcodet.Wpf.TaskbarNotification), which no registry here serves:
// only what the program and its XAML use, with the notification-area work handed to Windows Forms' NotifyIcon.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification.Interop;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Same order as Windows Forms' ToolTipIcon, so one casts to the other.
    /// </summary>
    public enum BalloonIcon { None, Info, Warning, Error }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent PreviewTrayPopupOpenEvent = EventManager.RegisterRoutedEvent(
            "PreviewTrayPopupOpen", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        public static readonly RoutedEvent PreviewTrayToolTipOpenEvent = EventManager.RegisterRoutedEvent(
            "PreviewTrayToolTipOpen", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        public static readonly RoutedEvent TrayToolTipCloseEvent = EventManager.RegisterRoutedEvent(
            "TrayToolTipClose", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();
        // While it runs, a hover is under way; it ends once the cursor has left where the last MouseMove found it.
        private readonly DispatcherTimer hoverTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private System.Drawing.Point hoverPosition;
        private ImageSource iconSource;

        public TaskbarIcon()
        {
            notifyIcon.MouseDown += (sender, e) =>
            {
                if (e.Button == Forms.MouseButtons.Middle)
                    DMWorkaround_OnMouseEvent(MouseEvent.IconMiddleMouseDown);
            };
            notifyIcon.MouseUp += (sender, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right)
                    DMWorkaround_OnMouseEvent(MouseEvent.IconRightMouseUp);
                else if (e.Button == Forms.MouseButtons.Middle)
                    DMWorkaround_OnMouseEvent(MouseEvent.IconMiddleMouseUp);
            };
            notifyIcon.MouseDoubleClick += (sender, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left)
                    DMWorkaround_OnMouseEvent(MouseEvent.IconDoubleClick);
            };
            notifyIcon.MouseMove += NotifyIcon_MouseMove;
            hoverTimer.Tick += HoverTimer_Tick;
        }

        public event RoutedEventHandler PreviewTrayPopupOpen
        {
            add { AddHandler(PreviewTrayPopupOpenEvent, value); }
            remove { RemoveHandler(PreviewTrayPopupOpenEvent, value); }
        }
        public event RoutedEventHandler PreviewTrayToolTipOpen
        {
            add { AddHandler(PreviewTrayToolTipOpenEvent, value); }
            remove { RemoveHandler(PreviewTrayToolTipOpenEvent, value); }
        }
        public event RoutedEventHandler TrayToolTipClose
        {
            add { AddHandler(TrayToolTipCloseEvent, value); }
            remove { RemoveHandler(TrayToolTipCloseEvent, value); }
        }
        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// A pack resource (.ico); setting it shows the icon in the notification area.
        /// </summary>
        public ImageSource IconSource
        {
            get { return iconSource; }
            set
            {
                iconSource = value;
                using (var stream = Application.GetResourceStream(new Uri(value.ToString())).Stream)
                {
                    notifyIcon.Icon = new System.Drawing.Icon(stream);
                }
                notifyIcon.Visible = true;
            }
        }

        public UIElement TrayPopup
        {
            get { return TrayPopupResolved?.Child; }
            set
            {
                if (TrayPopupResolved == null)
                {
                    // Stays open until the program closes it itself.
                    TrayPopupResolved = new Popup { Placement = PlacementMode.AbsolutePoint, AllowsTransparency = true, StaysOpen = true };
                }
                TrayPopupResolved.Child = value;
            }
        }

        public Popup TrayPopupResolved { get; private set; }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            notifyIcon.ShowBalloonTip(5000, title, message, (Forms.ToolTipIcon)symbol);
        }

        /// <summary>
        /// The one handler of the icon's mouse events: double-click, the context menu on right-click, and the
        /// popup on middle-click unless a PreviewTrayPopupOpen handler marks it handled.
        /// </summary>
        protected void DMWorkaround_OnMouseEvent(MouseEvent me)
        {
            System.Drawing.Point cursor = Forms.Control.MousePosition;
            Point position = TrayInfo.GetDeviceCoordinates(new Point(cursor.X, cursor.Y));
            switch (me)
            {
                case MouseEvent.IconDoubleClick:
                    RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent));
                    break;
                case MouseEvent.IconRightMouseUp:
                    if (ContextMenu == null)
                        break;
                    ContextMenu.Placement = PlacementMode.AbsolutePoint;
                    ContextMenu.HorizontalOffset = position.X;
                    ContextMenu.VerticalOffset = position.Y;
                    ContextMenu.IsOpen = true;
                    // In the foreground, the menu closes when the user clicks elsewhere.
                    if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                        SetForegroundWindow(source.Handle);
                    break;
                case MouseEvent.IconMiddleMouseUp:
                    var args = new RoutedEventArgs(PreviewTrayPopupOpenEvent);
                    RaiseEvent(args);
                    if (args.Handled || TrayPopupResolved == null)
                        break;
                    TrayPopupResolved.HorizontalOffset = position.X;
                    TrayPopupResolved.VerticalOffset = position.Y;
                    TrayPopupResolved.IsOpen = true;
                    break;
            }
        }

        // NotifyIcon has no tooltip open and close events: hovering is told from its MouseMove and a timer.
        private void NotifyIcon_MouseMove(object sender, Forms.MouseEventArgs e)
        {
            hoverPosition = Forms.Control.MousePosition;
            if (hoverTimer.IsEnabled || (TrayPopupResolved?.IsOpen ?? false) || (ContextMenu?.IsOpen ?? false))
                return;
            // Unlike the library, which opens its own tray tooltip after this preview event, this
            // stub only raises the event and shows nothing itself.
            RaiseEvent(new RoutedEventArgs(PreviewTrayToolTipOpenEvent));
            hoverTimer.Start();
        }

        private void HoverTimer_Tick(object sender, EventArgs e)
        {
            if (Forms.Control.MousePosition == hoverPosition)
                return;
            hoverTimer.Stop();
            // Here the close event follows the cursor leaving the hover spot, not the closing of a
            // shown tooltip as in the library.
            RaiseEvent(new RoutedEventArgs(TrayToolTipCloseEvent));
        }

        public void Dispose()
        {
            hoverTimer.Stop();
            notifyIcon.Dispose();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public enum MouseEvent { IconRightMouseUp, IconMiddleMouseDown, IconMiddleMouseUp, IconDoubleClick }

    /// <summary>
    /// The taskbar's edge and rectangle, as the shell reports them.
    /// </summary>
    public class AppBarInfo
    {
        /// <summary>
        /// The ABE_ values of APPBARDATA.uEdge, in their order.
        /// </summary>
        public enum ScreenEdge { Left, Top, Right, Bottom }

        private const int ABM_GETTASKBARPOS = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left, top, right, bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [DllImport("shell32.dll")]
        private static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        private APPBARDATA data;

        public void GetSystemTaskBarPosition()
        {
            data = new APPBARDATA { cbSize = Marshal.SizeOf<APPBARDATA>() };
            SHAppBarMessage(ABM_GETTASKBARPOS, ref data);
        }

        public ScreenEdge Edge => (ScreenEdge)data.uEdge;

        /// <summary>
        /// The taskbar's own rectangle, in screen pixels.
        /// </summary>
        public System.Drawing.Rectangle WorkArea =>
            System.Drawing.Rectangle.FromLTRB(data.rc.left, data.rc.top, data.rc.right, data.rc.bottom);
    }
}
