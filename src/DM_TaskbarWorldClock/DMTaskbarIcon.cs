namespace DM_TaskbarWorldClock
{
    // Sadly not all features of library available when Override-ing TaskbarIcon

    class DMTaskbarIcon : Hardcodet.Wpf.TaskbarNotification.TaskbarIcon
    {
        /// <summary>
        /// The popup is opened by replaying a middle-click down and up through the base class's
        /// mouse handler, so it follows the same path as a real click.
        /// </summary>
        public void ShowTrayPopup()
        {
            DMWorkaround_OnMouseEvent(Hardcodet.Wpf.TaskbarNotification.Interop.MouseEvent.IconMiddleMouseDown);
            DMWorkaround_OnMouseEvent(Hardcodet.Wpf.TaskbarNotification.Interop.MouseEvent.IconMiddleMouseUp);
        }
    }
}
