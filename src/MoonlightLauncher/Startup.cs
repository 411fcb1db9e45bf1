/*
 * Stores the per-user startup command in the Run registry key. Commit keeps that registry value
 * and the saved settings consistent.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace MoonlightLauncher {
 internal static class Startup {
  private const string KeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
  private const string ValueName = "MoonlightLauncher";
  public static string Command(string executable) { return "\"" + executable + "\" --startup"; }
  public static string Read() { using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath)) return key == null ? null : key.GetValue(ValueName) as string; }
  public static void Write(string command) { using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath)) { if (command == null) key.DeleteValue(ValueName, false); else key.SetValue(ValueName, command, RegistryValueKind.String); } }
  /// <summary>
  /// Writes the registry first, then runs save. If save throws, the previous value is written back
  /// and the original error is rethrown. If the rollback also fails, both errors are wrapped in one
  /// IOException. A null next value deletes the entry. The read and write delegates let the calls
  /// be replaced.
  /// </summary>
  internal static void Commit(bool enabled, string executable, Action save, Func<string> read, Action<string> write) {
   string previous = read(); string next = enabled ? Command(executable) : null; bool changed = !string.Equals(previous, next, StringComparison.Ordinal);
   if (changed) write(next);
   try { save(); } catch (Exception err) {
    if (changed) { try { write(previous); } catch (Exception rollback) { throw new IOException(L.T("設定保存に失敗し、スタートアップ登録を元に戻せませんでした。Windowsのスタートアップ設定を確認してください。"), new AggregateException(err, rollback)); } }
    throw;
   }
  }
 }
}
