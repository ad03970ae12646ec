using System.Collections;

// 支付平台适配器：把平台 SDK 的支付包装成协程（UserPlatformMgr 按 "pay_platform" 选用）
public interface IPayAdapter
{
    // 产出传入的 req，其中已写入 error
    IEnumerator StartPay(JsonTree req);
}
