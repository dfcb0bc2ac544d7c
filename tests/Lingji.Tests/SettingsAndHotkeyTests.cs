/*
 * Checks that AppSettings.Load reads back the hotkeys and target language written to the
 * AppSettings singleton, including a cleared translate hotkey. Also checks how KeyGesture builds
 * its display string.
 */
using System.Windows.Input;

public class SettingsAndHotkeyTests
{
    [Fact]
    public void SettingsAreKeptAcrossARestart()
    {
        var settings = AppSettings.GetInstance();
        settings.ActivateHotkey = new KeyGesture(0x20, ModifierKeys.Control | ModifierKeys.Shift);
        settings.TranslateHotkey = null;
        settings.TranslateTargetLanguage = "ja";

        var reloaded = AppSettings.Load();

        Assert.Equal("Ctrl + Shift + Space", reloaded.ActivateHotkey.DisplayString);
        Assert.Null(reloaded.TranslateHotkey);
        Assert.Equal("ja", reloaded.TranslateTargetLanguage);
        // Puts back Right Ctrl and Left Shift so later tests that reload settings see those
        // hotkeys.
        settings.ActivateHotkey = new KeyGesture(163, ModifierKeys.None);
        settings.TranslateHotkey = new KeyGesture(160, ModifierKeys.None);
    }

    [Theory]
    [InlineData(163, ModifierKeys.Control, "Right Ctrl")]
    [InlineData(0x75, ModifierKeys.Alt | ModifierKeys.Windows, "Alt + Win + F6")]
    [InlineData(0x4B, ModifierKeys.Control, "Ctrl + K")]
    public void HotkeyDisplay(int virtualKey, ModifierKeys modifiers, string expected)
    {
        // 163 already names Right Ctrl, so its Control flag is not shown again; 0x75 is F6 and
        // 0x4B is K, each listed after its modifiers.
        Assert.Equal(expected, new KeyGesture(virtualKey, modifiers).DisplayString);
    }
}
