namespace System.Windows.Input;

// 测试专用：与 WPF 的 ModifierKeys 取值相同，KeyGesture 的构造函数需要它
[Flags]
public enum ModifierKeys
{
    /// <summary>
    /// Bit flags combine with |, so Control | Shift is 6.
    /// </summary>
    None = 0,
    Alt = 1,
    Control = 2,
    Shift = 4,
    Windows = 8,
}
