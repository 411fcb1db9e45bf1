/*
 * Shared dark palette and a factory for flat, auto-sized buttons drawn in those colors, used to
 * style the launcher's controls.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MoonlightLauncher {
 internal static class Theme {
  public static Color Bg = Color.FromArgb(22, 26, 37), Panel = Color.FromArgb(31, 37, 51), Text = Color.FromArgb(232, 237, 247), Accent = Color.FromArgb(163, 186, 255);
  public static Button Button(string text) { return new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, BackColor = Panel, ForeColor = Text, Padding = new Padding(8, 4, 8, 4) }; }
 }
}
