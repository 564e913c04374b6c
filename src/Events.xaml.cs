/*
 * Lists events page by page from the service, with filtering and sorting done by the service, and
 * shows the selected event in a property grid. Navigate on the navigator raises
 * navigator_Navigated, which fetches one page using the shared filter, order and desc fields. The
 * filter panel, a column header click or the constructor changes that state and then navigates
 * again. A context command opens or focuses the tab for the profile of the selected event's
 * account.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using Cardio.Common;

namespace Cardio.Research {

	public partial class Events: UserControl {

		/// <summary>
		/// A non-null filter is fixed for the life of the control, so the filter panel is removed
		/// and its column collapsed to zero width. A null filter becomes an empty array, so the
		/// service always receives an array.
		/// </summary>
		public Events (FilterValue [] filter)
		{
			InitializeComponent ();
			if (filter == null) {
				this.filter = new FilterValue [0];
			} else {
				this.filter = filter;
				Grid tab = (Grid)filterControl.Parent;
				tab.Children.Remove (filterControl);
				tab.ColumnDefinitions [0].Width = new GridLength (0);
			}
			// Loads the first page through navigator_Navigated.
			navigator.Navigate ();
		}
		
		FilterValue [] filter;

		public FilterValue [] Filter { get { return filter; } }
		
		void navigator_Navigated (object sender, NavigateEventArgs e)
		{
			try {
				// range.Start and range.Total go back to the navigator so its page display matches
				// what the service returned.
				Range range = Service.Instance.GetRange ("event", filter, order, desc, e.Start, e.End);
				List<Event> list = new List<Event> ();
				foreach (dynamic o in range.Items) {
					list.Add (new Event (o, true));
				}
				grid.ItemsSource = list;
				navigator.Update (range.Start, range.Total);
			} catch (Exception ex) {
				// Empties the grid rather than leaving rows from the previous page.
				grid.ItemsSource = null;
				MessageBox.Show (Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}		
		
		string order = "id";
		bool desc = false;
		
		void filter_Applied (object sender, FilterEventArgs e)
		{
			filter = e.Values;
			// Goes back to page 1 because the old page may lie past the new total.
			navigator.Page = 1;
			navigator.Navigate ();
		}
		
		void columnHeader_Click (object sender, RoutedEventArgs e)
		{
			DataGridColumnHeader header = sender as DataGridColumnHeader;
			if (header == null) return;
			string tag = (string)AttachedProperty.GetTag (header.Column);
			if (tag == null) return;
			// With order "id", clicking the id header again flips desc, while clicking a header
			// tagged "ts" sorts by ts ascending.
			if (tag == order) {
				desc = ! desc;
			} else {
				order = tag;
				desc = false;
			}
			foreach (DataGridColumn column in grid.Columns) {
				// Takes the second child of a StackPanel header as the sort icon, and gives only
				// the clicked column a chevron: up when descending, down when ascending.
				Image icon = column.Header as StackPanel == null ? null : ((StackPanel)column.Header).Children [1] as Image;
				if (header.Column == column)
					icon.Source = new System.Windows.Media.Imaging.BitmapImage (new Uri ("/Cardio.Common;component/Icons/chevron-" + (desc ? "up" : "down") + ".png", UriKind.Relative));
				else
					icon.Source = null;
			}
			navigator.Navigate ();
		}
		
		void grid_SelectionChanged (object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Only a single selected row is shown; multiple or no selection clears the property
			// grid.
			if (e.AddedItems.Count == 1)
				propertyGrid.SelectedObject = e.AddedItems [0];
			else
				propertyGrid.SelectedObject = null;
		}
		
		void menuViewProfile_Click (object sender, RoutedEventArgs e)
		{
			try {
				MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
				Event ev = (Event)grid.SelectedItem;
				int accountId = Convert.ToInt32 (ev.GetValue ("accountId"));
				string tag = "profile." + accountId.ToString ();
				// Tags of the form "profile.<accountId>" find an already open tab for this
				// account, so no duplicate is opened.
				foreach (TabItem tab in mainWindow.tabs.Items) {
					if ((string)tab.Tag == tag) {
						mainWindow.Tabs.SelectedItem = tab;
						return;
					}
				}
				Profile profile = new Profile (Service.Instance.Get ("profile", accountId.ToString ()), true);
				mainWindow.Tabs.SelectedItem = mainWindow.AddTab (new string [] { "account" }, accountId.ToString (), new View (profile), tag);
			} catch (Exception ex) {
				MessageBox.Show (Application.Current.MainWindow, ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
