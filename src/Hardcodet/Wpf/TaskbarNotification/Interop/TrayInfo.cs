using System.Windows;
using System.Windows.Interop;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    public static class SystemInfo
    {
        private static System.Windows.Point? dpiFactors;

        private static System.Windows.Point? DpiFactors
        {
            get
            {
                // do we need a lazy calculation?
                if (dpiFactors == null)
                {
                    // A temporary HwndSource supplies the device transform; the factors are read
                    // once and kept for the life of the process.
                    using (var source = new HwndSource(new HwndSourceParameters()))
                    {
                        // M11 and M22 are the horizontal and vertical scale, e.g. 1.5 and 1.5 at
                        // 150% display scaling.
                        dpiFactors = new System.Windows.Point(source.CompositionTarget.TransformToDevice.M11, source.CompositionTarget.TransformToDevice.M22);
                    }
                }

                return dpiFactors;
            }
        }

        /// <summary>
        /// Multiplication factor that converts device-independent pixels into actual screen coordinates.
        /// Used for non-reliable APIs that return coordinates that are not scaled.
        /// </summary>
        public static double DpiXFactor => DpiFactors?.X ?? 1;

        /// <summary>
        /// Multiplication factor that converts device-independent pixels into actual screen coordinates.
        /// Used for non-reliable APIs that return coordinates that are not scaled.
        /// </summary>
        public static double DpiYFactor => DpiFactors?.Y ?? 1;
    }

    public static class TrayInfo
    {
        /// <summary>
        /// Gets the point next to the taskbar where the tray area is located.
        /// </summary>
        /// <returns></returns>
        public static Point GetTrayLocation()
        {
            int padding = 2;

            AppBarInfo info = new AppBarInfo();
            info.GetSystemTaskBarPosition();

            var workArea = info.WorkArea;

            // If Edge matches none of the four cases, x and y stay 0 and the result is the origin.
            int x = 0, y = 0;
            if (info.Edge == AppBarInfo.ScreenEdge.Left)
            {
                x = workArea.Right + padding;
                y = workArea.Bottom;
            }
            else if (info.Edge == AppBarInfo.ScreenEdge.Bottom)
            {
                x = workArea.Right;
                y = workArea.Bottom - workArea.Height - padding;
            }
            else if (info.Edge == AppBarInfo.ScreenEdge.Top)
            {
                x = workArea.Right;
                y = workArea.Top + workArea.Height + padding;
            }
            else if (info.Edge == AppBarInfo.ScreenEdge.Right)
            {
                x = workArea.Right - workArea.Width - padding;
                y = workArea.Bottom;
            }
            return GetDeviceCoordinates(new Point() { X = x, Y = y });
        }



        /// <summary>
        /// Divides by the DPI factors and truncates to int: at factor 1.5, (1500, 900) becomes
        /// (1000, 600).
        /// </summary>
        public static Point GetDeviceCoordinates(Point point)
        {
            var convertedPoint = new Point()
            {
                X = (int)(point.X / SystemInfo.DpiXFactor),
                Y = (int)(point.Y / SystemInfo.DpiYFactor)
            };
            return convertedPoint;
        }
    }
}
