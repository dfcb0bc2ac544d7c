/*
 * Holds one shared sherpa-onnx offline Whisper recognizer: LoadModel looks up the encoder, decoder
 * and tokens files one by one across a list of folders and builds the recognizer, and Recognize
 * loads it on first use and decodes a sample buffer into trimmed text. LoadModel, Recognize and
 * Dispose take the same lock, so a reload or Dispose cannot run during a decode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SherpaOnnx;

/// <summary>
/// 本地 Whisper tiny 语音识别（sherpa-onnx 离线识别器）
/// </summary>
public sealed class SpeechRecognizer : IDisposable
{
    private const string EncoderFile = "tiny-encoder.int8.onnx";
    private const string DecoderFile = "tiny-decoder.int8.onnx";
    private const string TokensFile = "tiny-tokens.txt";
    private static readonly SpeechRecognizer _instance = new();
    private readonly object _lock = new();
    private OfflineRecognizer? _recognizer;

    public static SpeechRecognizer GetInstance() => _instance;

    /// <summary>
    /// 在模型文件夹中逐个找到三个模型文件并载入，返回是否就绪
    /// </summary>
    public bool LoadModel()
    {
        lock (_lock)
        {
            // The old recognizer is released before the search, so a failed reload leaves none
            // loaded and IsReady turns false.
            _recognizer?.Dispose();
            _recognizer = null;
            var encoder = FindModelFile(EncoderFile);
            var decoder = FindModelFile(DecoderFile);
            var tokens = FindModelFile(TokensFile);
            if (encoder is null || decoder is null || tokens is null)
                return false;

            var config = new OfflineRecognizerConfig();
            config.ModelConfig.Whisper.Encoder = encoder;
            config.ModelConfig.Whisper.Decoder = decoder;
            config.ModelConfig.Tokens = tokens;
            config.ModelConfig.NumThreads = 2;
            try
            {
                _recognizer = new OfflineRecognizer(config);
            }
            catch (IOException)
            {
                // Only IOException is caught; other exceptions from the constructor reach the
                // caller with _recognizer still null.
                return false;
            }
            return true;
        }
    }

    public bool IsReady() => _recognizer is not null;

    /// <summary>
    /// 识别 16 kHz 单声道采样；模型未就绪时先尝试载入，仍未就绪则为空
    /// </summary>
    public string Recognize(float[] samples)
    {
        lock (_lock)
        {
            // A C# lock is re-entrant for the same thread, so calling LoadModel while already
            // holding _lock does not deadlock.
            if (_recognizer is null && !LoadModel())
                return string.Empty;

            using var stream = _recognizer!.CreateStream();
            stream.AcceptWaveform(Recording.SampleRate, samples);
            _recognizer.Decode(stream);
            return stream.Result.Text.Trim();
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _recognizer?.Dispose();
            _recognizer = null;
        }
    }

    /// <summary>
    /// The folder list is produced lazily, so folders after the first one holding the file are
    /// never scanned; the result is null if no folder has it.
    /// </summary>
    private static string? FindModelFile(string name) =>
        ModelFolders().Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);

    /// <summary>
    /// 设置中的模型文件夹、下载目录及其子文件夹、程序目录下的模型文件夹及程序目录本身
    /// </summary>
    private static IEnumerable<string> ModelFolders()
    {
        var custom = AppSettings.GetInstance().AsrModelPath;
        if (!string.IsNullOrWhiteSpace(custom))
            yield return custom;

        string app = AppDomain.CurrentDomain.BaseDirectory;
        foreach (var root in new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lingji", "Models", "Whisper"),
            Path.Combine(app, "Assets", "Models", "Whisper"),
            Path.Combine(app, "Models", "Whisper"),
            Path.Combine(app, "Resources"),
            app,
        })
        {
            // Missing roots are skipped before GetDirectories, which would throw on them; only one
            // level of subfolders is searched.
            if (!Directory.Exists(root))
                continue;
            yield return root;
            foreach (var sub in Directory.GetDirectories(root))
                yield return sub;
        }
    }
}
