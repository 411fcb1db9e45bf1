/*
 * Resolves entry targets to real paths, relocates missing shortcuts, copies shortcuts into a
 * private folder and extracts icons. Resolve expands environment variables and strips quotes. When
 * a .lnk target no longer exists, FindShortcut searches the Start Menu and Desktop folders for one
 * file with the same name. Preserve and IconImage both go through Resolve, so a missing or
 * ambiguous shortcut surfaces as an IOException that they handle. IconImage asks the shell for an
 * icon handle and must destroy that handle after copying it to a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace MoonlightLauncher {
 internal static class ShellFiles {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  private struct FileInfo { public IntPtr Icon; public int IconIndex; public uint Attributes; [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string DisplayName; [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string TypeName; }
  [DllImport("shell32.dll", CharSet = CharSet.Unicode)] private static extern IntPtr SHGetFileInfo(string path, uint attributes, out FileInfo info, uint size, uint flags);
  [DllImport("user32.dll")] private static extern bool DestroyIcon(IntPtr icon);
  /// <summary>
  /// Non-.lnk values and existing .lnk files are returned as is, so the folder search runs only for
  /// a shortcut path that no longer exists.
  /// </summary>
  public static string Resolve(string value) {
   string path = Environment.ExpandEnvironmentVariables(value.Trim().Trim('"')); if (!path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) || File.Exists(path)) return path;
   string[] roots = { Environment.GetFolderPath(Environment.SpecialFolder.Programs), Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) };
   return FindShortcut(path, roots);
  }
  /// <summary>
  /// Walks each root depth-first with an explicit stack and collects same-named .lnk files
  /// case-insensitively. Reparse-point directories are not entered, which keeps junction loops from
  /// recursing. Folders that cannot be read are skipped. Exactly one match is returned, several
  /// raise IOException, and none raises FileNotFoundException.
  /// </summary>
  internal static string FindShortcut(string missing, IEnumerable<string> roots) {
   var matches = new HashSet<string>(StringComparer.OrdinalIgnoreCase); string name = Path.GetFileName(missing);
   foreach (string root in roots) { if (!Directory.Exists(root)) continue; var stack = new Stack<string>(); stack.Push(root); while (stack.Count > 0) { string dir = stack.Pop(); try {
      foreach (string found in Directory.GetFiles(dir, "*.lnk")) if (Path.GetFileName(found).Equals(name, StringComparison.OrdinalIgnoreCase)) matches.Add(found);
      foreach (string child in Directory.GetDirectories(dir)) if ((File.GetAttributes(child) & FileAttributes.ReparsePoint) == 0) stack.Push(child);
     } catch (IOException) {} catch (UnauthorizedAccessException) {} } }
   if (matches.Count == 1) return matches.First(); if (matches.Count > 1) throw new IOException(L.T("同名のショートカットが複数見つかりました。setから目的の.lnkを登録し直してください。\n") + missing);
   throw new FileNotFoundException(L.T("登録したショートカットが見つかりません。setから.lnkを登録し直してください。"), missing);
  }
  /// <summary>
  /// Copies each resolvable shortcut into folder under the SHA-256 hex of its bytes, so identical
  /// shortcuts share one file, then points the entry at the copy. DisplayName is filled from the
  /// original name first, because the copy's name is only a hash. Shortcuts that fail to resolve
  /// are left unchanged.
  /// </summary>
  public static void Preserve(Config c, string folder) {
   foreach (Entry e in c.Entries) { if (!e.Target.Trim().Trim('"').EndsWith(".lnk", StringComparison.OrdinalIgnoreCase)) continue; string src; try { src = Resolve(e.Target); } catch (IOException) { continue; } if (string.IsNullOrEmpty(e.DisplayName)) e.DisplayName = Path.GetFileNameWithoutExtension(src); byte[] bytes = File.ReadAllBytes(src); string hash; using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", ""); Directory.CreateDirectory(folder); string dst = Path.Combine(folder, hash + ".lnk"); if (!File.Exists(dst)) File.WriteAllBytes(dst, bytes); e.Target = dst; }
  }
  public static Image IconImage(string value) {
   string path; try { path = Resolve(value); } catch (IOException) { return SystemIcons.Application.ToBitmap(); }
   // A bare relative name such as "notepad.exe" is looked up in each PATH directory; malformed
   // PATH entries that make Path.Combine throw are ignored.
   if (!Path.IsPathRooted(path) && !path.Contains("://")) foreach (string root in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(';')) { try { string candidate = Path.Combine(Environment.ExpandEnvironmentVariables(root.Trim().Trim('"')), path); if (File.Exists(candidate)) { path = candidate; break; } } catch (ArgumentException) {} }
   // A zero handle means the shell found no icon, so the generic application icon is used instead.
   FileInfo info; SHGetFileInfo(path, 0, out info, (uint)Marshal.SizeOf(typeof(FileInfo)), 0x100); if (info.Icon == IntPtr.Zero) return SystemIcons.Application.ToBitmap();
   // Icon.FromHandle does not take ownership of the handle, so it is released with DestroyIcon
   // after the bitmap copy.
   try { using (Icon icon = Icon.FromHandle(info.Icon)) return icon.ToBitmap(); } finally { DestroyIcon(info.Icon); }
  }
 }
}
