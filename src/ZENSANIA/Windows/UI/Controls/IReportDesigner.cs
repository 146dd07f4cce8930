/*
 * Declares a contract for a report designer with four settable string properties and a Saved
 * event.
 */
using System;

namespace ZENSANIA.Windows.UI.Controls
{
    public interface IReportDesigner
    {
        String ReportName { get; set; }
        String ConnectionString { get; set; }
        String QueryText { get; set; }
        String Define { get; set; }

        event EventHandler Saved;
    }
}
