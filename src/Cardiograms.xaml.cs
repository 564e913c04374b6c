/*
 * Shows a paged, sortable grid of cardiograms and acts on the selected rows. The filter, sort key
 * and direction held in the fields go with the navigator's bounds into each GetRange request, and
 * the filter control, column headers and constructor all call Navigate to reload. Context-menu
 * handlers either open a main-window tab keyed by a Tag string, reusing an open tab with the same
 * key, or add entries to the main window's download list and start it once per action.
 */
using Cardio.Common;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace Cardio.Research
{
    public partial class Cardiograms : UserControl
    {
        /// <summary>
        /// Sort key sent with each range request; a click on a column header replaces it with that
        /// column's Tag.
        /// </summary>
        private string order = "date";

        /// <summary>
        /// Starts true, so the first load is by date with desc set; a click on a different column
        /// resets it to false.
        /// </summary>
        private bool desc = true;

        /// <summary>
        /// Never null after construction, because a null argument becomes an empty array, so
        /// GetRange always receives an array.
        /// </summary>
        private FilterValue[] filter;

        public Cardiograms(FilterValue[] filter)
        {
            InitializeComponent();
            
            if (filter == null)
            {
                this.filter = new FilterValue[] { };
            }
            else
            {
                this.filter = filter;

                // A supplied filter is fixed for this view: the filter control is removed from its
                // Grid and that Grid's first column is collapsed to zero width, so filter_Applied
                // can no longer replace it.
                Grid grid = (Grid)filterControl.Parent;
                grid.Children.Remove(filterControl);
                grid.ColumnDefinitions[0].Width = new GridLength(0);
            }
                        
            navigator.Navigate();
        }
        
        public FilterValue[] Filter { get { return filter; } }

        /// <summary>
        /// Queues a "wav-" plus code download for each selected cardiogram whose file JSON has the
        /// track the code needs, then starts once. The JSON property names are the available
        /// tracks: codes 100, 102, 103 and 198 need track 100, code 299 needs 200 or 202, and any
        /// other code needs itself. For example, code 103 on a row whose file has a "100" property
        /// queues wav-103, while a row with only "200" is skipped without a message.
        /// </summary>
        private void DownloadWav(int type)
        {
            try
            {
                string t = type.ToString();

                MainWindow win = (MainWindow)Application.Current.MainWindow;

                foreach (Cardiogram item in grid.SelectedItems)
                {
                    long id = Convert.ToInt64(item.GetValue("id"));
                    
                    string[] types = JObject.Parse((string)item.GetValue("file")).Properties().Select(x => x.Name).ToArray();

                    bool exists = false;

                    switch(type)
                    {
                        case 102:
                        case 103:
                        case 198:
                        case 100: exists = types.Contains("100"); break;
                        case 299: exists = types.Contains("200") || types.Contains("202"); break;
                        default: exists = types.Contains(t); break;
                    }
                    
                    if (exists) win.Downloads.Add(id, "wav-" + t);
                }

                win.Downloads.Start();
            }
            catch (Exception ex)
            {
                // Any failure, such as file JSON that does not parse, leaves the loop before Start
                // and is shown only in a message box.
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Method ids queued by the first analysis action; both arrays also list the ids the third
        /// action leaves out.
        /// </summary>
        private static string[] analysisI = { "af", "rr", "ucc", "vsr" };
                
        private static string[] analysisII = { "bp-i1", "bp-l1", "ecg-l1", "ppg-l1", "ppg-l2", "upw" };

        private void navigator_Navigated(object sender, NavigateEventArgs e)
        {
            try
            {
                // The reply's Start and Total are passed back to the navigator, which may differ
                // from the bounds it asked for.
                Range range = Service.Instance.GetRange("cardiogram", filter, order, desc, e.Start, e.End);

                List<Cardiogram> items = new List<Cardiogram>();
                
                foreach (dynamic item in range.Items) items.Add(new Cardiogram(item, true));
                
                grid.ItemsSource = items;

                navigator.Update(range.Start, range.Total);
            }
            catch (Exception ex)
            {
                // A failed load empties the grid instead of leaving the previous page's rows.
                grid.ItemsSource = null;

                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void filter_Applied(object sender, FilterEventArgs e)
        {
            filter = e.Values;

            // Goes back to page 1, since the old page number may lie beyond the results of the new
            // filter.
            navigator.Page = 1;

            navigator.Navigate();
        }

        /// <summary>
        /// The same column flips the direction, another column becomes the sort key with desc
        /// false, and columns without a Tag are ignored. From the default date with desc true, a
        /// click on date sets desc false; a click on a column tagged x then gives x with desc
        /// false. The page number is kept.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;

            if (columnHeader == null) return;

            string tag = (string)AttachedProperty.GetTag(columnHeader.Column);

            if (tag == null) return;

            if (tag == order)
            {
                desc = !desc;
            }
            else
            {
                order = tag;
                desc = false;
            }

            foreach (DataGridColumn column in grid.Columns)
            {                
                // Each header must be a StackPanel with the sort icon as its second child; only
                // the clicked column shows an icon, chevron-up when desc is true and chevron-down
                // otherwise.
                Image image = (column.Header as StackPanel).Children[1] as Image;
                if (columnHeader.Column == column) image.Source = new BitmapImage(new Uri("/Cardio.Common;component/Icons/chevron-" + (desc ? "up" : "down") + ".png", UriKind.Relative));
                else image.Source = null;
            }

            navigator.Navigate();
        }

        private void grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the items added in this change, not the whole selection: the property grid
            // shows a row only when exactly one was added, and is cleared when several were added
            // or rows were only removed.
            if (e.AddedItems.Count == 1) propertyGrid.SelectedObject = e.AddedItems[0];
                else propertyGrid.SelectedObject = null;
        }

        private void menu_Opening(object sender, ContextMenuEventArgs e)
        {
            DataGridRow dataGridRow = (DataGridRow)sender;

            // Entries are found by position, so the row's context menu must keep profile, events
            // and analysis at 0, 1 and 2 and download at 4.
            MenuItem profileMenu = (MenuItem)dataGridRow.ContextMenu.Items[0];
            MenuItem eventsMenu = (MenuItem)dataGridRow.ContextMenu.Items[1];
            MenuItem analysisMenu = (MenuItem)dataGridRow.ContextMenu.Items[2];
            MenuItem downloadMenu = (MenuItem)dataGridRow.ContextMenu.Items[4];

            // The view actions read grid.SelectedItem and so need exactly one row; downloads walk
            // all selected rows and need at least one.
            analysisMenu.IsEnabled = profileMenu.IsEnabled = eventsMenu.IsEnabled = grid.SelectedItems.Count == 1;
            downloadMenu.IsEnabled = grid.SelectedItems.Count > 0;
        }

        private void menuViewProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                Cardiogram cardiogram = (Cardiogram)grid.SelectedItem;

                int accountId = Convert.ToInt32(cardiogram.GetValue("accountId"));

                // The Tag key identifies the tab, so a second request for the same account selects
                // the open tab instead of asking the service again.
                string key = "profile." + accountId;

                foreach (TabItem tab in win.tabs.Items)
                {
                    if ((string)tab.Tag == key)
                    {
                        win.Tabs.SelectedItem = tab;
                        return;
                    }
                }

                Profile profile = new Profile(Service.Instance.Get("profile", accountId.ToString()), true);

                win.Tabs.SelectedItem = win.AddTab(new string[] { "account" }, accountId.ToString(), new View(profile), key);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void menuViewEvents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                Cardiogram cardiogram = (Cardiogram)grid.SelectedItem;

                long id = Convert.ToInt64(cardiogram.GetValue("id"));
                long accountId = Convert.ToInt64(cardiogram.GetValue("accountId"));

                // Keyed by cardiogram id, not account, so each cardiogram gets its own events tab.
                string key = "event.cardiogram." + id;

                foreach (TabItem tab in win.tabs.Items)
                {
                    if ((string)tab.Tag == key)
                    {
                        win.Tabs.SelectedItem = tab;
                        return;
                    }
                }

                long ts = Convert.ToInt64(cardiogram.GetValue("date"));

                // Limits events to this cardiogram's account and passes its date as both
                // maxStartDate and minEndDate, which by their names select events that started no
                // later and end no earlier than that moment.
                FilterValue[] filter = new FilterValue[3];

                filter[0] = new FilterValue() { Field = new FilterField() { Name = "accountId" }, Value = accountId.ToString() };
                filter[1] = new FilterValue() { Field = new FilterField() { Name = "maxStartDate" }, Value = ts.ToString() };
                filter[2] = new FilterValue() { Field = new FilterField() { Name = "minEndDate" }, Value = ts.ToString() };

                win.Tabs.SelectedItem = win.AddTab(new string[] { "bookmark-check", "chart-line" }, id.ToString(), new Events(filter), key);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void menuViewAnalysis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                Cardiogram cardiogram = (Cardiogram)grid.SelectedItem;

                long id = Convert.ToInt64(cardiogram.GetValue("id"));

                string key = "analysis.cardiogram." + id;

                foreach (TabItem tab in win.tabs.Items)
                {
                    if ((string)tab.Tag == key)
                    {
                        win.Tabs.SelectedItem = tab;
                        return;
                    }
                }

                // The page is reached through the local proxy port, with the bare cardiogram id as
                // the whole query string rather than a name=value pair.
                string url = "http://localhost:" + Service.Instance.ProxyPort + "/static/analysis.html?" + id;

                win.Tabs.SelectedItem = win.AddTab(new string[] { "cart-plus", "chart-line" }, id.ToString(), Browser.Create(url), key);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void menuDownloadRaw_Click(object sender, RoutedEventArgs e)
        {
            // Each download item passes a fixed code to DownloadWav, which checks per row whether
            // that code's source track exists.
            DownloadWav(100);
        }

        private void menuDownloadRaw20_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(101);
        }

        private void menuDownload1K_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(102);
        }

        private void menuDownload250_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(103);
        }

        private void menuDownload198_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(198);
        }

        private void menuDownloadPPG_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(200);
        }

        private void menuDownload201_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(201);
        }

        private void menuDownload202_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(202);
        }

        private void menuDownload203_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(203);
        }

        private void menuDownload299_Click(object sender, RoutedEventArgs e)
        {
            DownloadWav(299);
        }

        /// <summary>
        /// Queues the whole cardiogram plus each analysisI method for every selected row, then
        /// starts once; two selected rows give ten entries.
        /// </summary>
        private void menuDownloadAnalysisI_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                foreach (Cardiogram item in grid.SelectedItems)
                {
                    long id = Convert.ToInt64(item.GetValue("id"));

                    win.Downloads.Add(id, "cardiogram");

                    foreach (string type in analysisI)
                    {
                        win.Downloads.Add(id, type);
                    }
                }

                win.Downloads.Start();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Like the first analysis action but with the analysisII ids only and no cardiogram entry;
        /// two rows give twelve entries.
        /// </summary>
        private void menuDownloadAnalysisII_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Application.Current.MainWindow;

                foreach (Cardiogram item in grid.SelectedItems)
                {
                    long id = Convert.ToInt64(item.GetValue("id"));

                    foreach (string type in analysisII)
                    {
                        win.Downloads.Add(id, type);
                    }
                }

                win.Downloads.Start();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void menuDownloadAnalysisIII_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collects the listed method ids found in neither analysisI nor analysisII, so
                // this action never repeats an id the other two queue.
                List<string> types = new List<string>();

                // Total 1 only lets the loop make its first request; after that Start and Total
                // come from the service's reply.
                Range range = new Range() { Start = 0, Total = 1 };

                while (range.Start < range.Total)
                {
                    // Asks for methods Start to Start+99 in id order, then moves Start past the
                    // items actually returned. With Total 250 and full pages, Start goes 0, 100,
                    // 200, 250 and the loop stops.
                    range = Service.Instance.GetRange("method", new FilterValue[] { }, "id", false, range.Start, range.Start + 99);

                    foreach (dynamic item in range.Items)
                    {
                        string id = ((JObject)item).GetValue("id").Value<string>();

                        if (!analysisI.Contains(id) && !analysisII.Contains(id)) types.Add(id);
                    }

                    range.Start += range.Items.Length;
                }

                MainWindow win = (MainWindow)Application.Current.MainWindow;

                foreach (Cardiogram item in grid.SelectedItems)
                {
                    long id = Convert.ToInt64(item.GetValue("id"));
                    
                    foreach (string type in types)
                    {
                        win.Downloads.Add(id, type);
                    }
                }

                win.Downloads.Start();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
