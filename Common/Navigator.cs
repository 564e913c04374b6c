/*
 * A click on a button sets Page and calls Navigate, which raises Navigated with that page's row
 * range. The handler is expected to fetch those rows and call Update with the server's start and
 * total. Update then derives Page and the page count again, rewrites the label and enables or
 * disables the buttons. Navigate can also be called directly to reload the current Page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cardio.Common
{
    /// <summary>
    /// Rows Start to End, End inclusive.
    /// </summary>
    public class NavigateEventArgs : EventArgs
    {
        public int Start { get; set; }
        public int End { get; set; }
    }

    /// <summary>
    /// Pages through a server-side list: Navigated asks for a page's rows, Update shows where the
    /// answer lies.
    /// </summary>
    public class Navigator : UserControl
    {
        private const int PageSize = 100;
        private readonly Button first, previous, next, last;
        private readonly TextBlock text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        private int pages = 1;

        public Navigator()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            // Each lambda is evaluated at click time, so previous and next step from the Page
            // current then.
            first = AddButton(panel, "<<", () => 1);
            previous = AddButton(panel, "<", () => Page - 1);
            panel.Children.Add(text);
            next = AddButton(panel, ">", () => Page + 1);
            last = AddButton(panel, ">>", () => pages);
            Content = panel;
            // Shows "page 1 of 1 (0)" and disables all four buttons until the first answer
            // arrives.
            Update(0, 0);
        }

        public event EventHandler<NavigateEventArgs> Navigated;

        /// <summary>
        /// The page that Navigate asks for, from 1.
        /// </summary>
        public int Page { get; set; } = 1;

        public void Navigate()
        {
            // Page 3 gives Start 200 and End 299.
            Navigated?.Invoke(this, new NavigateEventArgs { Start = (Page - 1) * PageSize, End = Page * PageSize - 1 });
        }

        public void Update(int start, int total)
        {
            // Page comes from the answer's start, not from the request: start 200 gives page 3.
            Page = start / PageSize + 1;
            // A ceiling division: total 250 gives 3 pages and 200 gives 2; a total of 0 still
            // gives 1 page.
            pages = Math.Max(1, (total + PageSize - 1) / PageSize);
            text.Text = "Страница " + Page + " из " + pages + " (" + total + ")";
            // At the first page the back buttons are disabled, and at the last page the forward
            // buttons are too.
            first.IsEnabled = previous.IsEnabled = Page > 1;
            next.IsEnabled = last.IsEnabled = Page < pages;
        }

        private Button AddButton(Panel panel, string content, Func<int> page)
        {
            Button button = new Button { Content = content, MinWidth = 24 };
            button.Click += (sender, e) => { Page = page(); Navigate(); };
            panel.Children.Add(button);
            return button;
        }
    }
}
