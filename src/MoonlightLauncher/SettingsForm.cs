/*
 * An editing window for the launcher config. A grid holds one row per entry (name, target,
 * arguments, working folder), with the display name kept in the row's Tag, alongside
 * remember-position and startup boxes and a language picker. Build reads the grid back into a new
 * Config and validates it. Commit also preserves shortcuts, saves the file and updates startup
 * registration, then sets Result for the launcher to read on close. Picking a language changes
 * L.Language at once, and closing without a Result restores the language captured at construction.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MoonlightLauncher {
 internal class SettingsForm : Form {
  /// <summary>
  /// Codes in the same order as the combo items, so a SelectedIndex maps directly to a code.
  /// </summary>
  private static readonly string[] Languages = { "ja", "en", "zh-CN" };
  /// <summary>
  /// language is the L.Language in effect when the window was created, restored on close without a
  /// Result. registered holds the startup value in test mode.
  /// </summary>
  private readonly Config config; private readonly bool test; private readonly string language = L.Language; private string registered;
  private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RowHeadersVisible = false, BackgroundColor = Theme.Panel, BorderStyle = BorderStyle.None, EnableHeadersVisualStyles = false };
  private readonly CheckBox remember = new CheckBox { Text = "最後の位置を記憶する", AutoSize = true }, startup = new CheckBox { Text = "スタートアップに登録する", AutoSize = true };
  private readonly ComboBox languages = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Theme.Panel, ForeColor = Theme.Text };
  public Config Result { get; private set; }
  public bool ExitRequested { get; private set; }
  public SettingsForm(Config config, Point location, bool test) {
   this.config = config.Copy(); this.test = test;
   Text = "Moonlight — 設定"; BackColor = Theme.Bg; ForeColor = Theme.Text; Size = new Size(760, 440);
   // Point.Empty centres the window on screen. Any other location is clamped to its screen's
   // working area, so (30000,20000) ends at the bottom-right corner minus the window size.
   if (location == Point.Empty) StartPosition = FormStartPosition.CenterScreen; else { StartPosition = FormStartPosition.Manual; Location = LauncherForm.Clamp(location, Size, Screen.FromPoint(location).WorkingArea); }
   grid.DefaultCellStyle.BackColor = Theme.Panel; grid.DefaultCellStyle.ForeColor = Theme.Text; grid.DefaultCellStyle.SelectionBackColor = Theme.Accent; grid.DefaultCellStyle.SelectionForeColor = Theme.Bg; grid.ColumnHeadersDefaultCellStyle.BackColor = Theme.Bg; grid.ColumnHeadersDefaultCellStyle.ForeColor = Theme.Text;
   foreach (string header in new[] { "登録名", "起動先（アプリ・フォルダー・URL）", "引数", "作業フォルダー（任意）" }) grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = header });
   // DisplayName rides in the row Tag so it survives edits and Build can read it back. Rows added
   // later have no Tag.
   foreach (Entry e in this.config.Entries) grid.Rows[grid.Rows.Add(e.Name, e.Target, e.Arguments, e.WorkingDirectory)].Tag = e.DisplayName;
   remember.Checked = this.config.RememberPosition;
   // The box is ticked only if the stored command equals this executable's command exactly. A read
   // failure disables the box, and Commit then skips startup handling.
   try { startup.Checked = Read() == Startup.Command(Application.ExecutablePath); } catch (Exception) { startup.Enabled = false; startup.Text = "スタートアップ設定を読み取れません"; }
   languages.Items.AddRange(new object[] { "日本語", "English", "简体中文" }); languages.SelectedIndex = Array.IndexOf(Languages, this.config.Language);
   // Changing the language retexts this window immediately.
   languages.SelectedIndexChanged += (s, e) => { L.Language = Languages[languages.SelectedIndex]; Retext(); };
   Button add = Theme.Button("ファイル追加"), folder = Theme.Button("フォルダー追加"), remove = Theme.Button("選択行を削除"), save = Theme.Button("保存"), cancel = Theme.Button("キャンセル"), exit = Theme.Button("アプリケーションを終了する");
   add.Click += (s, e) => { using (var d = new OpenFileDialog { Multiselect = true, Title = L.T("起動先") }) if (d.ShowDialog(this) == DialogResult.OK) Add(d.FileNames); };
   folder.Click += (s, e) => { using (var d = new FolderBrowserDialog()) if (d.ShowDialog(this) == DialogResult.OK) Add(new[] { d.SelectedPath }); };
   // The selection is copied to a list before rows are removed, and the new-row placeholder is
   // skipped.
   remove.Click += (s, e) => { foreach (DataGridViewRow row in grid.SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList()) grid.Rows.Remove(row); };
   // The window closes only after a successful commit. On error it stays open and Result stays
   // null.
   save.Click += (s, e) => { try { Commit(); Close(); } catch (Exception err) { MessageBox.Show(err.Message, L.T("保存できません")); } };
   cancel.Click += (s, e) => Close(); exit.Click += (s, e) => RequestExit(); CancelButton = cancel;
   Label hint = new Label { Text = "チェック項目は「保存」で反映。登録するファイルはこの画面へD&Dできます。set は設定用です。", AutoSize = true, ForeColor = Theme.Accent, UseMnemonic = false };
   var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) };
   panel.Controls.AddRange(new Control[] { add, folder, remove, remember, startup, new Label { Text = "表示言語", AutoSize = true }, languages, hint, save, cancel, exit });
   // Flow breaks after remove, languages and hint split the panel into four rows.
   foreach (Control c in new Control[] { remove, languages, hint }) panel.SetFlowBreak(c, true);
   // Retext translates the Japanese texts set above into the current language.
   Controls.Add(grid); Controls.Add(panel); Drops.Attach(this, Add); Retext();
  }
  private void Retext() { Font = new Font(L.FontName, 9f); L.Apply(this); }
  /// <summary>
  /// The name is the file name without its extension, with whitespace and quotes removed because
  /// validation refuses them. "My \"Tool\".sh" gives "MyTool" and "/opt/tools" gives "tools".
  /// </summary>
  internal void Add(string[] paths) { foreach (string path in paths) grid.Rows.Add(new string(Path.GetFileNameWithoutExtension(path).Where(ch => !char.IsWhiteSpace(ch) && ch != '"').ToArray()), path, "", ""); }
  /// <summary>
  /// A null cell value becomes an empty string.
  /// </summary>
  private static string Cell(DataGridViewRow row, int column) { return Convert.ToString(row.Cells[column].Value); }
  internal Config Build() {
   // EndEdit commits any cell still being edited. Position is carried over, and the language is
   // the current L.Language, so a previewed choice is saved.
   grid.EndEdit(); var c = new Config { RememberPosition = remember.Checked, HasPosition = config.HasPosition, PositionX = config.PositionX, PositionY = config.PositionY, Language = L.Language };
   foreach (DataGridViewRow row in grid.Rows) if (!row.IsNewRow) c.Entries.Add(new Entry(Cell(row, 0), Cell(row, 1)) { Arguments = Cell(row, 2), WorkingDirectory = Cell(row, 3), DisplayName = row.Tag as string });
   // Store.Validate throws on blank, spaced, quoted or duplicate names; a name equal to the
   // settings command, "SET" included, is then refused.
   Store.Validate(c); if (c.Entries.Any(e => Commands.IsSettings(e.Name))) throw new InvalidDataException(L.T("set は設定用です。別の登録名に変更してください。"));
   return c;
  }
  internal void Commit() {
   // Build runs first, so invalid input throws before any shortcut is copied or any file is
   // written.
   Config c = Build(); if (!test) ShellFiles.Preserve(c, Path.Combine(Path.GetDirectoryName(Store.PathName), "shortcuts"));
   Action save = () => { if (!test) Store.Save(c, Store.PathName); };
   // Startup.Commit receives the save action together with read and write, so it can restore the
   // previous registration when saving fails.
   if (startup.Enabled) Startup.Commit(startup.Checked, Application.ExecutablePath, save, Read, Write); else save();
   // Result is set last, so any exception leaves it null.
   Result = c;
  }
  /// <summary>
  /// In test mode the startup value lives in registered, not in Startup.Read and Startup.Write.
  /// </summary>
  private string Read() { return test ? registered : Startup.Read(); }
  private void Write(string value) { if (test) registered = value; else Startup.Write(value); }
  public void RequestExit() { ExitRequested = true; Close(); }
  /// <summary>
  /// Cancel, exit and failed saves all close without a Result, so the previewed language is undone.
  /// </summary>
  protected override void OnFormClosed(FormClosedEventArgs e) { if (Result == null) L.Language = language; base.OnFormClosed(e); }
  internal void VerifyOptions() { remember.Checked = true; startup.Checked = true; Commit(); Program.Check(Result.RememberPosition && registered == Startup.Command(Application.ExecutablePath), "settings checkbox transfer"); }
  internal void VerifyLanguage(string language) {
   languages.SelectedIndex = Array.IndexOf(Languages, language);
   Program.Check(L.Language == language && Text == L.T("Moonlight — 設定") && ((Button)CancelButton).Text == L.T("キャンセル") && grid.Columns[0].HeaderText == L.T("登録名"), "settings language " + language);
  }
 }
}
