namespace VELVOLIO.AlviRia
{
    /// <summary>
    /// 快取提供者
    /// </summary>
    public enum CacheProvider
    {
        Memory,
        Redis
    }

    /// <summary>
    /// 郵件發送方式
    /// </summary>
    public enum SmtpProxies
    {
        Smtp,
        SendGridAPI,
        AwsAPI
    }

    /// <summary>
    /// 登入模式
    /// </summary>
    public enum LoginModes
    {
        DEV
    }

    /// <summary>
    /// 產品階段
    /// </summary>
    public enum ProductSteps
    {
        DEV
    }

    /// <summary>
    /// 傳輸狀態
    /// </summary>
    public enum TransmissionState
    {
        Uploading,
        Retrying
    }

    /// <summary>
    /// 敏感性欄位
    /// </summary>
    public enum SensitiveColumns
    {
    }
}
