/*
 * Holds user settings as one lazily loaded shared instance backed by a JSON file in the roaming
 * application data folder. Load deserializes the file through the public setters and only
 * afterwards sets _loaded. From then on, Set writes the whole object back to disk on every change,
 * but never while loading. Each change rewrites the file synchronously on the calling thread.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// 用户设置，保存在 %AppData%\Lingji\settings.json，每次修改即保存
/// </summary>
public sealed class AppSettings
{
    private static readonly string _dataFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lingji", "settings.json");
    /// <summary>
    /// Lazy runs Load on the first GetInstance call; its default thread-safe mode ensures only one
    /// instance is created.
    /// </summary>
    private static readonly Lazy<AppSettings> _instance = new(Load);
    private static readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// 默认的激活快捷键：右 Ctrl
    /// </summary>
    public static readonly KeyGesture DefaultActivateHotkey = new(163, default);

    private bool _loaded;
    private KeyGesture _activateHotkey = DefaultActivateHotkey;
    /// <summary>
    /// Virtual key 160 is Left Shift with no modifiers, so by default translate mode is toggled by
    /// tapping Left Shift alone.
    /// </summary>
    private KeyGesture? _translateHotkey = new(160, default);
    private string _translateTargetLanguage = "en";
    private bool _launchAtLogin;
    private bool _hideOnStartup;
    private string _asrModelPath = string.Empty;
    private string? _authToken;
    private bool _isVip;
    private bool _isQuotaExhausted;
    private string _backendUrl = "http://localhost:5080";
    private string _writingStyleKey = "ghost";

    public static AppSettings GetInstance() => _instance.Value;

    /// <summary>
    /// 从设置文件读取；文件不存在或损坏时使用默认值
    /// </summary>
    public static AppSettings Load()
    {
        AppSettings? settings = null;
        try
        {
            // A missing file, or a file containing only null, falls back to the defaults, and so
            // does invalid JSON via the catch.
            if (File.Exists(_dataFile))
                settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_dataFile), _jsonOptions);
        }
        catch (JsonException)
        {
        }
        settings ??= new AppSettings();
        // Set only after deserialization has run every setter, so loading does not rewrite the
        // file.
        settings._loaded = true;
        return settings;
    }

    public KeyGesture ActivateHotkey { get => _activateHotkey; set => Set(ref _activateHotkey, value); }
    public KeyGesture? TranslateHotkey { get => _translateHotkey; set => Set(ref _translateHotkey, value); }
    public string TranslateTargetLanguage { get => _translateTargetLanguage; set => Set(ref _translateTargetLanguage, value); }
    public bool LaunchAtLogin { get => _launchAtLogin; set => Set(ref _launchAtLogin, value); }
    public bool HideOnStartup { get => _hideOnStartup; set => Set(ref _hideOnStartup, value); }
    public string AsrModelPath { get => _asrModelPath; set => Set(ref _asrModelPath, value); }
    public string? AuthToken { get => _authToken; set => Set(ref _authToken, value); }
    public bool IsVip { get => _isVip; set => Set(ref _isVip, value); }
    public bool IsQuotaExhausted { get => _isQuotaExhausted; set => Set(ref _isQuotaExhausted, value); }
    public string BackendUrl { get => _backendUrl; set => Set(ref _backendUrl, value); }
    public string WritingStyleKey { get => _writingStyleKey; set => Set(ref _writingStyleKey, value); }

    /// <summary>
    /// Not written to the file; it is derived from AuthToken each time it is read.
    /// </summary>
    [JsonIgnore]
    public bool IsLoggedIn => !string.IsNullOrEmpty(AuthToken);

    /// <summary>
    /// Assigns and saves even when the new value equals the old one.
    /// </summary>
    private void Set<T>(ref T field, T value)
    {
        field = value;
        if (_loaded)
            Save();
    }

    private void Save()
    {
        // Creates the folder on the first save; the file path always has a directory part, hence
        // the !.
        Directory.CreateDirectory(Path.GetDirectoryName(_dataFile)!);
        File.WriteAllText(_dataFile, JsonSerializer.Serialize(this, _jsonOptions));
    }
}
