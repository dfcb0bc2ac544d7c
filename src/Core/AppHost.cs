/*
 * Central event hub for the whole app, held in one shared instance. Its events are private and
 * exposed through Subscribe, Unsubscribe and Raise methods, so outside code can listen and notify
 * but cannot clear or replace other listeners. TextUpdated is the only public event. Raise methods
 * run handlers synchronously on the calling thread and do nothing when nobody is subscribed.
 */
using System;

/// <summary>
/// 程序的事件中心：录音、识别、优化各阶段的通知
/// </summary>
public sealed class AppHost
{
    public static AppHost Instance { get; } = new();

    /// <summary>
    /// Kept private so that only the methods below can add, remove or fire handlers.
    /// </summary>
    private event Action? RecordingStarted;
    private event Action<bool>? TranslateModeChanged;
    private event Action? RecordingStopped;
    private event Action? RecordingCancelled;
    private event Action? ProcessingStarted;
    private event Action? ProcessingCompleted;
    private event Action? ErrorOccurred;
    private event Action<float>? AudioLevelChanged;
    private event Action? QuotaExhausted;
    private event Action? SettingsChanged;

    /// <summary>
    /// 识别完成：原文、结果
    /// </summary>
    public event Action<string, string>? TextUpdated;

    public void SubscribeRecordingStarted(Action handler) => RecordingStarted += handler;
    public void UnsubscribeRecordingStarted(Action handler) => RecordingStarted -= handler;
    /// <summary>
    /// The null-conditional invoke makes raising a no-op with no subscribers. A handler that throws
    /// stops the remaining handlers, and the exception reaches the caller of Raise.
    /// </summary>
    public void RaiseRecordingStarted() => RecordingStarted?.Invoke();

    public void SubscribeTranslateModeChanged(Action<bool> handler) => TranslateModeChanged += handler;
    public void UnsubscribeTranslateModeChanged(Action<bool> handler) => TranslateModeChanged -= handler;
    /// <summary>
    /// The bool is the new state: true when translate mode has just been turned on.
    /// </summary>
    public void RaiseTranslateModeChanged(bool isTranslate) => TranslateModeChanged?.Invoke(isTranslate);

    public void SubscribeRecordingStopped(Action handler) => RecordingStopped += handler;
    public void UnsubscribeRecordingStopped(Action handler) => RecordingStopped -= handler;
    public void RaiseRecordingStopped() => RecordingStopped?.Invoke();

    public void SubscribeRecordingCancelled(Action handler) => RecordingCancelled += handler;
    public void UnsubscribeRecordingCancelled(Action handler) => RecordingCancelled -= handler;
    public void RaiseRecordingCancelled() => RecordingCancelled?.Invoke();

    public void SubscribeProcessingStarted(Action handler) => ProcessingStarted += handler;
    public void UnsubscribeProcessingStarted(Action handler) => ProcessingStarted -= handler;
    public void RaiseProcessingStarted() => ProcessingStarted?.Invoke();

    public void SubscribeProcessingCompleted(Action handler) => ProcessingCompleted += handler;
    public void UnsubscribeProcessingCompleted(Action handler) => ProcessingCompleted -= handler;
    public void RaiseProcessingCompleted() => ProcessingCompleted?.Invoke();

    public void SubscribeErrorOccurred(Action handler) => ErrorOccurred += handler;
    public void UnsubscribeErrorOccurred(Action handler) => ErrorOccurred -= handler;
    public void RaiseErrorOccurred() => ErrorOccurred?.Invoke();

    public void SubscribeAudioLevelChanged(Action<float> handler) => AudioLevelChanged += handler;
    public void UnsubscribeAudioLevelChanged(Action<float> handler) => AudioLevelChanged -= handler;
    /// <summary>
    /// The level is the peak absolute sample of one audio buffer, from 0 up to 1, and arrives on
    /// whatever thread Recording calls it from.
    /// </summary>
    public void RaiseAudioLevelChanged(float level) => AudioLevelChanged?.Invoke(level);

    public void SubscribeQuotaExhausted(Action handler) => QuotaExhausted += handler;
    public void UnsubscribeQuotaExhausted(Action handler) => QuotaExhausted -= handler;
    /// <summary>
    /// The optimizer raises this after it has set IsQuotaExhausted.
    /// </summary>
    public void RaiseQuotaExhausted() => QuotaExhausted?.Invoke();

    public void SubscribeSettingsChanged(Action handler) => SettingsChanged += handler;
    public void UnsubscribeSettingsChanged(Action handler) => SettingsChanged -= handler;
    public void RaiseSettingsChanged() => SettingsChanged?.Invoke();

    /// <summary>
    /// Source is the recognized text. Result is the optimized or translated text, or the same text
    /// as source when the user is not logged in.
    /// </summary>
    public void RaiseTextUpdated(string source, string result) => TextUpdated?.Invoke(source, result);
}
