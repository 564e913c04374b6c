using System.Windows;

namespace Cardio.Common
{
    /// <summary>
    /// An attached Tag for any element; the list views keep a column's sort key in it.
    /// </summary>
    public static class AttachedProperty
    {
        public static readonly DependencyProperty TagProperty = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(AttachedProperty));

        public static object GetTag(DependencyObject obj)
        {
            return obj.GetValue(TagProperty);
        }

        public static void SetTag(DependencyObject obj, object value)
        {
            obj.SetValue(TagProperty, value);
        }
    }
}
