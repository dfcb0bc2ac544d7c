/*
 * Holds the shared state for text-optimization calls, which is created lazily as one instance. A
 * single HttpClient takes its timeout from ApiConfig in the static constructor. The JSON options
 * write snake_case names and drop null values. Private types describe the request sent, the result
 * received and the dictionary suggestions.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using System.Net.Http;

public sealed partial class PromptOptimizer
{
    private static readonly Lazy<PromptOptimizer> _instance = new(() => new PromptOptimizer());
    private static readonly HttpClient _httpClient = new();
    /// <summary>
    /// For example, WritingStyle is written as "writing_style", and a null CustomPrompt or
    /// TargetLanguage is left out of the payload entirely.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Static constructors run before any static member is used, so the timeout is in place before
    /// the client can send anything.
    /// </summary>
    static PromptOptimizer()
    {
        // 设置请求超时
        _httpClient.Timeout = TimeSpan.FromSeconds(ApiConfig.DefaultTimeout);
    }

    private sealed class OptimizeRequest
    {
        public string Text { get; set; } = string.Empty;
        public string? WritingStyle { get; set; }
        public string? CustomPrompt { get; set; }
        /// <summary>
        /// Each Suggestion serializes as an object with "word" and "category" keys.
        /// </summary>
        public List<Suggestion>? Dictionary { get; set; }
        public string? TargetLanguage { get; set; }
    }

    private sealed class OptimizeResult
    {
        public string OriginalText { get; set; } = string.Empty;
        public string OptimizedText { get; set; } = string.Empty;
        public string ProviderName { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public bool Truncated { get; set; }
    }

    private sealed class Suggestion
    {
        public string Word { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
    }
}
