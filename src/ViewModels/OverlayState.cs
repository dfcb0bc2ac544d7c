/// <summary>
/// 浮窗显示模式
/// </summary>
public enum OverlayState
{
    Hidden,
    RecordingWaveform,
    Spinner,
    OutputWarning,
    Confirmed,
    Error,
}
