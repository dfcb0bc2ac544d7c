// 替身（stand-in）：代替 sherpa-onnx（org.k2fsa.sherpa.onnx）的离线 Whisper 识别器，只有 SpeechRecognizer 调用的成员。
// 它像真的一样拒绝缺少模型文件的文件夹；它不能识别语音，只从采样算出结果：静音为空，否则用方括号注明听到了几秒声音。
using System;
using System.IO;

namespace SherpaOnnx
{
    public struct OfflineWhisperModelConfig
    {
        public string Encoder;
        public string Decoder;
    }

    public struct OfflineModelConfig
    {
        public OfflineWhisperModelConfig Whisper;
        public string Tokens;
        public int NumThreads;
    }

    public struct OfflineRecognizerConfig
    {
        public OfflineModelConfig ModelConfig;
    }

    public sealed class OfflineRecognitionResult
    {
        public string Text { get; internal set; } = string.Empty;
    }

    public sealed class OfflineStream : IDisposable
    {
        internal float[] Samples = Array.Empty<float>();
        internal int SampleRate;

        public OfflineRecognitionResult Result { get; } = new();

        public void AcceptWaveform(int sampleRate, float[] samples)
        {
            SampleRate = sampleRate;
            Samples = samples;
        }

        public void Dispose()
        {
        }
    }

    public sealed class OfflineRecognizer : IDisposable
    {
        private const float SilenceLevel = 0.02f;

        public OfflineRecognizer(OfflineRecognizerConfig config)
        {
            // Only checks that the three files exist; the real recognizer loads the models, and
            // NumThreads is ignored here.
            var model = config.ModelConfig;
            foreach (var file in new[] { model.Whisper.Encoder, model.Whisper.Decoder, model.Tokens })
            {
                if (!File.Exists(file))
                    throw new FileNotFoundException("模型文件不存在", file);
            }
        }

        public OfflineStream CreateStream() => new();

        /// <summary>
        /// 按 10 毫秒一帧数出有声音的帧，换算成秒
        /// </summary>
        public void Decode(OfflineStream stream)
        {
            int frame = Math.Max(1, stream.SampleRate / 100);
            int loudFrames = 0;
            for (int start = 0; start < stream.Samples.Length; start += frame)
            {
                int end = Math.Min(start + frame, stream.Samples.Length);
                for (int i = start; i < end; i++)
                {
                    if (Math.Abs(stream.Samples[i]) >= SilenceLevel)
                    {
                        loudFrames++;
                        break;
                    }
                }
            }
            stream.Result.Text = loudFrames == 0 ? string.Empty : $"[听到 {loudFrames / 100.0:F1} 秒声音]";
        }

        /// <summary>
        /// Frees nothing, whereas the real OfflineRecognizer releases its native recognizer on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
