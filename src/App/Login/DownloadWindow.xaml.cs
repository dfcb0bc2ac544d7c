/*
 * Fetches the Whisper tiny encoder model over HTTP into a per-user folder, resuming from a
 * leftover partial file, after first copying a decoder file shipped under the application
 * directory. The install click copies, then downloads, then closes with a true dialog result only
 * if both the encoder and decoder files exist. The cancellation field is shared: it is created by
 * DownloadModelAsync, and both Cancel_Click and OnClosing trigger it. isDownloading blocks a
 * second start and decides whether Cancel closes the window or only stops the transfer.
 */
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using Wpf.Ui.Controls;

namespace App.Login;

public sealed partial class DownloadWindow : FluentWindow
{
    private static readonly string SetupRootDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Lingji",
        "Models",
        "Whisper",
        "sherpa-onnx-whisper-tiny");

    private CancellationTokenSource? cancellation;
    private bool isDownloading;

    public DownloadWindow()
    {
        InitializeComponent();
    }

    private async void StartDownload_Click(object sender, RoutedEventArgs e)
    {
        // Stops a second click from starting an overlapping download while the first is still
        // awaited.
        if (isDownloading) return;
        isDownloading = true;
        InstallButton.IsEnabled = false;
        InstallButton.Content = "正在下载模型…";

        try
        {
            Directory.CreateDirectory(SetupRootDir);
            CopyExistingModelFiles();

            await DownloadModelAsync();

            var encoderPath = Path.Combine(SetupRootDir, "tiny-encoder.int8.onnx");
            var decoderPath = Path.Combine(SetupRootDir, "tiny-decoder.int8.onnx");

            // The decoder only arrives through CopyExistingModelFiles, so without a shipped
            // decoder this check fails even after a full encoder download.
            if (File.Exists(encoderPath) && File.Exists(decoderPath))
            {
                StatusText.Text = "下载完成，正在载入 Whisper tiny…";
                DialogResult = true;
                Close();
                return;
            }

            StatusText.Text = "下载未完成，请稍后重试。";
            ResetDownloadButton();
        }
        catch (OperationCanceledException)
        {
            StatusText.Text = "下载已取消。";
            ResetDownloadButton();
        }
        catch (Exception ex)
        {
            StatusText.Text = $"下载失败：{ex.Message}";
            ResetDownloadButton();
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // During a download this only cancels, and the click handler's catch resets the button.
        // When idle, it closes with a false result.
        cancellation?.Cancel();
        if (!isDownloading)
        {
            DialogResult = false;
            Close();
        }
    }

    private void ResetDownloadButton()
    {
        isDownloading = false;
        InstallButton.IsEnabled = true;
        InstallButton.Content = "开始下载";
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        cancellation?.Cancel();
        base.OnClosing(e);
    }

    private void CopyExistingModelFiles()
    {
        var targetPath = Path.Combine(SetupRootDir, "tiny-decoder.int8.onnx");
        // The target is checked first so the later File.Copy without overwrite cannot fail on an
        // existing file.
        if (File.Exists(targetPath)) return;

        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var candidates = new[]
        {
            Path.Combine(baseDir, "Assets", "Models", "Whisper"),
            Path.Combine(baseDir, "Models", "Whisper"),
            Path.Combine(baseDir, "Resources"),
            baseDir
        };

        // Candidates are tried in array order. Within each, subdirectories are searched before the
        // folder itself, and the first match wins.
        foreach (var candidate in candidates)
        {
            if (!Directory.Exists(candidate)) continue;

            foreach (var subDir in Directory.GetDirectories(candidate))
            {
                var nestedPath = Path.Combine(subDir, "tiny-decoder.int8.onnx");
                if (File.Exists(nestedPath))
                {
                    File.Copy(nestedPath, targetPath, false);
                    return;
                }
            }

            var directPath = Path.Combine(candidate, "tiny-decoder.int8.onnx");
            if (File.Exists(directPath))
            {
                File.Copy(directPath, targetPath, false);
                return;
            }
        }
    }

    private async Task DownloadModelAsync()
    {
        // Stored in the field so Cancel_Click and OnClosing can reach the token for this run.
        cancellation = new CancellationTokenSource();
        var cancellationToken = cancellation.Token;

        var targetPath = Path.Combine(SetupRootDir, "tiny-encoder.int8.onnx");
        var partialPath = targetPath + ".part";

        using var client = new HttpClient();
        client.Timeout = TimeSpan.FromMinutes(30);

        long resumeFrom = 0;
        if (File.Exists(partialPath))
        {
            // The byte count already saved in the .part file becomes the resume offset.
            resumeFrom = new FileInfo(partialPath).Length;
        }

        var request = new HttpRequestMessage(HttpMethod.Get, "https://models.example/sherpa-onnx-whisper-tiny/tiny-encoder.int8.onnx");
        if (resumeFrom > 0)
        {
            // Requests bytes from the offset to the end. For example, an offset of 1000 asks for
            // bytes=1000-.
            request.Headers.Range = new RangeHeaderValue(resumeFrom, null);
        }

        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        // A 416 response is taken to mean the .part file already holds the whole file, so it is
        // moved into place without reading a body.
        if (response.StatusCode == System.Net.HttpStatusCode.RequestedRangeNotSatisfiable)
        {
            if (File.Exists(targetPath)) File.Delete(targetPath);
            File.Move(partialPath, targetPath);
            return;
        }

        response.EnsureSuccessStatusCode();

        var totalBytes = response.Content.Headers.ContentLength ?? 0;
        // A 200 response to a ranged request means the server sent the whole file, so the count
        // restarts at zero and the file mode below becomes Create.
        if (response.StatusCode == System.Net.HttpStatusCode.OK && resumeFrom > 0)
        {
            resumeFrom = 0;
            totalBytes = response.Content.Headers.ContentLength ?? 0;
        }
        else
        {
            // For a 206 response, Content-Length covers only the remaining bytes. For example, a
            // 10 MB .part plus 30 MB remaining gives a 40 MB total.
            totalBytes += resumeFrom;
        }

        var totalMb = totalBytes / (1024.0 * 1024.0);

        await using (var networkStream = await response.Content.ReadAsStreamAsync(cancellationToken))
        await using (var fileStream = new FileStream(
            partialPath,
            resumeFrom > 0 && response.StatusCode == System.Net.HttpStatusCode.PartialContent
                ? FileMode.Append
                : FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            81920))
        {
            var buffer = new byte[81920];
            long completedBytes = resumeFrom;
            var lastUpdate = DateTime.UtcNow;

            while (true)
            {
                var bytesRead = await networkStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                if (bytesRead <= 0) break;

                await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                completedBytes += bytesRead;

                var now = DateTime.UtcNow;
                // Limits UI updates to about one every 50 ms instead of one per 80 KB chunk.
                if ((now - lastUpdate).TotalMilliseconds < 50) continue;

                lastUpdate = now;
                var completedMb = completedBytes / (1024.0 * 1024.0);
                // An unknown length gives a total of 0, so the percentage stays at 0 instead of
                // dividing by zero.
                var percent = totalBytes > 0 ? (double)completedBytes / totalBytes * 100 : 0;
                Dispatcher.Invoke(() => UpdateProgress(percent, completedMb, totalMb));
            }

            // Sets the bar to 100% and the count to the total once the stream ends, since the last
            // chunk may fall inside the throttle window.
            Dispatcher.Invoke(() => UpdateProgress(100, totalMb, totalMb));
        }

        // The rename happens only after a complete read, so a cancelled or failed run leaves the
        // .part file for the next resume.
        if (File.Exists(targetPath)) File.Delete(targetPath);
        File.Move(partialPath, targetPath);
    }

    private void UpdateProgress(double percent, double completedMb, double totalMb)
    {
        DownloadProgress.Value = percent;
        StatusText.Text = $"正在下载：{completedMb:F1} MB / {totalMb:F1} MB";
    }
}
