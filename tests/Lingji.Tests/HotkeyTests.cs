/*
 * Feeds raw key events into the singleton HotkeyManager and counts ActivateTapped and
 * TranslateTapped. Count attaches the counters for one test. Even when the test fails, it detaches
 * them and clears IsRecording, so the shared manager carries no state into the next test.
 */
using System.Windows.Input;

public class HotkeyTests
{
    private readonly HotkeyManager _hotkeys = HotkeyManager.GetInstance();
    private int _activated, _translated;

    private void Count(Action test)
    {
        Action onActivate = () => _activated++, onTranslate = () => _translated++;
        _hotkeys.ActivateTapped += onActivate;
        _hotkeys.TranslateTapped += onTranslate;
        try { test(); }
        finally
        {
            _hotkeys.ActivateTapped -= onActivate;
            _hotkeys.TranslateTapped -= onTranslate;
            _hotkeys.IsRecording = false;
        }
    }

    [Fact]
    public void ABareModifierFiresWhenReleasedAlone() => Count(() =>
    {
        // 163 is Right Ctrl, so this gesture is a lone modifier. Key-down is not swallowed, and a
        // repeated key-down fires nothing until the key is released.
        _hotkeys.ActivateGesture = new KeyGesture(163, ModifierKeys.Control);
        Assert.False(_hotkeys.ProcessKey(163, true));
        Assert.False(_hotkeys.ProcessKey(163, true));
        Assert.Equal(0, _activated);
        _hotkeys.ProcessKey(163, false);
        Assert.Equal(1, _activated);
    });

    [Fact]
    public void AnotherKeySpoilsAModifierTap() => Count(() =>
    {
        _hotkeys.ActivateGesture = new KeyGesture(163, ModifierKeys.None);
        _hotkeys.ProcessKey(163, true);
        // 0x43 is C; pressing it while Right Ctrl is held spoils the tap.
        _hotkeys.ProcessKey(0x43, true);
        _hotkeys.ProcessKey(0x43, false);
        _hotkeys.ProcessKey(163, false);
        Assert.Equal(0, _activated);
    });

    [Fact]
    public void ACombinationNeedsExactlyItsModifiers() => Count(() =>
    {
        _hotkeys.ActivateGesture = new KeyGesture(0x20, ModifierKeys.Control | ModifierKeys.Shift);
        _hotkeys.ProcessKey(162, true);
        // 162 is Left Ctrl; Shift is still missing, so Space is not swallowed and nothing fires.
        Assert.False(_hotkeys.ProcessKey(0x20, true));
        _hotkeys.ProcessKey(0x20, false);
        _hotkeys.ProcessKey(161, true);
        // 161 is Right Shift; with both modifiers now held, Space is swallowed and the gesture
        // fires.
        Assert.True(_hotkeys.ProcessKey(0x20, true));
        _hotkeys.ProcessKey(0x20, false);
        _hotkeys.ProcessKey(161, false);
        _hotkeys.ProcessKey(162, false);
        Assert.Equal(1, _activated);
    });

    [Fact]
    public void TheTranslateGestureWorksOnlyWhileRecording() => Count(() =>
    {
        _hotkeys.ActivateGesture = new KeyGesture(163, ModifierKeys.None);
        _hotkeys.TranslateGesture = new KeyGesture(160, ModifierKeys.None);
        _hotkeys.ProcessKey(160, true);
        _hotkeys.ProcessKey(160, false);
        // Not recording yet, so the translate tap is ignored.
        Assert.Equal(0, _translated);
        _hotkeys.IsRecording = true;
        _hotkeys.ProcessKey(160, true);
        _hotkeys.ProcessKey(160, false);
        Assert.Equal(1, _translated);
    });

    [Fact]
    public void SettingANewHotkeyDropsThePendingModifierTap() => Count(() =>
    {
        // 165 is Right Alt; it is already down when it becomes the hotkey, so its release must not
        // count as a tap.
        _hotkeys.ProcessKey(165, true);
        try { _hotkeys.SetHotkeys(new KeyGesture(165, ModifierKeys.None), null); }
        catch (DllNotFoundException) { } // 这里没有 user32.dll，键盘钩子装不上
        _hotkeys.ProcessKey(165, false);
        Assert.Equal(0, _activated);
    });
}
