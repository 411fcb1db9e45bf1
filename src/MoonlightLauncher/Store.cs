/*
 * Holds the persisted settings and loads, checks and saves them as JSON under the user's
 * application data folder. Read and Save both call Validate, so names are trimmed and checked on
 * the way in and on the way out. Save writes a temporary file first and then swaps it in, keeping
 * the previous file as a .bak backup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

namespace MoonlightLauncher {
 [DataContract] public class Config {
  [DataMember] public List<Entry> Entries = new List<Entry>();
  [DataMember] public bool RememberPosition;
  [DataMember] public bool HasPosition;
  [DataMember] public int PositionX, PositionY;
  [DataMember] public string Language = "ja";
  /// <summary>
  /// Copies each Entry into a new instance, so edits to the copy do not change the original
  /// entries.
  /// </summary>
  public Config Copy() {
   var c = new Config { RememberPosition = RememberPosition, HasPosition = HasPosition, PositionX = PositionX, PositionY = PositionY, Language = L.Normalize(Language) };
   foreach (Entry e in Entries) c.Entries.Add(new Entry(e.Name, e.Target) { Arguments = e.Arguments, WorkingDirectory = e.WorkingDirectory, DisplayName = e.DisplayName });
   return c;
  }
 }
 internal static class Store {
  public static readonly string PathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MoonlightLauncher", "commands.json");
  public static Config Defaults() { var c = new Config(); c.Entries.AddRange(new[] { new Entry("notepad", "notepad.exe"), new Entry("calc", "calc.exe"), new Entry("explorer", "explorer.exe"), new Entry("home", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) }); return c; }
  /// <summary>
  /// Trims names and targets in place, then rejects blanks, whitespace or quotes inside names, and
  /// duplicates compared case-insensitively, so "Calc" and "calc" clash.
  /// </summary>
  public static void Validate(Config c) {
   if (c == null || c.Entries == null) throw new InvalidDataException(L.T("設定を読み取れません。"));
   var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
   foreach (Entry e in c.Entries) {
    if (e == null || string.IsNullOrWhiteSpace(e.Name) || string.IsNullOrWhiteSpace(e.Target)) throw new InvalidDataException(L.T("登録名と起動先を入力してください。"));
    e.Name = e.Name.Trim(); e.Target = e.Target.Trim(); if (e.Name.Any(char.IsWhiteSpace) || e.Name.Contains("\"")) throw new InvalidDataException(L.T("登録名に空白や引用符は使えません。"));
    if (!names.Add(e.Name)) throw new InvalidDataException(L.T("登録名が重複しています: ") + e.Name);
   }
  }
  public static Config Read(string path) { using (Stream s = File.OpenRead(path)) { Config c = (Config)new DataContractJsonSerializer(typeof(Config)).ReadObject(s); Validate(c); return c; } }
  public static void Save(Config c, string path) {
   // A unique temporary name keeps concurrent saves from overwriting each other's partial files.
   Validate(c); Directory.CreateDirectory(Path.GetDirectoryName(path)); string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
   // File.Replace swaps in the new file and keeps the old one as .bak; File.Move is used when no
   // file exists yet.
   try { using (Stream s = File.Create(tmp)) new DataContractJsonSerializer(typeof(Config)).WriteObject(s, c); if (File.Exists(path)) File.Replace(tmp, path, path + ".bak", true); else File.Move(tmp, path); }
   finally { if (File.Exists(tmp)) File.Delete(tmp); }
  }
 }
}
