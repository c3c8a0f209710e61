/*
 * Builds a grid of clock rows and rebuilds it from scratch on each Refresh. The rows are an
 * optional "Local" row, then each shown clock from the settings' store, converted from the local
 * time. Refresh runs when the control becomes visible, on every one-second tick while it stays
 * visible, and whenever SimulatedLocalTime is set; hiding the control stops the timer. Font, font
 * size and the current-zone line are also reread from the settings at each refresh. AddRow appends
 * a row definition and fills up to three columns through AddCell, so rows appear in the order they
 * are added.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DM_TaskbarWorldClock
{
    /// <summary>
    /// Lists the clocks of DMAppSettings.Shared, read afresh at every refresh; refreshed every second while
    /// visible.
    /// </summary>
    public partial class UCClockStoreToolTip : UserControl
    {
        private readonly DispatcherTimer timerRefresh = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private DateTime? simulatedLocalTime;

        public UCClockStoreToolTip()
        {
            InitializeComponent();
            // The handler stays attached for the control's lifetime; Start and Stop in the
            // visibility handler decide whether ticks arrive.
            timerRefresh.Tick += (sender, e) => Refresh();
        }

        /// <summary>
        /// The local time to show instead of now; null shows now.
        /// </summary>
        public DateTime? SimulatedLocalTime
        {
            get { return simulatedLocalTime; }
            set
            {
                simulatedLocalTime = value;
                // Setting the value refreshes at once, even while the control is hidden, so a new
                // simulated time shows without waiting for a tick.
                Refresh();
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Refresh();
                timerRefresh.Start();
            }
            else
            {
                timerRefresh.Stop();
            }
        }

        private void Refresh()
        {
            DMAppSettings settings = DMAppSettings.Shared;
            DateTime localTime = simulatedLocalTime ?? DateTime.Now;

            FontFamily = new FontFamily(settings.FontFamily);
            FontSize = settings.FontSize;
            txtCurrentTimeZone.Text = TimeZoneInfo.Local.DisplayName;
            txtCurrentTimeZone.Visibility = settings.ShowCurrentTimeZone ? Visibility.Visible : Visibility.Collapsed;

            // Children and rows are both cleared, so the row index AddRow takes from
            // RowDefinitions.Count starts again at 0.
            gridClocks.Children.Clear();
            gridClocks.RowDefinitions.Clear();
            if (settings.ShowLocalClock)
            {
                // The same time is passed twice, so the local row's offset is always +0:00.
                AddRow(settings, "Local", localTime, localTime);
            }
            foreach (ClockRecord clock in settings.ClockStore.Where(c => c.ShowClock))
            {
                DateTime clockTime;
                try
                {
                    // Leaves out a clock with no zone on this system, and every clock at a local time that
                    // does not exist (skipped by a daylight saving change).
                    clockTime = TimeZoneInfo.ConvertTime(localTime, TimeZoneInfo.Local, TimeZoneInfo.FindSystemTimeZoneById(clock.TZ_ID));
                }
                catch (Exception)
                {
                    continue;
                }
                AddRow(settings, clock.ClockName, clockTime, localTime);
            }
        }

        private void AddRow(DMAppSettings settings, string clockName, DateTime clockTime, DateTime localTime)
        {
            int row = gridClocks.RowDefinitions.Count;
            gridClocks.RowDefinitions.Add(new RowDefinition());

            AddCell(row, 0, clockName);
            // For 15:05 this gives "15:05" in 24-hour form, or "3:05 PM" in the other form under
            // an English culture.
            AddCell(row, 1, clockTime.ToString(settings.Use24HClockFormat ? "HH:mm" : "h:mm tt"));
            if (settings.ShowLocalOffset)
            {
                // The offset is the difference of the two wall-clock times, so daylight saving on
                // either side is already included.
                TimeSpan offset = clockTime - localTime;
                TimeSpan size = offset.Duration();
                // The sign is written once and the positive Duration supplies the digits; 5 h 30
                // min ahead gives "+5:30", and 3 h 30 min behind gives "-3:30".
                AddCell(row, 2, String.Format("{0}{1}:{2:00}", offset < TimeSpan.Zero ? "-" : "+", (int)size.TotalHours, size.Minutes));
            }
        }

        private void AddCell(int row, int column, string text)
        {
            // The right margin is what separates the columns.
            TextBlock cell = new TextBlock { Text = text, Margin = new Thickness(0, 0, 12, 0) };
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            gridClocks.Children.Add(cell);
        }
    }
}
