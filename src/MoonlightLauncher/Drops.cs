/*
 * Makes a control and its child controls accept dropped files and passes the dropped paths to a
 * callback.
 */
using System;
using System.Windows.Forms;

namespace MoonlightLauncher {
 internal static class Drops {
  public static void Attach(Control c, Action<string[]> action) {
   c.AllowDrop = true;
   c.DragEnter += (s, e) => { if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy; };
   c.DragDrop += (s, e) => { string[] items = e.Data.GetData(DataFormats.FileDrop) as string[]; if (items != null && items.Length > 0) action(items); };
   // Recursion covers only children present when Attach is called; controls added later get no
   // drop handlers.
   foreach (Control child in c.Controls) Attach(child, action);
  }
 }
}
