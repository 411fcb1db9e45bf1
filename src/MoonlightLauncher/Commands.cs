/*
 * Turns typed launcher text into something to run. The text is split into a command name and
 * trailing arguments, and entries are matched with a loose search key. Resolve then picks the
 * entry to run, and StartInfo builds the shell launch request from it. The word "set" is reserved,
 * so it is never treated as an entry in Find or Resolve.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MoonlightLauncher {
 internal static class Commands {
  public static bool IsSettings(string text) { return text.Trim().Equals("set", StringComparison.OrdinalIgnoreCase); }
  public static void Split(string text, out string name, out string tail) {
   text = text.Trim(); int split = text.IndexOfAny(new[] { ' ', '\t' }); name = split < 0 ? text : text.Substring(0, split); tail = split < 0 ? "" : text.Substring(split).TrimStart();
  }
  /// <summary>
  /// Normalizes the text, drops whitespace, hyphens and underscores, then uppercases it, so
  /// "Note-pad" and "note pad" both become "NOTEPAD"; null becomes "".
  /// </summary>
  private static string SearchKey(string text) { return new string((text ?? "").Normalize().Where(ch => !char.IsWhiteSpace(ch) && ch != '-' && ch != '_').ToArray()).ToUpperInvariant(); }
  private static string TargetName(Entry e) { try { return Path.GetFileNameWithoutExtension(e.Target.Trim('"')); } catch (ArgumentException) { return ""; } }
  /// <summary>
  /// An entry matches if its name, display name or target file name contains the key. An exact key
  /// ranks first, a prefix second and anything else third, then ties sort by name. An empty prefix
  /// gives the key "", which every entry contains, so every non-"set" entry is listed.
  /// </summary>
  public static List<Entry> Find(Config c, string prefix) { string key = SearchKey(prefix); return c.Entries.Where(e => !IsSettings(e.Name) && (SearchKey(e.Name).Contains(key) || SearchKey(e.DisplayName).Contains(key) || SearchKey(TargetName(e)).Contains(key))).OrderBy(e => SearchKey(e.Name) == key ? 0 : SearchKey(e.Name).StartsWith(key) ? 1 : 2).ThenBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase).ToList(); }
  public static Entry Resolve(Config c, string text, Entry selected, out string extra) {
   string name; extra = ""; if (IsSettings(text)) return null; string tail; Split(text, out name, out tail);
   Entry exact = c.Entries.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && !IsSettings(e.Name));
   // For "notepad foo.txt" an exact "notepad" with tail "foo.txt" wins and sets extra. Without a
   // tail, a selected entry still in the list takes precedence; otherwise the exact match or null
   // is returned.
   if (exact != null && tail.Length > 0) { extra = tail; return exact; } if (selected == null || !c.Entries.Contains(selected)) return exact; return selected;
  }
  public static ProcessStartInfo StartInfo(Entry entry, string extra) {
   string target = ShellFiles.Resolve(entry.Target); Uri uri;
   // Absolute URIs that are not file paths must be http or https; any other scheme is rejected
   // before launch.
   if (Uri.TryCreate(target, UriKind.Absolute, out uri) && !uri.IsFile && uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) throw new ArgumentException(L.T("URLはhttpまたはhttpsで指定してください。"));
   // Extra text is appended after the entry's stored arguments, and Trim removes the joining space
   // when either part is empty.
   var info = new ProcessStartInfo(target) { UseShellExecute = true, Arguments = ((entry.Arguments ?? "") + " " + extra).Trim() };
   if (!string.IsNullOrWhiteSpace(entry.WorkingDirectory)) info.WorkingDirectory = Environment.ExpandEnvironmentVariables(entry.WorkingDirectory);
   return info;
  }
 }
}
