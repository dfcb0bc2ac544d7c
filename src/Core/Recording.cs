/*
 * Records microphone audio through NAudio as 16 kHz mono 16-bit PCM. Each buffer is converted to
 * floats, appended to a locked list, and reported as a peak level. Start creates a fresh device
 * from the factory and clears old samples; Stop releases the device and returns a copy of
 * everything recorded.
 */
using System;
using System.Collections.Generic;
using NAudio.Wave;

/// <summary>
/// 麦克风录音：16 kHz、单声道、16 位，录音时保存为浮点采样，并报告每段音量
/// </summary>
public sealed class Recording
{
    public const int SampleRate = 16000;
    private readonly Func<IWaveIn> _createDevice;
    private readonly List<float> _samples = new();
    private IWaveIn? _device;

    public Recording(Func<IWaveIn> createDevice)
    {
        _createDevice = createDevice;
    }

    public void Start()
    {
        // Locked because OnDataAvailable adds samples under the same lock from the device's
        // callback.
        lock (_samples)
            _samples.Clear();
        _device = _createDevice();
        _device.WaveFormat = new WaveFormat(SampleRate, 16, 1);
        _device.DataAvailable += OnDataAvailable;
        _device.StartRecording();
    }

    /// <summary>
    /// 停止录音，返回录到的采样
    /// </summary>
    public float[] Stop()
    {
        if (_device is { } device)
        {
            // The field is cleared first, so a second Stop only returns the samples and leaves the
            // released device alone.
            _device = null;
            device.StopRecording();
            device.DataAvailable -= OnDataAvailable;
            device.Dispose();
        }
        lock (_samples)
            return _samples.ToArray();
    }

    private void OnDataAvailable(object? sender, WaveInEventArgs e)
    {
        float level = 0;
        lock (_samples)
        {
            // Reads 16-bit sample pairs and skips an odd trailing byte. Dividing by 32768 maps
            // -32768..32767 to -1.0..about 0.99997; for example, 16384 becomes 0.5.
            for (int i = 0; i + 1 < e.BytesRecorded; i += 2)
            {
                float sample = BitConverter.ToInt16(e.Buffer, i) / 32768f;
                _samples.Add(sample);
                level = Math.Max(level, Math.Abs(sample));
            }
        }
        // Raised outside the lock, with 0 for an empty buffer.
        AppHost.Instance.RaiseAudioLevelChanged(level);
    }
}
