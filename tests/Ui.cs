/*
 * Reflection helpers let the window tests reach protected members and find controls anywhere in a
 * form's tree. Folder gives each test its own empty temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace MoonlightLauncher.Tests {
 // Drives windows through the same protected handlers that Windows Forms calls for keys, messages, mouse and drops.
 internal static class Ui {
  /// <summary>
  /// Takes the first instance method, public or not, with that name and argument count.
  /// </summary>
  public static object Call(object target, string method, params object[] args) { return target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args); }
  /// <summary>
  /// The empty Message is enough because Press decides on the key alone.
  /// </summary>
  public static void Press(Control c, Keys key) { Call(c, "ProcessCmdKey", new Message(), key); }
  /// <summary>
  /// Reading c.Handle creates the window handle if it does not exist yet.
  /// </summary>
  public static void Send(Control c, int msg) { Call(c, "WndProc", Message.Create(c.Handle, msg, IntPtr.Zero, IntPtr.Zero)); }
  public static void Drop(Control c, params string[] files) { Call(c, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)); }
  /// <summary>
  /// Depth-first, with each parent listed before its children.
  /// </summary>
  public static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }
  public static T Find<T>(Control c, Func<T, bool> match = null) where T : Control { return All(c).OfType<T>().First(x => match == null || match(x)); }
  /// <summary>
  /// A GUID name keeps tests from sharing files.
  /// </summary>
  public static string Folder() { string dir = Path.Combine(Path.GetTempPath(), "moonlight-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(dir); return dir; }
 }
}
