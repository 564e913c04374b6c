/*
 * A modal sign-in dialog, filled in from the given values. After ShowDialog returns true, the
 * caller reads Login and Password.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cardio.Common
{
    /// <summary>
    /// Asks for an account id and password; OK sets DialogResult true, Cancel false.
    /// </summary>
    public class LoginWindow : Window
    {
        private readonly TextBox login;
        private readonly PasswordBox password;

        public LoginWindow(string login, string password)
        {
            Title = "Вход";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // The window is placed at the centre of its Owner, so the caller sets Owner before
            // showing it.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.login = new TextBox { Text = login, Width = 240 };
            // A null password shows as an empty box.
            this.password = new PasswordBox { Password = password ?? "" };
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 8, 8, 0) };
            // Setting DialogResult closes the dialog, and ShowDialog returns true; IsDefault lets
            // Enter do the same.
            ok.Click += (sender, e) => DialogResult = true;
            // IsCancel makes this button and the Escape key close the dialog with DialogResult
            // false, with no handler needed.
            Button cancel = new Button { Content = "Отмена", IsCancel = true, Width = 80, Margin = new Thickness(0, 8, 0, 0) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new Label { Content = "Id учетной записи" });
            panel.Children.Add(this.login);
            panel.Children.Add(new Label { Content = "Пароль" });
            panel.Children.Add(this.password);
            panel.Children.Add(buttons);
            Content = panel;
            // Focus is set on Loaded because a control cannot take keyboard focus before the
            // window is shown.
            Loaded += (sender, e) => this.login.Focus();
        }

        public string Login => login.Text;

        public string Password => password.Password;
    }
}
