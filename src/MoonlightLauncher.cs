/*
 * Runs the launcher as a single-instance tray and command-bar app, plus two special modes selected
 * by the first argument. The first of these, --probe, writes a marker file and exits; the second,
 * --self-test, runs the automated checks. Normal start holds a named mutex, loads the stored
 * config or defaults, and runs LauncherForm. A second normal start instead broadcasts WakeMessage
 * so the running instance can show itself. Test drives Store, Startup, Commands, ShellFiles, L and
 * both forms against a throwaway folder and writes PASS/FAIL lines and screenshots to the output
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Drawing.Text;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
namespace MoonlightLauncher
{
    internal static class Program
    {
        /// <summary>
        /// Registered by string, so every process that registers the same text gets the same
        /// message id, which lets separate instances signal each other.
        /// </summary>
        public static readonly int WakeMessage = RegisterWindowMessage("MoonlightLauncher.Show.1");
        [DllImport("user32.dll", CharSet=CharSet.Unicode)] private static extern int RegisterWindowMessage(string text);
        [DllImport("user32.dll")] private static extern bool PostMessage(IntPtr h, int msg, IntPtr wp, IntPtr lp);
        [STAThread] private static void Main(string[] args)
        {
            // Handled before any UI setup so the self-test can launch this executable as a child
            // process and confirm the launch by reading the file.
            if (args.Length == 2 && args[0] == "--probe") { File.WriteAllText(args[1], "launched"); return; }
            Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 2 && args[0] == "--self-test") { Test(args[1]); return; }
            bool created; using (var mutex = new Mutex(true, "Local\\MoonlightLauncher.1", out created))
            {
                // A second instance performs no command reads or launches; it asks the existing instance to show itself and exits.
                if (!created) { if (!args.Contains("--startup")) PostMessage((IntPtr)0xffff, WakeMessage, IntPtr.Zero, IntPtr.Zero); return; }
                Config config;
                // A read failure stops startup with a message rather than falling back to
                // defaults. Running on defaults could later save over the unreadable file.
                try { config = File.Exists(Store.PathName) ? Store.Read(Store.PathName) : Store.Defaults(); }
                catch (Exception exception) { MessageBox.Show(L.T("設定を読み取れません。元ファイルは保持しています。\n") + Store.PathName + "\n" + exception.Message, "Moonlight"); return; }
                Application.Run(new LauncherForm(config, false, args.Contains("--startup")));
            }
        }
        /// <summary>
        /// Every self-test step goes through this, so the first failed condition throws and ends
        /// the run in Test's catch.
        /// </summary>
        internal static void Check(bool ok, string reason) { if (!ok) throw new Exception(reason); }
        /// <summary>
        /// DoEvents lets the shown form lay out and paint before it is captured at its current
        /// size.
        /// </summary>
        private static void Render(Form f, string path) { f.Show(); Application.DoEvents(); using (var bitmap = new Bitmap(f.Width, f.Height)) { f.DrawToBitmap(bitmap, new Rectangle(0,0,f.Width,f.Height)); bitmap.Save(path); } f.Close(); }
        private static void Test(string output)
        {
            // A unique work folder per run keeps leftover files from earlier runs from affecting
            // file-existence checks.
            Directory.CreateDirectory(output); string work = Path.Combine(output, "test-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(work);
            var lines = new List<string>();
            try
            {
                // Migration, Unicode (日本語) and window-position durability.
                string path = Path.Combine(work, "commands.json");
                // This JSON has no position fields, so Read must yield RememberPosition false
                // while keeping the single entry.
                File.WriteAllText(path, "{\"Entries\":[{\"Name\":\"notepad\",\"Target\":\"notepad.exe\"}]}");
                Config migrated = Store.Read(path);
                Check(!migrated.RememberPosition && migrated.Entries.Count == 1, "legacy config");
                // X = -1500 places the window on a monitor left of the primary, so the roundtrip
                // must keep negative coordinates.
                Config saved = Store.Defaults(); saved.RememberPosition = true; saved.HasPosition = true; saved.PositionX = -1500; saved.PositionY = 100; saved.Entries.Add(new Entry("日本語", @"C:\日本語 フォルダー"));
                Store.Save(saved, path); Config back = Store.Read(path);
                // The .bak check only holds because the file already existed when Save ran.
                Check(back.RememberPosition && back.PositionX == -1500 && back.Entries.Last().Name == "日本語" && File.Exists(path + ".bak"), "position roundtrip");
                lines.Add("PASS: legacy settings, Unicode, position persistence and backup");
                // A 380x38 window at (3000,2000) on a 1920x1080 area is pulled back to (1920-380,
                // 1080-38) = (1540, 1042).
                Check(LauncherForm.Clamp(new Point(3000, 2000), new Size(380, 38), new Rectangle(0, 0, 1920, 1080)) == new Point(1540, 1042), "offscreen");
                // On a monitor spanning -1920..0, (-1500,100) already fits because its right edge
                // is -1120, so it must stay unchanged.
                Check(LauncherForm.Clamp(new Point(-1500, 100), new Size(380, 38), new Rectangle(-1920, 0, 1920, 1080)) == new Point(-1500, 100), "negative monitor");
                lines.Add("PASS: offscreen correction and negative monitor coordinates");

                // Startup uses an isolated fake registry. It never touches Windows' Run key.
                string state = null; string exe = @"C:\My Apps\MoonlightLauncher.exe";
                // The getter and setter close over the local state, so Commit's registry writes
                // land in this variable.
                Func<string> get = () => state; Action<string> set = value => state = value;
                // The expected value quotes the path, because the path contains a space. The
                // --startup flag it adds is the one Main checks before suppressing the wake
                // broadcast.
                Startup.Commit(true, exe, () => { }, get, set); Check(state == "\"" + exe + "\" --startup", "startup enable");
                Startup.Commit(false, exe, () => { }, get, set); Check(state == null, "startup disable");
                state = "previous"; bool failed = false;
                // The save callback throws, and Commit must put back the earlier value
                // ("previous") before the exception escapes.
                try { Startup.Commit(true, exe, () => { throw new IOException("test"); }, get, set); } catch (IOException) { failed = true; }
                Check(failed && state == "previous", "startup rollback");
                lines.Add("PASS: startup enable/disable and rollback via isolated fake registry; real startup unchanged");

                // Built-in launcher safety: unregistered URL and arguments.
                string extra; Check(Commands.Resolve(saved, "https://example.com", null, out extra) == null, "unregistered URL");
                // The quoted argument must come back with its quotes intact so the path with a
                // space reaches the target as one argument.
                Entry entry = Commands.Resolve(saved, "notepad \"C:\\a b.txt\"", null, out extra);
                Check(entry != null && extra == "\"C:\\a b.txt\"", "arguments");
                using (var f = new LauncherForm(Store.Defaults(), true, false)) { f.Show(); Application.DoEvents(); f.Verify(); Render(f, Path.Combine(output, "preview.png")); }
                lines.Add("PASS: hotkey show/hide toggle, settings guard, set, completion, cycling, registered-only launch and drop targets");
                using (var sf = new SettingsForm(saved, new Point(120,240), true)) { sf.VerifyOptions(); Render(sf, Path.Combine(output, "settings-preview.png")); }
                // RequestExit must not produce a Result, because a Result would mean the settings
                // were saved implicitly on exit.
                using (var sf = new SettingsForm(saved, Point.Empty, true)) { sf.RequestExit(); Check(sf.ExitRequested && sf.Result == null, "exit without implicit save"); }
                lines.Add("PASS: settings checkbox transfer and application-exit request");
                // Language settings are real UI strings: save, read, copy, render, cancel and fall back.
                foreach (string language in new[] { "ja", "zh-CN", "en" })
                {
                    Config languageConfig = saved.Copy(); languageConfig.Language = language;
                    Store.Save(languageConfig, path);
                    Check(Store.Read(path).Language == language && languageConfig.Copy().Language == language, "language persistence");
                    // The form is given saved, not languageConfig, and disposed without saving.
                    // The following check therefore proves that closing it restores L.Language.
                    using (var sf = new SettingsForm(saved, Point.Empty, true)) { sf.VerifyLanguage(language); Render(sf, Path.Combine(output, "settings-" + language + ".png")); }
                    Check(L.Language == "ja", "cancel restores language");
                    using (var f = new LauncherForm(languageConfig, true, false)) { f.Show(); Application.DoEvents(); Check(f.ContextMenuStrip.Items[0].Text == L.T("表示"), "menu language"); Render(f, Path.Combine(output, "bar-" + language + ".png")); }
                    // L.Language is process-wide, so it is reset before the next language's
                    // checks.
                    L.Language = "ja";
                }
                Check(L.Normalize(null) == "ja" && L.Normalize("unknown") == "ja", "legacy language fallback");
                lines.Add("PASS: three-language selection, settings/menu rendering, persistence, cancellation, legacy fallback");
                string marker = Path.Combine(work, "launch marker.txt");
                // This launches this executable through Commands.StartInfo with a marker path
                // containing a space. It passes only if the child gets the path as one argument,
                // writes the marker and exits with 0.
                using (Process p = Process.Start(Commands.StartInfo(new Entry("probe", Application.ExecutablePath), "--probe \"" + marker + "\"")) ) Check(p.WaitForExit(10000) && p.ExitCode == 0 && File.ReadAllText(marker)=="launched", "actual launch");
                lines.Add("PASS: actual process launch with quoted path");

                // Shortcut durability checks use a real .lnk and Japanese folder/name data.
                string lnk = Path.Combine(work, "日本語 Demo App.lnk"); string shortcutMarker = Path.Combine(work, "shortcut marker.txt");
                // The shortcut is built through late-bound COM calls on WScript.Shell, so a real
                // .lnk with embedded arguments is produced.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell"); object shell = Activator.CreateInstance(shellType); object shortcut = null;
                try
                {
                    shortcut = shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
                    var properties = new Dictionary<string, string> { { "TargetPath", Application.ExecutablePath }, { "Arguments", "--probe \"" + shortcutMarker + "\"" }, { "WorkingDirectory", work }, { "IconLocation", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shell32.dll") + ",3" } };
                    foreach (var property in properties) shortcut.GetType().InvokeMember(property.Key, BindingFlags.SetProperty, null, shortcut, new object[] { property.Value });
                    shortcut.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
                }
                finally { if (shortcut != null) Marshal.FinalReleaseComObject(shortcut); Marshal.FinalReleaseComObject(shell); }
                Config shortcutCfg = new Config(); shortcutCfg.Entries.Add(new Entry("demo", lnk));
                Check(Commands.Find(shortcutCfg, "日本語 Demo App").Count == 1 && Commands.Find(shortcutCfg, "demo-app").Count == 1, "original shortcut name search");
                // A bounded recovery search can locate a relocated shortcut by original set/drop filename.
                Check(ShellFiles.FindShortcut(Path.Combine(work, "old", Path.GetFileName(lnk)), new[] { work }) == lnk, "relocated shortcut recovery");
                ShellFiles.Preserve(shortcutCfg, work); File.Delete(lnk);
                // The original .lnk is already deleted, so this passes only if Preserve repointed
                // the entry's target to a file that still exists.
                Check(File.Exists(shortcutCfg.Entries[0].Target) && Commands.Find(shortcutCfg, "日本語 Demo App").Count == 1, "durable shortcut and name");
                using (Image icon = ShellFiles.IconImage(shortcutCfg.Entries[0].Target)) Check(icon.Width > 0, "shell shortcut icon");
                // Process.Start returns null when the shell hands the .lnk off without a process
                // to track, so the wait is skipped and the marker polling below does the checking.
                using (Process p = Process.Start(Commands.StartInfo(shortcutCfg.Entries[0], ""))) if (p != null) Check(p.WaitForExit(10000), "shortcut process completion");
                Stopwatch sw = Stopwatch.StartNew();
                while (!File.Exists(shortcutMarker) && sw.ElapsedMilliseconds < 10000) { Application.DoEvents(); Thread.Sleep(20); }
                Check(File.Exists(shortcutMarker), "launch preserved shortcut");
                lines.Add("PASS: original app-name search, moved shortcut recovery, copied .lnk launch with embedded arguments, and Shell icon");
                lines.Add("All tests passed.");
            }
            catch (Exception exception) { lines.Add("FAIL: " + exception); Environment.ExitCode = 1; }
            finally { File.WriteAllLines(Path.Combine(output, "self-test.txt"), lines.ToArray()); for (int i=0;i<20;i++) try { foreach(string residue in Directory.GetFiles(work)) File.Delete(residue); Directory.Delete(work); break; } catch(IOException) { if(i==19) break; Thread.Sleep(100); } }
        }
    }
}
