/*
 * Hosts the researcher client: on load it connects the service using the "api" and "port" app
 * settings and signs in as Researcher. It first tries the command-line arguments, then repeats a
 * login dialog until the sign-in succeeds or the user cancels, and only then opens the
 * all-cardiograms tab. Menu commands find an open tab by its tag string and select it, or create
 * it through AddTab. Closing a tab removes it and disposes its content.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Cardio.Common;

namespace Cardio.Research {
	public partial class MainWindow: Window {

		/// <summary>
		/// Created once per window, so every opening of the downloads tab shows this same object.
		/// </summary>
		Downloads downloads = new Downloads ();
		
		public MainWindow ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Must be set before the window loads: element 0 is the login and element 1 the password.
		/// </summary>
		public string[] Args { get; set; }
		
		public Cardio.Common.Downloads Downloads { get { return downloads; } }

		void Window_Loaded (object sender, RoutedEventArgs e)
		{
			try {
				Service.Init (System.Configuration.ConfigurationManager.AppSettings.Get ("api"), int.Parse (System.Configuration.ConfigurationManager.AppSettings.Get ("port")));
				string login = null;
				string password = null;
				int tries = 0;
				if (Args.Length > 0)
					login = Args [0];
				// An attempt is made up front only when both arguments are present. tries counts
				// attempts so that an error message appears only after a real attempt, not before
				// the first dialog.
				if (Args.Length > 1) {
					password = Args [1];
					Service.Instance.Login (login, password, Role.Researcher);
					tries++;
				}
				while (Service.Instance.LoginStatus != 200) {
					if (tries > 0) {
						// Status 0 is reported as an unreachable server; any other status other
						// than 200 is reported as bad credentials.
						switch (Service.Instance.LoginStatus) {
						case 0:
							MessageBox.Show (this, "Сервер не доступен, проверьте адрес сервера API.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
							break;
						default:
							MessageBox.Show (this, "Неверный id учетной записи или пароль, попробуйте еще раз.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
							break;
						}
					}
					// The dialog is prefilled with the last login and password.
					LoginWindow loginWindow = new LoginWindow (login, password);
					loginWindow.Owner = this;
					loginWindow.ShowDialog ();
					if (loginWindow.DialogResult.Value) {
						login = loginWindow.Login;
						password = loginWindow.Password;
						Service.Instance.Login (login, password, Role.Researcher);
						tries++;
					} else {
						// Cancelling leaves the status other than 200, so the check below closes
						// the window.
						break;
					}
				}
				if (Service.Instance.LoginStatus == 200) {
					// Uses the same tag as menuItemCardiograms_Click, so that menu item later
					// selects this tab instead of adding another.
					tabs.SelectedItem = AddTab (new string[] { "chart-line" }, "Все", new Cardiograms (null), "cardiogram.all");
				} else {
					Close ();
				}
			} catch (Exception ex) {
				// Any failure in configuration or login is fatal and closes the window.
				MessageBox.Show (this, ex.Message, "Критическая ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
				Close ();
			}
		}

		void menuItemExit_Click (object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown ();
		}

		void menuItemProfiles_Click (object sender, RoutedEventArgs e)
		{
			// Each of these menu handlers keeps at most one tab per tag: an existing match is
			// selected, otherwise a new tab is added and selected.
			string tag = "profile.all";
			foreach (TabItem item in tabs.Items)
				if ((string)item.Tag == tag) {
					tabs.SelectedItem = item;
					return;
				}
			tabs.SelectedItem = AddTab (new string[] { "account" }, "Все", new Profiles (), tag);
		}

		void menuItemCardiograms_Click (object sender, RoutedEventArgs e)
		{
			string tag = "cardiogram.all";
			foreach (TabItem item in tabs.Items)
				if ((string)item.Tag == tag) {
					tabs.SelectedItem = item;
					return;
				}
			tabs.SelectedItem = AddTab (new string[] { "chart-line" }, "Все", new Cardiograms (null), tag);
		}

		void menuItemEvents_Click (object sender, RoutedEventArgs e)
		{
			string tag = "event.all";
			foreach (TabItem item in tabs.Items)
				if ((string)item.Tag == tag) {
					tabs.SelectedItem = item;
					return;
				}
			tabs.SelectedItem = AddTab (new string[] { "bookmark-check" }, "Все", new Events (null), tag);
		}

		void menuItemDownloads_Click (object sender, RoutedEventArgs e)
		{
			string tag = "download";
			foreach (TabItem item in tabs.Items)
				if ((string)item.Tag == tag) {
					tabs.SelectedItem = item;
					return;
				}
			// Reuses the shared downloads object instead of creating new content.
			tabs.SelectedItem = AddTab (new string[] { "download" }, "", downloads, tag);
		}

		void menuItemAbout_Click (object sender, RoutedEventArgs e)
		{
			System.Reflection.AssemblyName name = System.Reflection.Assembly.GetExecutingAssembly ().GetName ();
			MessageBox.Show (this, name.Name + " версия " + name.Version, "О программе", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		void buttonCloseTab_Click (object sender, RoutedEventArgs e)
		{
			Button button = (Button)sender;
			// Unhooks the handler so the removed button no longer references this window.
			button.Click -= buttonCloseTab_Click;
			// Climbs from the button to its StackPanel header and then to the TabItem, which
			// relies on the layout built by AddTab.
			TabItem tabItem = (TabItem)((StackPanel)button.Parent).Parent;
			tabs.Items.Remove (tabItem);
			if (tabItem.Content is IDisposable)
				((IDisposable)tabItem.Content).Dispose ();
			// Detaches the content so the removed tab item no longer holds it.
			tabItem.Content = null;
		}

		public TabControl Tabs { get { return tabs; } }
		
		/// <summary>
		/// Builds a header of one image per name in icons, looked up as an Icons resource in
		/// Cardio.Common, then the text and a close button. The tab is added but not selected;
		/// callers select the returned item. The tag is what the find-or-create handlers compare
		/// against.
		/// </summary>
		public TabItem AddTab (string [] icons, string text, object content, string tag)
		{
			StackPanel header = new StackPanel () { Orientation = Orientation.Horizontal };
			foreach (string icon in icons) {
				header.Children.Add (new Image () { Source = new BitmapImage (new Uri ("/Cardio.Common;component/Icons/" + icon + ".png", UriKind.Relative)) });
			}
			header.Children.Add (new TextBlock () { Text = text, VerticalAlignment = VerticalAlignment.Center });
			Button closeButton = new Button () { Content = new Image () { Source = new BitmapImage (new Uri ("/Cardio.Common;component/Icons/close-box.png", UriKind.Relative)) }, Margin = new Thickness (3, 0, 0, 0), Style = (Style)FindResource (ToolBar.ButtonStyleKey), ToolTip = "Закрыть" };
			closeButton.Click += buttonCloseTab_Click;
			header.Children.Add (closeButton);
			TabItem tabItem = new TabItem () { Content = content, Header = header, Tag = tag };
			tabs.Items.Add (tabItem);
			return tabItem;
		}
	}
}
