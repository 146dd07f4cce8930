/*
 * Raises OnActivity for left and right button presses and for left presses on a window caption,
 * and returns false for every message so that none is blocked.
 */
namespace App.Input
{
  using System;
  using System.Windows.Forms;

  internal class MouseActivityFilter : IMessageFilter
  {
    /// <summary>
    /// Called without a null check, so it must be set before the filter receives messages.
    /// </summary>
    public Callbacks.ActionCallback OnActivity;

    public bool PreFilterMessage(ref Message m)
    {
      // WM_LBUTTONDOWN
      if (m.Msg == 513)
      {
        this.OnActivity();
        return false;
      }

      // WM_RBUTTONDOWN
      if (m.Msg == 516)
      {
        this.OnActivity();
        return false;
      }

      // WM_NCLBUTTONDOWN on the caption (HTCAPTION)
      if (m.Msg == 161)
      {
        IntPtr hitTest = m.WParam;
        if (hitTest.ToInt32() == 2)
        {
          this.OnActivity();
        }
      }

      return false;
    }
  }
}
