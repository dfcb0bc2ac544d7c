/*
 * Drives a floating voice-input overlay from recording and processing events published by AppHost,
 * exposing the current display state, audio level, partial text and translate flag as
 * change-notifying properties. The constructor subscribes each private handler to one host event,
 * and most handlers just move DisplayMode to the matching OverlayState. Completion and error are
 * shown briefly: after setting their state, they start a timer that hides the overlay unless some
 * other event has changed the state in the meantime.
 */
using System;
using System.Threading.Tasks;

/// <summary>
/// 语音输入浮窗视图模型
/// </summary>
public sealed partial class OverlayViewModel : ViewModelBase
{
    private OverlayState _displayMode;
    private float _audioLevel;
    private bool _isTranslateMode;
    private string _partialText = string.Empty;

    /// <summary>
    /// 完成或出错后保持显示的时间
    /// </summary>
    private const int ResetDelayMilliseconds = 1500;

    /// <summary>
    /// Subscriptions are made once here against the shared AppHost instance, so updates reach the
    /// bound properties only after this instance is constructed.
    /// </summary>
    public OverlayViewModel()
    {
        var host = AppHost.Instance;
        host.SubscribeRecordingStarted(OnRecordingStarted);
        host.SubscribeTranslateModeChanged(OnTranslateModeChanged);
        host.SubscribeRecordingStopped(OnRecordingStopped);
        host.SubscribeRecordingCancelled(OnRecordingCancelled);
        host.SubscribeProcessingStarted(OnProcessingStarted);
        host.SubscribeProcessingCompleted(OnProcessingCompleted);
        host.SubscribeErrorOccurred(OnErrorOccurred);
        host.SubscribeAudioLevelChanged(OnAudioLevelChanged);
    }

    public OverlayState DisplayMode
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
        // The mode is captured before waiting so that a newer event wins: if processing completes
        // (Confirmed) and recording starts 500 ms later (RecordingWaveform), the check at 1500 ms
        // fails and the overlay stays visible.
        var mode = DisplayMode;
        await Task.Delay(delayMilliseconds);
        if (DisplayMode == mode)
        {
            DisplayMode = OverlayState.Hidden;
        }
    }

    private void OnRecordingStarted() => DisplayMode = OverlayState.RecordingWaveform;

    private void OnAudioLevelChanged(float level) => AudioLevel = level;

    private void OnTranslateModeChanged(bool isTranslate) => IsTranslateMode = isTranslate;

    private void OnRecordingStopped() => DisplayMode = OverlayState.Spinner;

    private void OnProcessingStarted() => DisplayMode = OverlayState.OutputWarning;

    private void OnProcessingCompleted()
    {
        DisplayMode = OverlayState.Confirmed;
        // The task is discarded rather than awaited so the handler returns at once while the reset
        // runs in the background.
        _ = ResetDisplayModeAfterDelayAsync(ResetDelayMilliseconds);
    }

    private void OnErrorOccurred()
    {
        DisplayMode = OverlayState.Error;
        _ = ResetDisplayModeAfterDelayAsync(ResetDelayMilliseconds);
    }

    private void OnRecordingCancelled() => DisplayMode = OverlayState.Hidden;
}
