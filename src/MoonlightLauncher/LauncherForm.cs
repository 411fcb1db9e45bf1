/*
 * A borderless, always-on-top command bar. Typed text is split into a name and trailing arguments,
 * matched against the config entries, and the chosen entry is launched through Commands.StartInfo
 * and Process.Start. The bar is shown or hidden by a global Alt+Space hotkey registered on its
 * window handle, a wake message, the tray icon or its context menu, and a dragged position can be
 * written back through Store. Only one settings window exists at a time; when it closes, Settled
 * takes its result config and retexts the bar. With test set, a launch is recorded in Launched and
 * nothing is saved or registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MoonlightLauncher {
 internal class LauncherForm : Form {
  /// <summary>
  /// WmHotkey is the Win32 WM_HOTKEY message and ModAlt is MOD_ALT. HotkeyId pairs the registration
  /// in OnHandleCreated with the unregistration in OnHandleDestroyed.
  /// </summary>
  private const int WmHotkey = 0x312, HotkeyId = 1, ModAlt = 1; private const string HotkeyName = "Alt+Space";
  [DllImport("user32.dll")] private static extern bool RegisterHotKey(IntPtr h, int id, int modifiers, int key);
  [DllImport("user32.dll")] private static extern bool UnregisterHotKey(IntPtr h, int id);
  /// <summary>
  /// hidden is true only until the first SetVisibleCore call, where it makes a startup launch
  /// create its handle without appearing.
  /// </summary>
  private Config config; private readonly bool test; private bool hidden;
  private readonly PictureBox icon = new PictureBox { Location = new Point(8, 7), Size = new Size(24, 24), SizeMode = PictureBoxSizeMode.Zoom };
  private readonly TextBox box = new TextBox { Location = new Point(40, 10), Width = 150, BorderStyle = BorderStyle.None, BackColor = Theme.Bg, ForeColor = Theme.Text };
  private readonly Label hint = new Label { Location = new Point(196, 0), Size = new Size(176, 38), TextAlign = ContentAlignment.MiddleRight, ForeColor = Theme.Accent, AutoEllipsis = true, UseMnemonic = false };
  private readonly ToolTip tip = new ToolTip(); private readonly NotifyIcon tray = new NotifyIcon { Icon = SystemIcons.Application };
  /// <summary>
  /// index points into matches and is reset to 0 by every Match. grab holds the cursor's offset
  /// from the form's corner during a drag and is null otherwise. shown is the entry the icon was
  /// last drawn for.
  /// </summary>
  private List<Entry> matches = new List<Entry>(); private int index; private Point? grab; private SettingsForm settings; private Entry shown;
  internal ProcessStartInfo Launched { get; private set; }
  public LauncherForm(Config config, bool test, bool startup) {
   // The language is set before Texts runs, so the first texts already use the configured
   // language.
   this.config = config; this.test = test; hidden = startup; L.Language = L.Normalize(config.Language);
   FormBorderStyle = FormBorderStyle.None; TopMost = true; ShowInTaskbar = false; StartPosition = FormStartPosition.Manual; ClientSize = new Size(380, 38); BackColor = Theme.Bg; ForeColor = Theme.Text;
   Controls.AddRange(new Control[] { icon, box, hint });
   foreach (Control c in new Control[] { this, icon, hint }) {
    // Drag handlers go on the form, icon and hint but not the box, so clicks in the box still edit
    // text. Example: form at (100,100) and a press at screen (110,110) give grab (10,10); moving
    // to screen (160,130) puts the form at (150,120).
    c.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) grab = Point.Subtract(((Control)s).PointToScreen(e.Location), (Size)Location); };
    c.MouseMove += (s, e) => { if (grab != null) Location = Point.Subtract(((Control)s).PointToScreen(e.Location), (Size)grab.Value); };
    // Releasing the mouse ends the drag and persists the new position.
    c.MouseUp += (s, e) => { if (grab != null) { grab = null; Remember(); } };
   }
   // The three items start with empty text. Texts fills them by index, so their order must match
   // its keys array.
   ContextMenuStrip = new ContextMenuStrip(); ContextMenuStrip.Items.Add("", null, (s, e) => ShowBar()); ContextMenuStrip.Items.Add("", null, (s, e) => OpenSettings(null)); ContextMenuStrip.Items.Add("", null, (s, e) => Close());
   tray.ContextMenuStrip = ContextMenuStrip; tray.DoubleClick += (s, e) => ShowBar(); tray.Visible = !test;
   // Every edit re-runs matching. Drops are handed to OpenSettings, and the self-check expects
   // every control to accept drops.
   box.TextChanged += (s, e) => Match(); Drops.Attach(this, OpenSettings);
   Point saved = new Point(config.PositionX, config.PositionY); Rectangle top = Screen.PrimaryScreen.WorkingArea;
   // A saved position is used only when both flags are set, and it is clamped to the working area
   // of the screen containing it. Otherwise the bar is centred at the top of the primary screen: a
   // 1920-wide area starting at 0 gives x = (1920-380)/2 = 770.
   Location = config.RememberPosition && config.HasPosition ? Clamp(saved, Size, Screen.FromPoint(saved).WorkingArea) : new Point(top.Left + (top.Width - Width) / 2, top.Top);
   Texts();
  }
  /// <summary>
  /// Keeps the whole rectangle inside area. Max is applied last, so the left and top edges win when
  /// size exceeds the area. Example: p (30000,20000), size 380x38, area right 1920 and bottom 1040
  /// gives (1540,1002).
  /// </summary>
  public static Point Clamp(Point p, Size size, Rectangle area) { return new Point(Math.Max(area.Left, Math.Min(p.X, area.Right - size.Width)), Math.Max(area.Top, Math.Min(p.Y, area.Bottom - size.Height))); }
  /// <summary>
  /// Null when there are no matches, because index 0 is not below a count of 0.
  /// </summary>
  private Entry Current { get { return index < matches.Count ? matches[index] : null; } }
  /// <summary>
  /// Rebuilds the font and every localized string, then re-runs Match so the hint is retranslated.
  /// Called from the constructor and after the settings window closes.
  /// </summary>
  private void Texts() {
   Font = new Font(L.FontName, 10f); box.AccessibleName = L.T("コマンド入力。setで設定"); tray.Text = "Moonlight — " + L.T("トレイから表示");
   foreach (Control c in new Control[] { this, icon, box, hint }) tip.SetToolTip(c, HotkeyName + L.T(" / set: 設定 / Esc: 閉じる"));
   string[] keys = { "表示", "設定 (set)", "アプリを終了させる" }; for (int i = 0; i < keys.Length; i++) ContextMenuStrip.Items[i].Text = L.T(keys[i]);
   Match();
  }
  /// <summary>
  /// An empty name yields no matches without calling Find. The index is reset, so the first match
  /// becomes current.
  /// </summary>
  private void Match() { string name, tail; Commands.Split(box.Text, out name, out tail); matches = name.Length == 0 ? new List<Entry>() : Commands.Find(config, name); index = 0; Hint(); }
  private void Hint() {
   // The icon is replaced only when the entry changed or no image exists. The old image is
   // disposed after the new one is assigned, so the picture box never holds a disposed image.
   Entry e = Current; if (icon.Image == null || e != shown) { shown = e; Image old = icon.Image; icon.Image = e == null ? SystemIcons.Application.ToBitmap() : ShellFiles.IconImage(e.Target); if (old != null) old.Dispose(); }
   // Precedence is blank input, then the settings command, then no match, then the match name with
   // its position, e.g. "calc 1/1".
   hint.Text = box.Text.Trim().Length == 0 ? L.T("コマンド / set で設定") : Commands.IsSettings(box.Text) ? L.T("Enterで設定を開く") : e == null ? L.T("未登録です。setで設定 / D&Dで登録") : (string.IsNullOrEmpty(e.DisplayName) ? e.Name : e.DisplayName) + " " + (index + 1) + "/" + matches.Count;
  }
  /// <summary>
  /// Keys handled by Press are consumed here, before the text box sees them.
  /// </summary>
  protected override bool ProcessCmdKey(ref Message msg, Keys keyData) { return Press(keyData) || base.ProcessCmdKey(ref msg, keyData); }
  private bool Press(Keys key) {
   if (key == Keys.Escape) HideBar();
   else if (key == Keys.Enter) Run();
   else if (key == Keys.Tab) { string name, tail; Commands.Split(box.Text, out name, out tail); if (Current != null) { box.Text = (Current.Name + " " + tail).TrimEnd(); box.SelectionStart = box.TextLength; } }
   else if ((key == Keys.Down || key == Keys.Up) && matches.Count > 0) { index = (index + (key == Keys.Down ? 1 : matches.Count - 1)) % matches.Count; Hint(); }
   else return false;
   return true;
  }
  private void Run() {
   // The settings command is checked before resolving, so even an entry named set is never
   // launched.
   if (Commands.IsSettings(box.Text)) { OpenSettings(null); return; }
   string extra; Entry entry = Commands.Resolve(config, box.Text, Current, out extra);
   if (entry == null) { hint.Text = L.T("未登録です。setで設定できます。"); return; }
   // Only a successful start clears the box and hides the bar. A failure shows the message and
   // leaves the input for correction.
   try { ProcessStartInfo info = Commands.StartInfo(entry, extra); if (test) Launched = info; else using (Process.Start(info)) { } box.Clear(); HideBar(); }
   catch (Exception err) { MessageBox.Show(err.Message, L.T("起動できません")); }
  }
  private void ShowBar() { Show(); Activate(); box.Focus(); box.SelectAll(); }
  private void HideBar() { Hide(); Remember(); }
  private void Remember() {
   // The position is written into config even in test mode; only the file save is skipped.
   if (!config.RememberPosition) return; config.HasPosition = true; config.PositionX = Left; config.PositionY = Top;
   // A save failure is reported in the hint rather than thrown, because this runs from mouse-up
   // and hide.
   try { if (!test) Store.Save(config, Store.PathName); } catch (Exception) { hint.Text = L.T("位置を保存できません"); }
  }
  private void OpenSettings(string[] files) {
   // A new window opens below the bar's bottom-left corner; a second request only activates the
   // open one. Files are added to whichever window is current.
   if (settings == null) { settings = new SettingsForm(config, new Point(Left, Bottom), test); settings.FormClosed += (s, e) => Settled((SettingsForm)s); settings.Show(); } else settings.Activate();
   if (files != null) settings.Add(files);
  }
  private void Settled(SettingsForm done) {
   // An exit request closes the bar. Without a result the old config is kept, but Texts still runs
   // to reapply the current language.
   settings = null; if (done.ExitRequested) { Close(); return; }
   if (done.Result != null) config = done.Result;
   Texts();
  }
  /// <summary>
  /// On a startup launch, the first show creates the handle, so the hotkey is registered and wake
  /// messages can arrive, but the bar stays hidden.
  /// </summary>
  protected override void SetVisibleCore(bool value) { if (hidden) { hidden = false; CreateHandle(); value = false; } base.SetVisibleCore(value); }
  protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); if (!test) RegisterHotKey(Handle, HotkeyId, ModAlt, (int)Keys.Space); }
  protected override void OnHandleDestroyed(EventArgs e) { if (!test) UnregisterHotKey(Handle, HotkeyId); base.OnHandleDestroyed(e); }
  /// <summary>
  /// The hotkey toggles visibility; the wake message only shows the bar.
  /// </summary>
  protected override void WndProc(ref Message m) { if (m.Msg == WmHotkey) { if (Visible) HideBar(); else ShowBar(); } else if (m.Msg == Program.WakeMessage) ShowBar(); else base.WndProc(ref m); }
  protected override void OnFormClosed(FormClosedEventArgs e) { tray.Visible = false; tray.Dispose(); base.OnFormClosed(e); }
  /// <summary>
  /// Self-check used in test mode. It drives the hotkey through WndProc and keys through Press,
  /// relying on default entries such as notepad and several names matching "e". It ends with
  /// settings closed, the box empty and the bar shown.
  /// </summary>
  internal void Verify() {
   Message hotkey = Message.Create(Handle, WmHotkey, (IntPtr)HotkeyId, IntPtr.Zero);
   WndProc(ref hotkey); Program.Check(!Visible, "hotkey hide"); WndProc(ref hotkey); Program.Check(Visible, "hotkey show");
   box.Text = "no"; Press(Keys.Tab); Program.Check(box.Text == "notepad", "completion");
   box.Text = "e"; int count = matches.Count; Press(Keys.Down); Program.Check(count > 1 && index == 1, "cycling down"); Press(Keys.Up); Press(Keys.Up); Program.Check(index == count - 1, "cycling wraps up"); Press(Keys.Down); Program.Check(index == 0, "cycling wraps down");
   box.Text = "https://example.com"; Press(Keys.Enter); Program.Check(Launched == null && Visible && hint.Text == L.T("未登録です。setで設定できます。"), "registered-only launch");
   box.Text = "notepad \"C:\\a b.txt\""; Press(Keys.Enter); Program.Check(Launched != null && Launched.FileName == "notepad.exe" && Launched.Arguments == "\"C:\\a b.txt\"" && !Visible && box.Text == "", "launch with arguments"); ShowBar();
   // A temporary entry named set shows that set still opens settings and that a second Enter
   // reuses the same window. The entry is removed afterwards.
   config.Entries.Add(new Entry("set", "notepad.exe")); Launched = null; box.Text = "set"; Press(Keys.Enter); SettingsForm first = settings; Press(Keys.Enter); config.Entries.RemoveAt(config.Entries.Count - 1);
   Program.Check(first != null && settings == first && Launched == null && Application.OpenForms.OfType<SettingsForm>().Count() == 1, "settings guard");
   settings.Close(); Program.Check(settings == null, "settings closed");
   Program.Check(AllowDrop && Controls.Cast<Control>().All(c => c.AllowDrop), "drop targets");
   OpenSettings(new[] { Application.ExecutablePath }); Program.Check(settings != null && settings.Build().Entries.Last().Target == Application.ExecutablePath, "drop opens settings with a row");
   settings.Close(); box.Clear(); ShowBar();
  }
 }
}
