using System;
using System.Windows.Controls;

namespace Cardio.Common
{
    public static class Browser
    {
        /// <summary>
        /// A web browser control showing url (the analysis tab's content).
        /// </summary>
        public static WebBrowser Create(string url)
        {
            return new WebBrowser { Source = new Uri(url) };
        }
    }
}
