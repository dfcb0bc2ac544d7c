/*
 * Detects global hotkeys through a Windows low-level keyboard hook and raises activate, translate
 * and cancel events. The hook callback skips injected keys and passes each real key-down or key-up
 * to ProcessKey, which tracks held keys. Combinations fire on key-down when the held modifiers
 * match exactly. A lone left or right Shift, Ctrl or Alt fires on release, but only if no other
 * key was pressed in between. Returning true swallows the key. SetHotkeys must be called before
 * any key is seen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;

/// <summary>
/// 全局快捷键：低级键盘钩子（单独的修饰键如右 Ctrl 无法用 RegisterHotKey 注册）
/// </summary>
public sealed class HotkeyManager
{
    private const int WH_KEYBOARD_LL = 13;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_KEYUP = 0x0101;
    private const int WM_SYSKEYDOWN = 0x0104;
    private const int WM_SYSKEYUP = 0x0105;
    /// <summary>
    /// Flag bit in the hook data for keystrokes that were synthesized rather than typed.
    /// </summary>
    private const int LLKHF_INJECTED = 0x10;
    private const int VK_ESCAPE = 0x1B;
    private static readonly HotkeyManager _instance = new();
    /// <summary>
    /// Virtual keys currently down. They are used both to drop auto-repeat key-downs and to compute
    /// the held modifiers.
    /// </summary>
    private readonly HashSet<int> _heldKeys = new();
    /// <summary>
    /// The delegate is kept in a field so it is not garbage collected while native code still holds
    /// the hook pointer.
    /// </summary>
    private readonly LowLevelKeyboardProc _proc;
    private IntPtr _hook;
    /// <summary>
    /// The modifier pressed alone that may still fire on release; 0 when there is none.
    /// </summary>
    private int _pendingModifier;

    private HotkeyManager()
    {
        _proc = HookCallback;
    }

    public event Action? ActivateTapped;
    public event Action? TranslateTapped;
    public event Action? CancelPressed;

    public KeyGesture? ActivateGesture { get; set; }

    public KeyGesture? TranslateGesture { get; set; }

    /// <summary>
    /// 正在录音：只有此时翻译快捷键和 Esc 才起作用
    /// </summary>
    public bool IsRecording { get; set; }

    /// <summary>
    /// 单例
    /// </summary>
    public static HotkeyManager GetInstance() => _instance;

    /// <summary>
    /// 设置快捷键（丢掉按下新快捷键时留下的修饰键），并在尚未安装时安装键盘钩子
    /// </summary>
    public void SetHotkeys(KeyGesture activate, KeyGesture? translate)
    {
        // Drops a modifier left pending while the user pressed the new hotkey, so releasing it
        // does not fire.
        _pendingModifier = 0;
        ActivateGesture = activate;
        TranslateGesture = translate;
        if (_hook == IntPtr.Zero)
            _hook = SetWindowsHookEx(WH_KEYBOARD_LL, _proc, GetModuleHandle(null), 0);
    }

    /// <summary>
    /// 卸载键盘钩子
    /// </summary>
    public void Unhook()
    {
        if (_hook == IntPtr.Zero)
            return;
        UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
    }

    /// <summary>
    /// 处理一个按键事件，返回 true 表示吞掉这个按键。
    /// 组合键在按下时触发；单独的修饰键在按下并松开、其间没有别的按键时触发。
    /// </summary>
    public bool ProcessKey(int virtualKey, bool isDown)
    {
        if (!isDown)
        {
            // A release fires only for the pending lone modifier. Right Ctrl down then up fires;
            // Right Ctrl down, C down, Right Ctrl up does not, because C cleared the pending key.
            _heldKeys.Remove(virtualKey);
            if (virtualKey != _pendingModifier)
                return false;
            _pendingModifier = 0;
            Fire(virtualKey);
            // Releases are never swallowed, even when they fire, so other programs see the key
            // come up.
            return false;
        }

        // A key that is already held is auto-repeat, so it passes through without firing again.
        if (!_heldKeys.Add(virtualKey))
            return false;
        // Keys 160 to 165 are the left and right Shift, Ctrl and Alt. On key-down they only arm
        // the pending modifier.
        if (virtualKey is >= 160 and <= 165)
        {
            _pendingModifier = virtualKey;
            return false;
        }

        _pendingModifier = 0;
        // Esc is swallowed only while recording; otherwise it falls through to the hotkey checks.
        if (virtualKey == VK_ESCAPE && IsRecording)
        {
            CancelPressed?.Invoke();
            return true;
        }
        return Fire(virtualKey);
    }

    private bool Fire(int virtualKey)
    {
        if (Matches(ActivateGesture, virtualKey))
        {
            ActivateTapped?.Invoke();
            return true;
        }
        // Activate is checked first, so if both gestures use the same key, activate wins.
        // Translate counts only during a recording.
        if (IsRecording && Matches(TranslateGesture, virtualKey))
        {
            TranslateTapped?.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A lone-modifier gesture matches on its key alone. Other gestures need the held modifiers to
    /// equal theirs exactly, so Ctrl+Shift+K does not match a Ctrl+K gesture.
    /// </summary>
    private bool Matches(KeyGesture? gesture, int virtualKey) =>
        gesture is not null && gesture.VirtualKey == virtualKey && (gesture.IsModifierKey || gesture.Modifiers == HeldModifiers());

    private ModifierKeys HeldModifiers()
    {
        var modifiers = ModifierKeys.None;
        // 162/163 are Left/Right Ctrl, 160/161 Shift, 164/165 Alt, and 0x5B/0x5C Left/Right Win.
        if (_heldKeys.Contains(162) || _heldKeys.Contains(163)) modifiers |= ModifierKeys.Control;
        if (_heldKeys.Contains(160) || _heldKeys.Contains(161)) modifiers |= ModifierKeys.Shift;
        if (_heldKeys.Contains(164) || _heldKeys.Contains(165)) modifiers |= ModifierKeys.Alt;
        if (_heldKeys.Contains(0x5B) || _heldKeys.Contains(0x5C)) modifiers |= ModifierKeys.Windows;
        return modifiers;
    }

    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // 忽略程序自己模拟的按键（粘贴时的 Ctrl+V）
        if (nCode >= 0 && (Marshal.ReadInt32(lParam, 8) & LLKHF_INJECTED) == 0)
        {
            int message = (int)wParam;
            bool isDown = message is WM_KEYDOWN or WM_SYSKEYDOWN;
            // In the hook data, offset 0 holds the virtual key and offset 8 the flags. Returning 1
            // blocks the key; otherwise it goes on to the next hook.
            if ((isDown || message is WM_KEYUP or WM_SYSKEYUP) && ProcessKey(Marshal.ReadInt32(lParam), isDown))
                return 1;
        }
        return CallNextHookEx(_hook, nCode, wParam, lParam);
    }

    private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string? lpModuleName);
}
