using System;
using System.Threading.Tasks;

/// <summary>
/// 语音输入浮窗视图模型
/// </summary>
public sealed partial class SpeechInputView : ViewModelBase
{
    private SpeechDisplayMode _displayMode;
    private float _audioLevel;
    private bool _isTranslateMode;
    private string _partialText = string.Empty;

    public SpeechInputView()
    {
        var host = AppHost.Instance2;
        host.SubscribeRecordingStarted(new Action(OnRecordingStarted));
        host.SubscribeTranslateModeChanged(new Action<bool>(OnTranslateModeChanged));
        host.SubscribeRecordingStopped(new Action(OnRecordingStopped));
        host.SubscribeRecordingCancelled(new Action(OnRecordingCancelled));
        host.SubscribeProcessingStarted(new Action(OnProcessingStarted));
        host.SubscribeProcessingCompleted(new Action(OnProcessingCompleted));
        host.SubscribeErrorOccurred(new Action(OnErrorOccurred));
        host.SubscribeAudioLevelChanged(new Action<float>(OnAudioLevelChanged));
    }

    public SpeechDisplayMode DisplayMode
    {
        get => _displayMode;
        set => SetProperty(ref _displayMode, value, StringCache.Get(1849983914));
    }

    public float AudioLevel
    {
        get => _audioLevel;
        set => SetProperty(ref _audioLevel, value, StringCache.Get(1849983928));
    }

    public string PartialText
    {
        get => _partialText;
        set => SetProperty(ref _partialText, value, StringCache.Get(1849983881));
    }

    public bool IsTranslateMode
    {
        get => _isTranslateMode;
        set => SetProperty(ref _isTranslateMode, value, StringCache.Get(1849983895));
    }

    /// <summary>
    /// 延时后若显示模式未变化则恢复为默认模式
    /// </summary>
    private async Task ResetDisplayModeAfterDelayAsync(int delayMilliseconds)
    {
        var mode = DisplayMode;
        await Task.Delay(delayMilliseconds);
        if (DisplayMode == mode)
        {
            DisplayMode = SpeechDisplayMode.Idle;
        }
    }
}
