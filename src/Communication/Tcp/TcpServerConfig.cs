namespace BRAVANIA.Communication.Tcp;

/// <summary>
/// TCP服务器配置
/// </summary>
public class TcpServerConfig
{
    /// <summary>
    /// 本地监听端口
    /// </summary>
    public int LocalPort { get; set; } = 8000;

    /// <summary>
    /// 最大连接数
    /// </summary>
    public int MaxConnections { get; set; } = 100;
}

/// <summary>
/// 客户端连接事件参数
/// </summary>
public class ClientConnectionEventArgs : EventArgs
{
    /// <summary>
    /// 客户端标识符
    /// </summary>
    public string ClientId { get; set; } = string.Empty;
}
