/// <summary>
/// 数据库操作类型
/// </summary>
public enum MySqlCmdType
{
    /// <summary>
    /// Explicit values keep each operation's number fixed even if members are reordered.
    /// </summary>
    Insert = 0,
    Delete = 1,
    Update = 2,
}
