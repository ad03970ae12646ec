// Stand-in for the Quavenor SDK's ISyPlatformListener (not the SDK): what SYLoginMgr answers to a sign-in and a pay.
public interface ISyPlatformListener
{
    void OnLoginReturn(string error, string userID, string token);
    void OnPayReturn(string userID, string error);
}
