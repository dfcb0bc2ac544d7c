/*
 * Lazily creates one AppState that records from the microphone and pastes its results.
 */
using NAudio.Wave;

public sealed partial class AppState
{
    private static AppState? _current;

    /// <summary>
    /// 启动时创建：麦克风录音，结果粘贴到焦点程序
    /// </summary>
    public static AppState Start() => _current ??= new AppState(new Recording(() => new WaveInEvent()), TextInput.Paste);
}
