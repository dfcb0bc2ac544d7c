/*
 * Drives whole dictations from start to finish. Fake key presses go into the shared HotkeyManager,
 * a FakeMicrophone feeds samples to an AppState, typed text lands in a list, and each AppHost
 * event is logged as a string so its order can be asserted. Each test waits on _finished, which
 * the completed and error handlers set, and the backend fixture decides whether the user is signed
 * in and has quota. xUnit builds a new instance per test, so the constructor resets the singleton
 * settings and statistics each time, and Dispose unsubscribes so earlier instances stop logging.
 */
using System.Windows.Input;

public class DictationTests : IClassFixture<BackendFixture>, IDisposable
{
    /// <summary>
    /// Windows virtual-key codes for Right Ctrl, Left Shift and Esc, in the form ProcessKey takes
    /// them.
    /// </summary>
    private const int RightCtrl = 163, LeftShift = 160, Esc = 0x1B;
    private readonly BackendFixture _backend;
    private readonly FakeMicrophone _microphone = new();
    private readonly List<string> _typed = new();
    private readonly List<string> _events = new();
    private readonly AppState _state;
    private readonly HotkeyManager _hotkeys = HotkeyManager.GetInstance();
    /// <summary>
    /// Continuations run asynchronously so the awaiting test does not resume inside the event
    /// handler that completes it.
    /// </summary>
    private readonly TaskCompletionSource _finished = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public DictationTests(BackendFixture backend)
    {
        _backend = backend;
        // Empty files with the model file names; the last test shows that a folder without them is
        // not ready.
        var models = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in new[] { "tiny-encoder.int8.onnx", "tiny-decoder.int8.onnx", "tiny-tokens.txt" })
            File.WriteAllText(Path.Combine(models, file), string.Empty);
        var settings = AppSettings.GetInstance();
        settings.AsrModelPath = models;
        settings.AuthToken = null;
        settings.WritingStyleKey = "ghost";
        settings.TranslateTargetLanguage = "en";
        _hotkeys.ActivateGesture = new KeyGesture(RightCtrl, ModifierKeys.None);
        _hotkeys.TranslateGesture = new KeyGesture(LeftShift, ModifierKeys.None);
        UsageStatistics.GetInstance().Clear();
        // The microphone factory hands back the fake, and typed output is appended to _typed
        // instead of reaching the keyboard.
        _state = new AppState(new Recording(() => _microphone), _typed.Add);

