/*
 * xUnit tests for the parts without windows. They cover Store reading, saving and validating the
 * JSON file, Commands matching, resolving and building start info, Startup.Commit and its
 * rollback, and ShellFiles shortcut lookup and copying. L normalization, translation and Apply are
 * tested as well. File tests work in fresh folders from Ui.Folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MoonlightLauncher.Tests {
 public class CoreTests {
  /// <summary>
  /// xUnit creates a new instance for each test, so each one starts in Japanese whatever an earlier
  /// test left.
  /// </summary>
  public CoreTests() { L.Language = "ja"; }

  [Fact] public void SettingsFileReadsLegacyKeepsUnicodeAndPositionAndRefusesInvalid() {
   // A file with only Entries reads with both position flags false.
   string path = Path.Combine(Ui.Folder(), "commands.json"); File.WriteAllText(path, "{\"Entries\":[{\"Name\":\"notepad\",\"Target\":\"notepad.exe\"}]}");
   Config config = Store.Read(path); Assert.False(config.RememberPosition || config.HasPosition); Assert.Equal("notepad.exe", config.Entries.Single().Target);
   // A negative X, as on a screen left of the primary one, and non-ASCII names and paths must
   // round-trip.
   config.RememberPosition = config.HasPosition = true; config.PositionX = -1500; config.PositionY = 100; config.Entries.Add(new Entry("日本語", @"C:\日本語 フォルダー"));
   Store.Save(config, path); Config back = Store.Read(path);
   // Saving also leaves a .bak file next to the settings file.
   Assert.True(back.RememberPosition && back.HasPosition); Assert.Equal(new[] { -1500, 100 }, new[] { back.PositionX, back.PositionY }); Assert.Equal("日本語", back.Entries.Last().Name); Assert.True(File.Exists(path + ".bak"));
   // Bad cases are an empty name, a space, a quote, and two names differing only in case, reported
   // by the later name "a".
   foreach (var bad in new[] { Tuple.Create("{\"Name\":\"\",\"Target\":\"a.exe\"}", "登録名と起動先を入力してください。"), Tuple.Create("{\"Name\":\"a b\",\"Target\":\"a.exe\"}", "登録名に空白や引用符は使えません。"), Tuple.Create("{\"Name\":\"a\\\"\",\"Target\":\"a.exe\"}", "登録名に空白や引用符は使えません。"), Tuple.Create("{\"Name\":\"A\",\"Target\":\"a.exe\"},{\"Name\":\"a\",\"Target\":\"b.exe\"}", "登録名が重複しています: a") }) {
    File.WriteAllText(path, "{\"Entries\":[" + bad.Item1 + "]}");
    Assert.Equal(bad.Item2, Assert.Throws<InvalidDataException>(() => Store.Read(path)).Message);
   }
  }

  [Fact] public void FindMatchesNameDisplayNameAndTargetFileExactFirst() {
   var config = new Config(); config.Entries.AddRange(new[] { new Entry("notes", "a.exe"), new Entry("y", "b.lnk") { DisplayName = "My Note-book" }, new Entry("x", @"C:\Tools\notepad++.exe"), new Entry("note", "c.exe"), new Entry("calc", "calc.exe"), new Entry("set", "note.exe") });
   // The exact name comes first, then prefix, target-file and display-name matches. The set entry
   // is excluded even though its target contains note.
   Assert.Equal(new[] { "note", "notes", "x", "y" }, Commands.Find(config, "note").Select(e => e.Name));
  }

  [Fact] public void ResolvePassesArgumentsOnAndResolvesNeitherSetNorUnregistered() {
   Config config = Store.Defaults(); config.Entries.Add(new Entry("set", "notepad.exe")); string extra;
   // The first word picks the entry, and the quoted remainder is passed on unchanged as extra.
   Entry entry = Commands.Resolve(config, "notepad \"C:\\a b.txt\"", config.Entries[1], out extra); Assert.Equal("notepad", entry.Name); Assert.Equal("\"C:\\a b.txt\"", extra);
   Assert.Same(config.Entries[1], Commands.Resolve(config, "notepad", config.Entries[1], out extra));
   // set never resolves, with or without arguments or a current entry, and an unregistered URL
   // returns null instead of launching.
   Assert.Null(Commands.Resolve(config, "set", config.Entries.Last(), out extra)); Assert.Null(Commands.Resolve(config, "set now", null, out extra));
   Assert.Null(Commands.Resolve(config, "https://example.com", null, out extra));
  }

  [Fact] public void StartInfoJoinsArgumentsAndRefusesUrlsOtherThanHttp() {
   // Entry arguments and extra are joined with one space: "-a" and "b" give "-a b". URLs go
   // through the shell.
   var info = Commands.StartInfo(new Entry("site", "https://example.com") { Arguments = "-a" }, "b"); Assert.Equal("https://example.com", info.FileName); Assert.Equal("-a b", info.Arguments); Assert.True(info.UseShellExecute);
   // A scheme other than http or https is refused with an ArgumentException.
   Assert.Equal(L.T("URLはhttpまたはhttpsで指定してください。"), Assert.Throws<ArgumentException>(() => Commands.StartInfo(new Entry("f", "ftp://example.com/x"), "")).Message);
  }

  [Fact] public void StartupCommitEnablesDisablesAndRollsBack() {
   string state = null, exe = @"C:\My Apps\MoonlightLauncher.exe";
   // Enabling writes the quoted executable path followed by --startup; disabling writes null.
   Startup.Commit(true, exe, () => { }, () => state, v => state = v); Assert.Equal("\"" + exe + "\" --startup", state);
   Startup.Commit(false, exe, () => { }, () => state, v => state = v); Assert.Null(state);
   // When saving throws, the same exception propagates and the previous value is written back.
   state = "previous"; Assert.Throws<UnauthorizedAccessException>(() => Startup.Commit(true, exe, () => { throw new UnauthorizedAccessException(); }, () => state, v => state = v)); Assert.Equal("previous", state);
   // The first write succeeds and the rollback write fails, so Commit throws an IOException with
   // its own message.
   int writes = 0; var failed = Assert.Throws<IOException>(() => Startup.Commit(true, exe, () => { throw new IOException("disk"); }, () => state, v => { if (++writes > 1) throw new UnauthorizedAccessException(); }));
   Assert.StartsWith("設定保存に失敗し", failed.Message);
  }

  [Fact] public void FindShortcutFindsOneMovedShortcutRefusesTwoAndReportsNone() {
   string root = Ui.Folder(), first = Path.Combine(root, "a", "App.lnk"); Directory.CreateDirectory(Path.GetDirectoryName(first)); File.WriteAllText(first, "1");
   // The lookup goes by file name, ignoring case, across all roots, and a missing root is skipped.
   Assert.Equal(first, ShellFiles.FindShortcut(Path.Combine(root, "old", "app.lnk"), new[] { root, Path.Combine(root, "missing") }));
   Directory.CreateDirectory(Path.Combine(root, "b")); File.WriteAllText(Path.Combine(root, "b", "APP.lnk"), "2");
   // Two shortcuts with the same name raise an IOException instead of a guess.
   Assert.StartsWith("同名のショートカットが複数見つかりました。", Assert.Throws<IOException>(() => ShellFiles.FindShortcut("App.lnk", new[] { root })).Message);
   Assert.Throws<FileNotFoundException>(() => ShellFiles.FindShortcut("Other.lnk", new[] { root }));
  }

  [Fact] public void PreserveCopiesShortcutUnderItsHashKeepingItsName() {
   string root = Ui.Folder(), lnk = Path.Combine(root, "日本語 Demo App.lnk"), folder = Path.Combine(root, "shortcuts"); File.WriteAllBytes(lnk, new byte[] { 1, 2, 3 });
   var config = new Config(); config.Entries.Add(new Entry("demo", "\"" + lnk + "\"")); config.Entries.Add(new Entry("calc", "calc.exe"));
   // Deleting the source afterwards shows the entry now points at the independent copy.
   ShellFiles.Preserve(config, folder); File.Delete(lnk);
   // Preserve strips the quotes from the target and gives the copy a hex file name. The original
   // name without extension becomes DisplayName, and entries other than shortcuts are untouched.
   Assert.Equal(Path.Combine(folder, "039058C6F2C0CB492C533B0A4D14EF77CC0F78ABCCCED5287D84A1A2011CFB81.lnk"), config.Entries[0].Target); Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(config.Entries[0].Target));
   Assert.Equal("日本語 Demo App", config.Entries[0].DisplayName); Assert.Equal("calc.exe", config.Entries[1].Target); Assert.Null(config.Entries[1].DisplayName);
  }

  [Fact] public void LanguagesFallBackToJapaneseAndApplyRetextsForms() {
   Assert.Equal("ja", L.Normalize(null)); Assert.Equal("ja", L.Normalize("fr")); Assert.Equal("zh-CN", L.Normalize("zh-CN"));
   // Text with no translation comes back unchanged.
   L.Language = "en"; Assert.Equal("Save", L.T("保存")); Assert.Equal("未知の文", L.T("未知の文"));
   using (var form = new Form()) {
    var label = new Label { Text = "引数" }; Button button = Theme.Button("保存"); var box = new TextBox { Text = "保存" }; var grid = new DataGridView(); grid.Columns.Add("name", "登録名");
    form.Controls.AddRange(new Control[] { label, button, box, grid });
    // Ends with ja to show Apply translates from already translated text back to the source. The
    // text box content is never altered.
    foreach (var expected in new[] { new[] { "en", "Arguments", "Save", "Command name" }, new[] { "zh-CN", "参数", "保存", "命令名称" }, new[] { "ja", "引数", "保存", "登録名" } }) {
     L.Language = expected[0]; L.Apply(form);
     Assert.Equal(expected.Skip(1), new[] { label.Text, button.Text, grid.Columns[0].HeaderText });
    }
    Assert.Equal("保存", box.Text);
   }
  }
 }
}
