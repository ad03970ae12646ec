// 登录适配器的状态
public enum LOGIN_ADAPTER_STATE
{
    /// <summary>
    /// Value 0, so an unassigned state field reads as this.
    /// </summary>
    NOT_INITED,
    READY,
    LOGINING,
    LOGIN_OVER,
}