        var host = AppHost.Instance;
        host.SubscribeRecordingStarted(OnStarted);
        host.SubscribeTranslateModeChanged(OnTranslateMode);
        host.SubscribeRecordingStopped(OnStopped);
        host.SubscribeProcessingStarted(OnProcessing);
        host.TextUpdated += OnTextUpdated;
        host.SubscribeProcessingCompleted(OnCompleted);
        host.SubscribeErrorOccurred(OnError);
        host.SubscribeRecordingCancelled(OnCancelled);
    }

    public void Dispose()
    {
        var host = AppHost.Instance;
        host.UnsubscribeRecordingStarted(OnStarted);
        host.UnsubscribeTranslateModeChanged(OnTranslateMode);
        host.UnsubscribeRecordingStopped(OnStopped);
        host.UnsubscribeProcessingStarted(OnProcessing);
        host.TextUpdated -= OnTextUpdated;
        host.UnsubscribeProcessingCompleted(OnCompleted);
        host.UnsubscribeErrorOccurred(OnError);
        host.UnsubscribeRecordingCancelled(OnCancelled);
        _state.Dispose();
    }

    private void OnStarted() => _events.Add("started");
    private void OnTranslateMode(bool on) => _events.Add("translate:" + on);
    private void OnStopped() => _events.Add("stopped");
    private void OnProcessing() => _events.Add("processing");
    private void OnTextUpdated(string source, string result) => _events.Add("text:" + result);
    /// <summary>
    /// TrySetResult tolerates a second signal, so a completed and an error in the same run do not
    /// throw.
    /// </summary>
    private void OnCompleted() { _events.Add("completed"); _finished.TrySetResult(); }
    private void OnError() { _events.Add("error"); _finished.TrySetResult(); }
    private void OnCancelled() => _events.Add("cancelled");

    private void Tap(int virtualKey)
    {
        _hotkeys.ProcessKey(virtualKey, true);
        _hotkeys.ProcessKey(virtualKey, false);
    }

    private async Task DictateAsync(double amplitude, bool translate = false)
    {
        Tap(RightCtrl);
        if (translate)
            Tap(LeftShift);
        _microphone.Speak(1.5, amplitude);
        Tap(RightCtrl);
        // WaitAsync throws TimeoutException after ten seconds, so a run that raises neither
        // completed nor error fails instead of hanging.
        await _finished.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task DictationNotSignedInTypesTheRecognisedText()
    {
        await DictateAsync(0.5);

        Assert.Equal(new[] { "[听到 1.5 秒声音]" }, _typed);
        Assert.Equal(new[] { "started", "stopped", "text:[听到 1.5 秒声音]", "completed" }, _events);
        var item = Assert.Single(UsageStatistics.GetInstance().History);
        // When signed out there is no processing event, the text is typed as recognised, and the
        // 1.5 seconds passed to Speak is stored as the duration.
        Assert.False(item.IsLlmOptimized);
        Assert.Equal(1.5, item.Duration);
    }

    [Fact]
    public async Task DictationSignedInTypesThePolishedText()
    {
        await BackendFixture.SignUpAsync(_backend);
        await DictateAsync(0.5);

        Assert.Equal(new[] { "[ghost] [听到 1.5 秒声音]" }, _typed);
        Assert.Equal(new[] { "started", "stopped", "processing", "text:[ghost] [听到 1.5 秒声音]", "completed" }, _events);
        Assert.True(Assert.Single(UsageStatistics.GetInstance().History).IsLlmOptimized);
    }

    [Fact]
    public async Task TranslationSendsTheTargetLanguage()
    {
        await BackendFixture.SignUpAsync(_backend);
        AppSettings.GetInstance().TranslateTargetLanguage = "ja";
        await DictateAsync(0.5, translate: true);

        Assert.Equal(new[] { "[ja] [听到 1.5 秒声音]" }, _typed);
        // Index 1 comes right after started, because the translate tap happens before any audio.
        Assert.Equal("translate:True", _events[1]);
        Assert.True(UsageStatistics.GetInstance().History[0].IsTranslation);
    }

    [Fact]
    public void EscCancelsTheRecording()
    {
        Tap(RightCtrl);
        _microphone.Speak(1, 0.5);
        // True means the manager swallows Esc while recording; the test checks the cancel right
        // after, without awaiting.
        Assert.True(_hotkeys.ProcessKey(Esc, true));

        Assert.Equal(new[] { "started", "cancelled" }, _events);
        Assert.False(_hotkeys.IsRecording);
        Assert.Empty(_typed);
        Assert.Empty(UsageStatistics.GetInstance().History);
    }

    [Fact]
    public async Task SilenceIsAnErrorAndNothingIsRecorded()
    {
        // An amplitude of 0.005 peaks at 163 out of 32767, which this test expects to end in an
        // error.
        await DictateAsync(0.005);

        Assert.Equal("error", _events[^1]);
        Assert.Empty(_typed);
        Assert.Empty(UsageStatistics.GetInstance().History);
    }

    [Fact]
    public async Task TranslationNeedsSigningIn()
    {
        await DictateAsync(0.5, translate: true);

        Assert.Equal("error", _events[^1]);
        Assert.Empty(_typed);
    }

    [Fact]
    public async Task UsedUpQuotaTypesNothing()
    {
        await BackendFixture.SignUpAsync(_backend);
        // Spends 55 characters against the monthly quota of 60 given to the stub, so the next
        // dictation fails after processing starts.
        await PromptOptimizer.Instance.OptimizeAsync(new string('字', 55), null);
        await DictateAsync(0.5);

        Assert.Equal(new[] { "started", "stopped", "processing", "error" }, _events);
        Assert.True(AppSettings.GetInstance().IsQuotaExhausted);
        Assert.Empty(_typed);
    }

    [Fact]
    public void AModelFolderWithoutTheFilesIsNotReady()
    {
        AppSettings.GetInstance().AsrModelPath = Directory.CreateTempSubdirectory().FullName;

        Assert.False(SpeechRecognizer.GetInstance().LoadModel());
        Assert.False(SpeechRecognizer.GetInstance().IsReady());
        // 16000 zero samples; with no model loaded, Recognize returns an empty string.
        Assert.Equal(string.Empty, SpeechRecognizer.GetInstance().Recognize(new float[16000]));
    }
}
