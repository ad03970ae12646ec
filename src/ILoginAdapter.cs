using System.Collections;

// 登录平台适配器：把平台 SDK 的登录、登出、退出游戏包装成协程（UserPlatformMgr 按 "login_platform" 选用）
public interface ILoginAdapter
{
    // 产出 JsonTree：error（"ok" 为成功）、userID，以及平台给的 token（可无）
    IEnumerator StartLogin(JsonTree ps);
    IEnumerator StartLogout();
    IEnumerator StartExitGame();
}
