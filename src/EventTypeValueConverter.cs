using Cardio.Common;
using System;
using System.Windows.Data;

namespace Cardio.Research {
	/// <summary>
	/// Shows an event type by its description in a binding; one-way only.
	/// </summary>
	public class EventTypeValueConverter: IValueConverter {
		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return new EnumTypeConverter (typeof (EventType)).ConvertTo (value, typeof (string));
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Bindings must be one-way, since a display name is not turned back into a value.
			throw new NotSupportedException ();
		}
	}
}
