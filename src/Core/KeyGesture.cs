/*
 * Describes a hotkey as a virtual key code plus modifier flags, read from JSON through its
 * constructor, and builds the text shown to the user. A gesture whose key is a left or right
 * Shift, Ctrl or Alt counts as a lone modifier and is shown by its table name alone.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Input;

/// <summary>
/// 快捷键：虚拟键码加修饰键
/// </summary>
public sealed class KeyGesture
{
    /// <summary>
    /// Names for keys that are not letters, digits or function keys. Every lone modifier has an
    /// entry, so the lookup in DisplayString always finds one.
    /// </summary>
    private static readonly Dictionary<int, string> _keyNames = new()
    {
        [0x08] = "Backspace", [0x09] = "Tab", [0x0D] = "Enter", [0x14] = "Caps Lock", [0x1B] = "Esc",
        [0x20] = "Space", [0x5B] = "Left Win", [0x5C] = "Right Win",
        [160] = "Left Shift", [161] = "Right Shift", [162] = "Left Ctrl", [163] = "Right Ctrl", [164] = "Left Alt", [165] = "Right Alt",
    };

    /// <summary>
    /// Lets System.Text.Json fill the get-only properties through this constructor.
    /// </summary>
    [JsonConstructor]
    public KeyGesture(int virtualKey, ModifierKeys modifiers)
    {
        VirtualKey = virtualKey;
        Modifiers = modifiers;
    }

    public int VirtualKey { get; }

    public ModifierKeys Modifiers { get; }

    /// <summary>
    /// 单独的修饰键（左右 Shift / Ctrl / Alt），按下后松开即触发
    /// </summary>
    [JsonIgnore]
    public bool IsModifierKey => VirtualKey is >= 160 and <= 165;

    [JsonIgnore]
    public string DisplayString
    {
        get
        {
            if (IsModifierKey)
                return _keyNames[VirtualKey];

            // Modifiers appear in the fixed order Ctrl, Shift, Alt, Win. For example,
            // Control|Shift with key 0x4B gives "Ctrl + Shift + K".
            var parts = new List<string>();
            if (Modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (Modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (Modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (Modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
            parts.Add(KeyName(VirtualKey));
            return string.Join(" + ", parts);
        }
    }

    /// <summary>
    /// Digits and letters become their ASCII character, and 0x70 to 0x87 become F1 to F24 (0x74 -
    /// 0x6F = 5, so F5). Anything else comes from the table, or is shown as "Key " plus the number.
    /// </summary>
    private static string KeyName(int vk) => vk switch
    {
        >= 0x30 and <= 0x39 or >= 0x41 and <= 0x5A => ((char)vk).ToString(),
        >= 0x70 and <= 0x87 => "F" + (vk - 0x6F),
        _ => _keyNames.TryGetValue(vk, out var name) ? name : "Key " + vk,
    };
}
