/*
 * An NAudio IWaveIn whose audio comes only from Speak. StartRecording does nothing, Speak pushes a
 * 16 kHz mono 16-bit sine burst through DataAvailable in one synchronous event, and StopRecording
 * raises RecordingStopped at once.
 */
using NAudio.Wave;

/// <summary>
/// 测试用的麦克风：测试自己生成 16 位 PCM 采样
/// </summary>
public sealed class FakeMicrophone : IWaveIn
{
    public WaveFormat WaveFormat { get; set; } = new(16000, 16, 1);
    public event EventHandler<WaveInEventArgs>? DataAvailable;
    public event EventHandler<StoppedEventArgs>? RecordingStopped;

    public void StartRecording() { }

    public void StopRecording() => RecordingStopped?.Invoke(this, new StoppedEventArgs());

    public void Dispose() { }

    /// <summary>
    /// 送入一段正弦波（振幅为 0 时是静音）
    /// </summary>
    public void Speak(double seconds, double amplitude)
    {
        // Two bytes per sample: 1.5 seconds gives 24000 samples and 48000 bytes.
        var buffer = new byte[(int)(seconds * 16000) * 2];
        for (int i = 0; i < buffer.Length / 2; i++)
            BitConverter.TryWriteBytes(buffer.AsSpan(i * 2), (short)(amplitude * 32767 * Math.Sin(i * 0.2)));
        DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, buffer.Length));
    }
}
