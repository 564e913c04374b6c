/*
 * Shows research participants in a paged, sortable, filterable grid. The navigator drives each
 * load: it raises Navigated, which asks Service for one page of "profile" records using the
 * current filter, order and desc fields. Filter and column-header changes update those fields and
 * then navigate again. Selecting a row shows it in the property grid. The context menu or a double
 * click opens a per-account tab of cardiograms or events, and an already open tab is reused
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Cardio.Common;

namespace Cardio.Research
{
    /// <summary>
    /// View participants of the research
    /// </summary>
    public partial class Profiles : UserControl
    {
        /// <summary>
        /// Column tag sent to the service as the sort key; columnHeader_Click changes it together
        /// with desc.
        /// </summary>
        private string order = "id";
        private bool desc = false;
        /// <summary>
        /// An empty array means no filter; filter_Applied replaces it whole.
        /// </summary>
        private FilterValue[] filter = new FilterValue[0];

        public Profiles()
        {
            InitializeComponent();
            // Starts the first load, which runs through navigator_Navigated.
            navigator.Navigate();
        }

        /// <summary>
        /// Navigated to another page
        /// </summary>
        private void navigator_Navigated(object sender, NavigateEventArgs e)
        {
            try
            {
                // Fetches only the records between e.Start and e.End, sorted and filtered by the
                // shared fields.
                Range range = Service.Instance.GetRange("profile", filter, order, desc, e.Start, e.End);
                List<Profile> data = new List<Profile>();
                foreach (dynamic item in range.Items)
                    data.Add(new Profile(item, true));
                grid.ItemsSource = data;
                // Gives the navigator the server's actual start and total so its page controls
                // match the result.
                navigator.Update(range.Start, range.Total);
            }
            catch (Exception error)
            {
                // Clears the grid so rows from an earlier page do not stay visible after a failed
                // load.
                grid.ItemsSource = null;
                MessageBox.Show(Application.Current.MainWindow, error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Apply a filter
        /// </summary>
        private void filter_Applied(object sender, FilterEventArgs e)
        {
            filter = e.Values;
            // Goes back to page one, because the old page number may lie past the end of the
            // filtered result.
            navigator.Page = 1;
            navigator.Navigate();
        }

        /// <summary>
        /// Change sort order and navigate
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            const string BaseUri = "/Cardio.Common;component/Icons/chevron-";
            DataGridColumnHeader header = sender as DataGridColumnHeader;
            if (header == null)
                return;
            // Only columns with a tag can be sorted; clicks on other headers change nothing.
            string tag = (string)AttachedProperty.GetTag(header.Column);
            if (tag == null)
                return;
            // Clicking the current sort column flips its direction, and a new column starts
            // ascending: id ascending, then a click on id gives descending, and a click on another
            // column gives ascending.
            if (tag == order)
                desc = !desc;
            else
            {
                order = tag;
                desc = false;
            }
            // Each header is expected to be a StackPanel with its icon as the second child; only
            // the clicked column shows a chevron, "up" when descending and "down" when ascending.
            foreach (DataGridColumn column in grid.Columns)
            {
                StackPanel panel = column.Header as StackPanel;
                Image image = panel.Children[1] as Image;
                if (header.Column == column)
                    image.Source = new BitmapImage(new Uri(BaseUri + (desc ? "up" : "down") + ".png", UriKind.Relative));
                else
                    image.Source = null;
            }
            // Reloads with the new order but keeps the current page number.
            navigator.Navigate();
        }

        /// <summary>
        /// Show selected profile properties in the property grid
        /// </summary>
        private void grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The property grid shows a row only when exactly one item was just selected; any
            // other change clears it.
            if (e.AddedItems.Count == 1)
                propertyGrid.SelectedObject = e.AddedItems[0];
            else
                propertyGrid.SelectedObject = null;
        }

        /// <summary>
        /// Double clicked on the grid
        /// </summary>
        private void gridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click does the same as the cardiograms menu item.
            menuPatientCardiograms_Click(sender, e);
        }

        /// <summary>
        /// Context menu opening
        /// </summary>
        private void menu_Opening(object sender, ContextMenuEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            Profile profile = (Profile)row.Item;
            MenuItem cardiograms = (MenuItem)row.ContextMenu.Items[0];
            MenuItem events = (MenuItem)row.ContextMenu.Items[1];
            // Both tabs filter by the account's own records, so they are enabled only for patients;
            // role is read as a long and the cast fails on any other type.
            cardiograms.IsEnabled = events.IsEnabled = (long)profile.GetValue("role") == (long)Role.Patient;
        }

        /// <summary>
        /// Create a tab with personal cardiograms
        /// </summary>
        private void menuPatientCardiograms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow parent = (MainWindow)Application.Current.MainWindow;
                // Uses the grid's selected item rather than the row the event came from.
                Profile item = (Profile)grid.SelectedItem;
                string accountId = item.GetValue("id").ToString();
                // The tag identifies one cardiogram tab per account, so a second request focuses
                // the open tab.
                string tag = "cardiogram.profile." + accountId;
                foreach (TabItem tab in parent.tabs.Items)
                    if ((string)tab.Tag == tag)
                    {
                        parent.Tabs.SelectedItem = tab;
                        return;
                    }
                // The new view is limited to this account's records by a single accountId filter.
                FilterValue[] value = new FilterValue[] { new FilterValue { Field = new FilterField { Name = "accountId" }, Value = accountId } };
                parent.Tabs.SelectedItem = parent.AddTab(new string[] { "chart-line", "account" }, accountId, new Cardiograms(value), tag);
            }
            catch (Exception error)
            {
                MessageBox.Show(Application.Current.MainWindow, error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Create a tab with personal recorded events
        /// </summary>
        private void menuPatientEvents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow parent = (MainWindow)Application.Current.MainWindow;
                Profile item = (Profile)grid.SelectedItem;
                string accountId = item.GetValue("id").ToString();
                // Uses a different prefix from the cardiogram tag, so an account can have both
                // kinds of tab open at once.
                string tag = "event.profile." + accountId;
                foreach (TabItem tab in parent.tabs.Items)
                    if ((string)tab.Tag == tag)
                    {
                        parent.Tabs.SelectedItem = tab;
                        return;
                    }
                FilterValue[] value = new FilterValue[] { new FilterValue { Field = new FilterField { Name = "accountId" }, Value = accountId } };
                // The account id becomes the tab title, and the returned tab is selected.
                parent.Tabs.SelectedItem = parent.AddTab(new string[] { "bookmark-check", "account" }, accountId, new Events(value), tag);
            }
            catch (Exception error)
            {
                MessageBox.Show(Application.Current.MainWindow, error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
