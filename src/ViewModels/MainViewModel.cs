/// <summary>
/// 设置页视图模型：修改快捷键
/// </summary>
public sealed class MainViewModel : ViewModelBase
{
    public void SetActivateHotkey(KeyGesture hotkey)
    {
        AppSettings.GetInstance().ActivateHotkey = hotkey;
        ApplyHotkeys();
    }

    /// <summary>
    /// Goes through SetActivateHotkey so a reset also re-registers the hotkeys.
    /// </summary>
    public void ResetActivateHotkey() => SetActivateHotkey(AppSettings.DefaultActivateHotkey);

    public void SetTranslateHotkey(KeyGesture hotkey)
    {
        AppSettings.GetInstance().TranslateHotkey = hotkey;
        ApplyHotkeys();
    }

    public void ClearTranslateHotkey()
    {
        // Null clears the translate hotkey, and SetHotkeys receives it as null.
        AppSettings.GetInstance().TranslateHotkey = null;
        ApplyHotkeys();
    }

    /// <summary>
    /// Each change re-registers both hotkeys from the saved settings and then notifies the app, so
    /// callers must write the setting before calling this.
    /// </summary>
    private static void ApplyHotkeys()
    {
        var settings = AppSettings.GetInstance();
        HotkeyManager.GetInstance().SetHotkeys(settings.ActivateHotkey, settings.TranslateHotkey);
        AppHost.Instance.RaiseSettingsChanged();
    }
}
