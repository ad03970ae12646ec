// 支付适配器的状态
public enum PAY_ADAPTER_STATE
{
    /// <summary>
    /// Value 0, the default of any unassigned state field.
    /// </summary>
    NOT_INITED,
    INITING,
    READY,
    PURCHASING,
    PURCHASE_OVER,
}
