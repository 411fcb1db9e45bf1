/*
 * Translates UI text for three languages, using the Japanese text as the lookup key and the stored
 * translations for English and Simplified Chinese. T maps a key to the current Language, and Key
 * reverses any displayed text back to its key. Apply walks a control tree, records each control's
 * key in its Tag and rewrites Text in place, so the same tree can be switched again. Language is a
 * shared static, so changing it affects every later T call in the process.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MoonlightLauncher
{
    internal static class L
    {
        /// <summary>
        /// Only "ja", "en" and "zh-CN" are recognised. T treats any other value except "en" as
        /// Chinese, so stored values should pass through Normalize.
        /// </summary>
        public static string Language = "ja";
        /// <summary>
        /// Each array holds the English text at index 0 and the Chinese text at index 1.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            {"設定を読み取れません。", new[]{"Cannot read settings.", "无法读取设置。"}},
            {"登録名と起動先を入力してください。", new[]{"Enter a command name and target.", "请输入命令名称和启动目标。"}},
            {"登録名に空白や引用符は使えません。", new[]{"Command names cannot contain spaces or quotes.", "命令名称不能包含空格或引号。"}},
            {"登録名が重複しています: ", new[]{"Duplicate command name: ", "命令名称重复："}},
            {"設定保存に失敗し、スタートアップ登録を元に戻せませんでした。Windowsのスタートアップ設定を確認してください。", new[]{"Saving failed and startup registration could not be restored. Check Windows startup settings.", "保存失败，且无法恢复启动项。请检查 Windows 启动设置。"}},
            {"URLはhttpまたはhttpsで指定してください。", new[]{"Use an http or https URL.", "请使用 http 或 https 网址。"}},
            {"同名のショートカットが複数見つかりました。setから目的の.lnkを登録し直してください。\n", new[]{"Multiple shortcuts have this name. Use set to register the correct .lnk again.\n", "找到多个同名快捷方式。请使用 set 重新添加正确的 .lnk 文件。\n"}},
            {"登録したショートカットが見つかりません。setから.lnkを登録し直してください。", new[]{"Shortcut not found. Use set to register the .lnk again.", "找不到快捷方式。请使用 set 重新添加 .lnk 文件。"}},
            {"Moonlight — 設定", new[]{"Moonlight — Settings", "Moonlight — 设置"}},
            {"最後の位置を記憶する", new[]{"Remember last position", "记住上次位置"}},
            {"スタートアップに登録する", new[]{"Start when I sign in", "登录 Windows 时启动"}},
            {"スタートアップ設定を読み取れません", new[]{"Cannot read startup settings", "无法读取启动设置"}},
            {"チェック項目は「保存」で反映。登録するファイルはこの画面へD&Dできます。set は設定用です。", new[]{"Click Save to apply changes. Drop files here to add commands. set opens settings.", "点击“保存”应用更改。拖入文件以添加命令。set 用于打开设置。"}},
            {"登録名", new[]{"Command name", "命令名称"}},
            {"起動先（アプリ・フォルダー・URL）", new[]{"Target (app, folder or URL)", "启动目标（应用、文件夹或网址）"}},
            {"引数", new[]{"Arguments", "参数"}},
            {"作業フォルダー（任意）", new[]{"Working folder (optional)", "工作目录（可选）"}},
            {"起動先", new[]{"Target", "启动目标"}},
            {"ファイル追加", new[]{"Add files", "添加文件"}},
            {"フォルダー追加", new[]{"Add folder", "添加文件夹"}},
            {"選択行を削除", new[]{"Remove row", "删除所选行"}},
            {"保存", new[]{"Save", "保存"}},
            {"キャンセル", new[]{"Cancel", "取消"}},
            {"アプリケーションを終了する", new[]{"Exit application", "退出应用"}},
            {"アプリを終了させる", new[]{"Exit application", "退出应用"}},
            {"保存できません", new[]{"Cannot save", "无法保存"}},
            {"set は設定用です。別の登録名に変更してください。", new[]{"set is reserved for settings. Choose another command name.", "set 是设置命令。请使用其他命令名称。"}},
            {"コマンド入力。setで設定", new[]{"Command input. Type set for settings.", "输入命令。输入 set 打开设置。"}},
            {"表示", new[]{"Show", "显示"}},
            {"設定 (set)", new[]{"Settings (set)", "设置 (set)"}},
            {"コマンド / set で設定", new[]{"Command / set for settings", "输入命令 / set 打开设置"}},
            {"トレイから表示", new[]{"Show from system tray", "从系统托盘显示"}},
            {" / set: 設定 / Esc: 閉じる", new[]{" / set: settings / Esc: hide", " / set：设置 / Esc：隐藏"}},
            {"位置を保存できません", new[]{"Cannot save position", "无法保存位置"}},
            {"Enterで設定を開く", new[]{"Press Enter to open settings", "按 Enter 打开设置"}},
            {"未登録です。setで設定 / D&Dで登録", new[]{"Not registered. Type set or drop a file to add it.", "未添加。输入 set 或拖入文件以添加。"}},
            {"未登録です。setで設定できます。", new[]{"Not registered. Type set to add a command.", "未添加。输入 set 以添加命令。"}},
            {"起動できません", new[]{"Cannot launch", "无法启动"}},
            {"設定を読み取れません。元ファイルは保持しています。\n", new[]{"Cannot read settings. The original file has been preserved.\n", "无法读取设置。原始文件已保留。\n"}},
            {"表示言語", new[]{"Language", "界面语言"}}
        };
        /// <summary>
        /// Anything unrecognised, including null or an old stored value, falls back to Japanese.
        /// </summary>
        public static string Normalize(string value) { return value == "en" || value == "zh-CN" ? value : "ja"; }
        public static string FontName { get { return Language == "zh-CN" ? "Microsoft YaHei UI" : (Language == "en" ? "Segoe UI" : "Yu Gothic UI"); } }
        public static string T(string key)
        {
            // Unknown keys are returned unchanged, so untranslated text still shows its Japanese
            // form.
            string[] pair; if (!Texts.TryGetValue(key, out pair) || Language == "ja") return key;
            return pair[Language == "en" ? 0 : 1];
        }
        private static string Key(string text)
        {
            if (Texts.ContainsKey(text)) return text;
            // This is a linear scan that returns the first key whose translations contain the
            // text. "Exit application" belongs to two keys, but either one translates back to the
            // same text.
            foreach (var pair in Texts) if (Array.IndexOf(pair.Value, text) >= 0) return pair.Key;
            return null;
        }
        public static void Apply(Control control)
        {
            // Text and combo boxes hold user data, so their contents are never translated.
            if (control is TextBox || control is ComboBox) return;
            string key = control.Tag as string;
            // A control's current text may already be English or Chinese, so its key is recovered
            // once and cached with the "i18n:" prefix. Later calls then skip the reverse lookup; a
            // non-prefixed Tag string is overwritten.
            if (key == null || !key.StartsWith("i18n:")) { key = Key(control.Text); if (key != null) control.Tag = "i18n:" + key; }
            else key = key.Substring(5);
            if (key != null) control.Text = T(key);
            DataGridView grid = control as DataGridView;
            // Column tags store the bare key without a prefix. A grid returns here, so controls
            // nested inside it are not visited.
            if (grid != null) { foreach (DataGridViewColumn column in grid.Columns) { string columnKey = column.Tag as string ?? Key(column.HeaderText); if (columnKey != null) { column.Tag = columnKey; column.HeaderText = T(columnKey); } } return; }
            foreach (Control child in control.Controls) Apply(child);
        }
    }
}
