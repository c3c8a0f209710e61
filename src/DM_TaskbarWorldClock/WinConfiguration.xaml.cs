using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace DM_TaskbarWorldClock
{
    /// <summary>
    /// Edits DMAppSettings.Shared in place: Save persists it, and closing restores what was saved, so that
    /// unsaved edits are dropped.
    /// </summary>
    public partial class WinConfiguration : Window
    {
        public WinConfiguration(int tabIndex)
        {
            InitializeComponent();
            DataContext = DMAppSettings.Shared;
            colTimeZone.ItemsSource = ClockStore.SystemTimeZones;
            tabConfiguration.SelectedIndex = tabIndex;

            DateTime now = DateTime.Now;
            dateSimulated.SelectedDate = now.Date;
            txtSimulatedTime.Text = now.ToString("HH:mm");
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A cell still being edited is written to its clock first.
            gridClocks.CommitEdit(DataGridEditingUnit.Row, true);
            DMAppSettings.Shared.Persist();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            DMAppSettings.Shared.Restore();
        }

        /// <summary>
        /// A time that does not parse leaves the last one shown.
        /// </summary>
        private void Simulator_Changed(object sender, RoutedEventArgs e)
        {
            DateTime time;
            if (dateSimulated.SelectedDate.HasValue
                && DateTime.TryParseExact(txtSimulatedTime.Text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                ucSimulatedClocks.SimulatedLocalTime = dateSimulated.SelectedDate.Value.Date + time.TimeOfDay;
            }
        }
    }
}
