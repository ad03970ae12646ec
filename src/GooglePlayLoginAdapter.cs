/*
 * Wraps the Google Play Games connection as a login adapter driven by coroutines. StartLogin
 * registers the connection listeners on first use. It then treats an existing connection as
 * success or asks the plugin to connect, and polls until a connection callback moves m_state to
 * LOGIN_OVER. Both callbacks leave their outcome in m_error, which StartLogin turns into a
 * JsonTree result before going back to READY. Logout disconnects and sends the game back to the
 * platform login state.
 */
using UnityEngine;
using System.Collections;

public class GooglePlayLoginAdapter : ILoginAdapter {
	private LOGIN_ADAPTER_STATE m_state;
	private string m_error;
	public GooglePlayLoginAdapter()
	{
		m_state = LOGIN_ADAPTER_STATE.NOT_INITED;
	}
	
	/// <summary>
	/// Runs once: the assert and the NOT_INITED check in StartLogin keep the listeners from being
	/// added twice.
	/// </summary>
	private void Init()
	{
		GlobalManager.Assert(m_state == LOGIN_ADAPTER_STATE.NOT_INITED);
		SA_Singleton<GooglePlayConnection>.instance.addEventListener ("player_connected", OnPlayerConnected);
		SA_Singleton<GooglePlayConnection>.instance.addEventListener ("player_disconnected", OnPlayerDisconnected);
		
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		m_state = LOGIN_ADAPTER_STATE.READY;
	}
	public IEnumerator StartLogin(JsonTree ps)
	{
		if (m_state == LOGIN_ADAPTER_STATE.NOT_INITED) {
			Init();
		}
		// Any state other than READY here means a login is already waiting, so a second caller
		// gets an error instead of sharing the wait.
		if (m_state != LOGIN_ADAPTER_STATE.READY) {
			yield return JsonTree.Create("error", "wrong_state_error");
		} else {
			m_state = LOGIN_ADAPTER_STATE.LOGINING;
			Debug.Log("GooglePlayManager State  -> " + GooglePlayConnection.state);
			if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED) {
				OnPlayerConnected ();
			} else {
				Debug.Log("Connecting to Play Service...");
				SA_Singleton<GooglePlayConnection>.instance.connect ();
			}
		
			// Ends only when a callback sets LOGIN_OVER. A successful result in
			// ActionConnectionResultReceived leaves the state alone, so success waits for the
			// player_connected event.
			while (m_state != LOGIN_ADAPTER_STATE.LOGIN_OVER) {
				yield return null;
			}
			m_state = LOGIN_ADAPTER_STATE.READY;

			if(m_error == "ok")
				yield return JsonTree.Create("error", m_error, "userID", SA_Singleton<GooglePlayManager>.instance.player.playerId);
			else
				yield return JsonTree.Create("error", m_error);
		}
	}
	
	public IEnumerator StartLogout()
	{
		// Does nothing while a login is in progress, since the state is then LOGINING.
		if (m_state == LOGIN_ADAPTER_STATE.READY) {
			// 登出此账号
			SA_Singleton<GooglePlayConnection>.instance.disconnect ();
			GlobalManager.instance.GotoState("UserPlatformLogin");
		}
		yield break;
	}
	public IEnumerator StartExitGame()
	{
		GlobalManager.instance.AskQuit(null);
		yield return null;
	}
	
	private void OnPlayerDisconnected() {
		Debug.Log("disconnected");
	}
	
	//Connected Successfully
	private void OnPlayerConnected() {
		Debug.Log("connected");
		m_state = LOGIN_ADAPTER_STATE.LOGIN_OVER;
		m_error = "ok";
		Debug.Log("userID"+SA_Singleton<GooglePlayManager>.instance.player.playerId);
	}
	
	private void ActionConnectionResultReceived(GooglePlayConnectionResult result) {
		if(!result.IsSuccess) {

			m_error = result.code.ToString();
			m_state = LOGIN_ADAPTER_STATE.LOGIN_OVER;
			Debug.Log("Cnnection failed with code: " + m_error);
		} else {
			
			Debug.Log("Cnnection ok with code: " + result.code.ToString());
		}
	}
}
