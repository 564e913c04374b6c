using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Cardio.Common
{
    /// <summary>
    /// One object in a property grid (the profile tab); a read-only wrapper keeps it read-only.
    /// </summary>
    public class View : UserControl
    {
        public View(object obj)
        {
            Content = new WindowsFormsHost { Child = new System.Windows.Forms.PropertyGrid { SelectedObject = obj } };
        }
    }
}
