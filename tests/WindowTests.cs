/*
 * xUnit tests that build the launcher and settings windows in test mode and drive them through Ui.
 * They cover startup hiding and the wake message, keys, dragging and position clamping, one
 * settings window at a time, drops, language switching, refused input and exit. Dispose closes
 * every open form and resets the language, so a failing test cannot leak windows or a language
 * into the next.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MoonlightLauncher.Tests {
 public class WindowTests : IDisposable {
  public WindowTests() { L.Language = "ja"; }
  public void Dispose() { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose(); L.Language = "ja"; }
  /// <summary>
  /// The hint is the first Label found in the bar.
  /// </summary>
  private static Label Hint(LauncherForm bar) { return Ui.Find<Label>(bar); }
  /// <summary>
  /// SingleOrDefault throws if two settings windows are open, so every use also checks that only
  /// one exists.
  /// </summary>
  private static SettingsForm Settings() { return Application.OpenForms.OfType<SettingsForm>().SingleOrDefault(); }

  [Fact] public void BarStartsWithDefaultEntriesAtTopCentreAndHiddenForStartup() {
   using (var bar = new LauncherForm(Store.Defaults(), true, false)) {
    bar.Show(); Rectangle area = Screen.PrimaryScreen.WorkingArea;
    // The default position is centred at the top of the primary working area; 380 is the bar
    // width.
    Assert.True(bar.Visible); Assert.Equal(new Point(area.Left + (area.Width - 380) / 2, area.Top), bar.Location); Assert.Equal(L.T("コマンド / set で設定"), Hint(bar).Text);
    Ui.Find<TextBox>(bar).Text = "calc"; Assert.Equal("calc 1/1", Hint(bar).Text);
   }
   // With startup set, Show leaves the bar hidden but with a handle, and the wake message makes it
   // visible.
   using (var bar = new LauncherForm(Store.Defaults(), true, true)) { bar.Show(); Assert.False(bar.Visible); Assert.True(bar.IsHandleCreated); Ui.Send(bar, Program.WakeMessage); Assert.True(bar.Visible); }
  }

  [Fact] public void SelfCheckCoversHotkeySetCompletionCyclingLaunchAndDrops() {
   using (var bar = new LauncherForm(Store.Defaults(), true, false)) { bar.Show(); bar.Verify(); Assert.True(bar.Visible); Assert.Null(Settings()); }
  }

  [Fact] public void KeysLaunchTheChosenMatchAndEscHides() {
   Config config = Store.Defaults(); config.Entries.Add(new Entry("echo", "/bin/echo") { DisplayName = "Echo Tool" });
   using (var bar = new LauncherForm(config, true, false)) {
    bar.Show(); TextBox box = Ui.Find<TextBox>(bar);
    // The added echo entry gives four matches for "e", shown by display name. Two Downs reach the
    // third, home.
    box.Text = "e"; Assert.Equal("Echo Tool 1/4", Hint(bar).Text); Ui.Press(bar, Keys.Down); Ui.Press(bar, Keys.Down); Assert.Equal("home 3/4", Hint(bar).Text);
    box.Text = "ec a b"; Ui.Press(bar, Keys.Tab); Assert.Equal("echo a b", box.Text);
    // Down then Enter launches the second match, expected to be default entry 2.
    box.Text = "e"; Ui.Press(bar, Keys.Down); Ui.Press(bar, Keys.Enter); Assert.Equal(Store.Defaults().Entries[2].Target, bar.Launched.FileName); Assert.False(bar.Visible); Assert.Equal("", box.Text);
    // 0x312 is the hotkey message, which shows the hidden bar.
    Ui.Send(bar, 0x312); Assert.True(bar.Visible); Ui.Press(bar, Keys.Escape); Assert.False(bar.Visible);
   }
  }

  [Fact] public void RememberedPositionIsClampedAndSavedAfterADrag() {
   Config config = Store.Defaults(); config.RememberPosition = config.HasPosition = true; config.PositionX = 30000; config.PositionY = 20000;
   using (var bar = new LauncherForm(config, true, false)) {
    // The far-off saved position is clamped to the bottom-right of that screen's working area,
    // offset by the 380 by 38 bar.
    bar.Show(); Rectangle area = Screen.FromPoint(new Point(30000, 20000)).WorkingArea; Assert.Equal(new Point(area.Right - 380, area.Bottom - 38), bar.Location);
    bar.Location = new Point(100, 100); Application.DoEvents();
    // Dragging from (10,10) to (60,30) moves the bar by (50,20). Because RememberPosition is set,
    // config gets the new position too.
    Ui.Call(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0)); Ui.Call(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, 30, 0)); Ui.Call(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 60, 30, 0));
    Assert.Equal(new Point(150, 120), bar.Location); Assert.Equal(new[] { 150, 120 }, new[] { config.PositionX, config.PositionY });
   }
  }

  [Fact] public void SetAndDropsOpenOneSettingsWindowAndASavedLanguageRetextsTheBar() {
   using (var bar = new LauncherForm(Store.Defaults(), true, false)) {
    bar.Show(); Ui.Find<TextBox>(bar).Text = "set"; Ui.Press(bar, Keys.Enter); SettingsForm settings = Settings(); Assert.NotNull(settings);
    // A drop on the bar's text box goes to the already open settings window, and the space is
    // stripped from the name.
    Ui.Drop(Ui.Find<TextBox>(bar), "/opt/My App.exe"); Assert.Same(settings, Settings()); Assert.Equal("MyApp", settings.Build().Entries.Last().Name);
    settings.VerifyLanguage("en"); settings.Commit(); settings.Close();
    // After saving English, the bar's menu and hint are retexted; the box still holds "set".
    Assert.Null(Settings()); Assert.Equal("en", L.Language); Assert.Equal(new[] { "Show", "Settings (set)", "Exit application" }, bar.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text)); Assert.Equal("Press Enter to open settings", Hint(bar).Text);
    // The new entry is found when typed in lower case.
    Ui.Find<TextBox>(bar).Text = "myapp"; Assert.Equal("MyApp 1/1", Hint(bar).Text);
   }
  }

  [Fact] public void SavingEditedRowsGivesTheirEntriesAndOptions() {
   Config config = Store.Defaults(); config.Entries[0].DisplayName = "Notes"; config.HasPosition = true; config.PositionX = 7;
   using (var settings = new SettingsForm(config, new Point(30000, 20000), true)) {
    Rectangle area = Screen.FromPoint(new Point(30000, 20000)).WorkingArea; Assert.Equal(new Point(area.Right - settings.Width, area.Bottom - settings.Height), settings.Location);
    settings.Show(); DataGridView grid = Ui.Find<DataGridView>(settings);
    // Row 0 is edited in place, and row 1 is removed through the delete button.
    grid.Rows[0].Cells[0].Value = "memo"; grid.Rows[0].Cells[2].Value = "-n"; grid.ClearSelection(); grid.Rows[1].Selected = true; Ui.Find<Button>(settings, b => b.Text == "選択行を削除").PerformClick();
    settings.VerifyOptions();
    Assert.Equal(new[] { "memo", "explorer", "home" }, settings.Result.Entries.Select(e => e.Name)); Assert.Equal("-n", settings.Result.Entries[0].Arguments); Assert.Equal("Notes", settings.Result.Entries[0].DisplayName);
    // Display name and position come through from the original config, while that config keeps its
    // old name.
    Assert.True(settings.Result.HasPosition); Assert.Equal(7, settings.Result.PositionX); Assert.Equal("notepad", config.Entries[0].Name);
   }
  }

  [Fact] public void RefusedInputsLeaveNoResult() {
   using (var settings = new SettingsForm(Store.Defaults(), Point.Empty, true)) {
    settings.Show(); DataGridView grid = Ui.Find<DataGridView>(settings);
    // Each case gives a column, a value and the expected message. The row is restored afterwards
    // so each case tests only its own fault; "Notepad" clashes with "notepad" despite its case.
    foreach (var bad in new[] { Tuple.Create(1, "", "登録名と起動先を入力してください。"), Tuple.Create(0, "my calc", "登録名に空白や引用符は使えません。"), Tuple.Create(0, "Notepad", "登録名が重複しています: Notepad"), Tuple.Create(0, "SET", "set は設定用です。別の登録名に変更してください。") }) {
     grid.Rows[1].Cells[bad.Item1].Value = bad.Item2;
     Assert.Equal(bad.Item3, Assert.Throws<InvalidDataException>(() => settings.Commit()).Message); Assert.Null(settings.Result);
     grid.Rows[1].Cells[0].Value = "calc"; grid.Rows[1].Cells[1].Value = "calc.exe";
    }
   }
  }

  [Fact] public void DroppedFileBecomesARow() {
   using (var settings = new SettingsForm(Store.Defaults(), Point.Empty, true)) {
    settings.Show(); Ui.Drop(Ui.Find<DataGridView>(settings), "/opt/tools/My \"Tool\".sh", "/opt/tools");
    // Skip(4) passes over the four default entries, so only the two dropped paths are compared.
    Assert.Equal(new[] { "MyTool", "/opt/tools/My \"Tool\".sh", "tools", "/opt/tools" }, settings.Build().Entries.Skip(4).SelectMany(e => new[] { e.Name, e.Target }));
   }
  }

  [Fact] public void LanguageChoiceRetextsTheWindowAndCancelRestoresIt() {
   var settings = new SettingsForm(Store.Defaults(), Point.Empty, true); settings.Show();
   settings.VerifyLanguage("zh-CN"); Assert.Equal("记住上次位置", Ui.Find<CheckBox>(settings).Text);
   // The cancel button is found by its Chinese text. Closing without a Result restores ja.
   Ui.Find<Button>(settings, b => b.Text == "取消").PerformClick(); Assert.True(settings.IsDisposed); Assert.Null(settings.Result); Assert.Equal("ja", L.Language);
  }

  [Fact] public void ExitButtonRequestsExitWithoutResultAndEndsTheBar() {
   using (var bar = new LauncherForm(Store.Defaults(), true, false)) {
    bar.Show(); Ui.Find<TextBox>(bar).Text = "set"; Ui.Press(bar, Keys.Enter); SettingsForm settings = Settings();
    Ui.Find<Button>(settings, b => b.Text == "アプリケーションを終了する").PerformClick();
    // The bar is disposed because Settled closes it when exit is requested.
    Assert.True(settings.ExitRequested); Assert.Null(settings.Result); Assert.True(bar.IsDisposed);
   }
  }
 }
}
