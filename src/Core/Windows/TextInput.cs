/*
 * Types text into the focused window by putting it on the clipboard and sending Ctrl down, V down,
 * V up, Ctrl up through SendInput.
 */
using System.Runtime.InteropServices;

/// <summary>
/// 把文字输入到焦点程序：放进剪贴板，再模拟 Ctrl+V
/// </summary>
internal static class TextInput
{
    private const uint INPUT_KEYBOARD = 1;
    private const uint KEYEVENTF_KEYUP = 0x0002;
    private const ushort VK_CONTROL = 0x11;
    private const ushort VK_V = 0x56;

    public static void Paste(string text)
    {
        System.Windows.Clipboard.SetText(text);
        // Keys are released in reverse order so Ctrl is still held when V goes down.
        var inputs = new[] { Key(VK_CONTROL, 0), Key(VK_V, 0), Key(VK_V, KEYEVENTF_KEYUP), Key(VK_CONTROL, KEYEVENTF_KEYUP) };
        // cbSize must equal the system's INPUT size or SendInput inserts nothing, so
        // Marshal.SizeOf must see the padded struct.
        SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
    }

    private static INPUT Key(ushort virtualKey, uint flags) =>
        new() { type = INPUT_KEYBOARD, ki = new KEYBDINPUT { wVk = virtualKey, dwFlags = flags } };

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    // INPUT 的联合体以 MOUSEINPUT 为最大成员，比 KEYBDINPUT 多 8 字节
    [StructLayout(LayoutKind.Sequential)]
    private struct INPUT
    {
        public uint type;
        public KEYBDINPUT ki;
        public long padding;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
}
