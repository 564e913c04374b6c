/*
 * Starts the WPF app with a main window that holds the command-line arguments, after setting the
 * default thread culture to a copy of the current one with yyyy-MM-dd short dates and a dot
 * decimal separator.
 */
using System;
using System.Globalization;
using System.Windows;
using Cardio.Common;

namespace Cardio.Research
{
    class App
    {
        [STAThread]
        public static void Main(string[] args)
        {
            CultureInfo culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name);
            culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            culture.NumberFormat.NumberDecimalSeparator = ".";
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Application app = new Application();
            app.Run(new MainWindow { Args = args });
        }

    }
}
