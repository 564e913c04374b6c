using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Cardio.Common
{
    /// <summary>
    /// Drops down a calendar in the property grid; the chosen day is given at 00:00.
    /// </summary>
    public class StartDateEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            MonthCalendar calendar = new MonthCalendar { MaxSelectionCount = 1 };
            if (value is DateTime)
                calendar.SetDate((DateTime)value);
            bool chosen = false;
            calendar.DateSelected += (sender, e) => { chosen = true; service.CloseDropDown(); };
            service.DropDownControl(calendar);
            return chosen ? Day(calendar.SelectionStart) : value;
        }

        protected virtual DateTime Day(DateTime date)
        {
            return date.Date;
        }
    }

    /// <summary>
    /// The calendar drop-down for an end date: the chosen day's last millisecond.
    /// </summary>
    public class EndDateEditor : StartDateEditor
    {
        protected override DateTime Day(DateTime date)
        {
            return date.Date.AddDays(1).AddMilliseconds(-1);
        }
    }
}
