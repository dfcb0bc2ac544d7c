/*
 * Connects the global hotkeys to recording and text processing. The activate hotkey alternates
 * between starting and stopping a recording. On stop, the samples are recognized off the calling
 * thread and, when logged in, optimized or translated by the backend. The result is then announced
 * through TextUpdated, typed into the focused program through the injected delegate, and recorded
 * in usage statistics. The translate hotkey toggles a flag used by the current recording, and Esc
 * cancels a recording.
 */
using System;
using System.Threading.Tasks;

/// <summary>
/// 把热键、录音、识别、润色或翻译、输入和统计连在一起
/// </summary>
public sealed partial class AppState : IDisposable
{
    private readonly Recording _recording;
    private readonly Action<string> _typeText;
    private bool _isRecording;
    private bool _isTranslating;

    /// <summary>
    /// Subscribes to the shared HotkeyManager. Dispose must be called to detach; until then the
    /// singleton keeps this instance alive.
    /// </summary>
    public AppState(Recording recording, Action<string> typeText)
    {
        _recording = recording;
        _typeText = typeText;
        var hotkeys = HotkeyManager.GetInstance();
        hotkeys.ActivateTapped += OnActivateTapped;
        hotkeys.TranslateTapped += OnTranslateTapped;
        hotkeys.CancelPressed += OnCancelPressed;
    }

    public void Dispose()
    {
        var hotkeys = HotkeyManager.GetInstance();
        hotkeys.ActivateTapped -= OnActivateTapped;
        hotkeys.TranslateTapped -= OnTranslateTapped;
        hotkeys.CancelPressed -= OnCancelPressed;
    }

    private void OnActivateTapped()
    {
        var host = AppHost.Instance;
        if (!_isRecording)
        {
            host.RaiseRecordingStarted();
            // Translate mode is reset at the start of each recording: a mode left on from last
            // time is toggled off, which raises TranslateModeChanged(false).
            if (_isTranslating)
                OnTranslateTapped();
            _recording.Start();
            SetRecording(true);
            return;
        }

        var samples = _recording.Stop();
        SetRecording(false);
        host.RaiseRecordingStopped();
        // Processing is not awaited, and a fault in it is reported as an error event. The
        // translate flag is captured now, so a later toggle does not affect this run.
        _ = ProcessAsync(samples, _isTranslating).ContinueWith(_ => host.RaiseErrorOccurred(), TaskContinuationOptions.OnlyOnFaulted);
    }

    private void OnTranslateTapped()
    {
        _isTranslating = !_isTranslating;
        AppHost.Instance.RaiseTranslateModeChanged(_isTranslating);
    }

    private void OnCancelPressed()
    {
        // The samples returned by Stop are discarded.
        _recording.Stop();
        SetRecording(false);
        AppHost.Instance.RaiseRecordingCancelled();
    }

    private void SetRecording(bool isRecording)
    {
        _isRecording = isRecording;
        // Mirrored into HotkeyManager, which honors the translate hotkey and Esc only during a
        // recording.
        HotkeyManager.GetInstance().IsRecording = isRecording;
    }

    /// <summary>
    /// 识别；登录后润色或翻译；输入到焦点程序并记入统计
    /// </summary>
    private async Task ProcessAsync(float[] samples, bool translate)
    {
        var host = AppHost.Instance;
        var settings = AppSettings.GetInstance();
        string source = await Task.Run(() => SpeechRecognizer.GetInstance().Recognize(samples));
        // Translation needs the backend, so translating while logged out is reported as an error,
        // the same as empty recognition.
        if (source.Length == 0 || (translate && !settings.IsLoggedIn))
        {
            host.RaiseErrorOccurred();
            return;
        }

        string result = source;
        if (settings.IsLoggedIn)
        {
            host.RaiseProcessingStarted();
            string? optimized = await PromptOptimizer.Instance.OptimizeAsync(source, translate ? settings.TranslateTargetLanguage : null);
            if (optimized is null)
            {
                host.RaiseErrorOccurred();
                return;
            }
            result = optimized;
        }

        host.RaiseTextUpdated(source, result);
        _typeText(result);
        // The duration in seconds comes from the sample count, e.g. 48000 samples / 16000 = 3.0 s.
        UsageStatistics.GetInstance().Record(DateTime.Now, samples.Length / (double)Recording.SampleRate, source, result, settings.IsLoggedIn, translate);
        host.RaiseProcessingCompleted();
    }
}
