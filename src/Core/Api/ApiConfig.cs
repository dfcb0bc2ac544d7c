/// <summary>
/// 后端接口设置
/// </summary>
public static class ApiConfig
{
    /// <summary>
    /// 请求超时（秒）
    /// </summary>
    public const int DefaultTimeout = 30;
}
