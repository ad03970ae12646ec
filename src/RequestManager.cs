/*
 * Serialises HTTP requests to the server. Calls are packed into descriptor trees and queued, and
 * one coroutine sends them one at a time, waiting for each to settle before the next. __Request
 * adds identifiers, enciphers and posts the body, then deciphers and parses the reply. It routes
 * the reply to the handler, to the current state's error hooks or to recovery. Recovery refreshes
 * local data and pushes the same descriptor onto a retry stack, which the loop drains before the
 * queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the last value RequestAsync yields: error holds the code or network error, and res holds
/// whatever body the handler received.
/// </summary>
public struct ReqResult
{
    public string    error;
    public JsonTree  res;

    public ReqResult( string error, JsonTree res )
    {
        this.error = error;
        this.res   = res;
    }
}

//请求管理
public class RequestManager : MonoBehaviour
{
	private Queue<JsonTree> m_requestQueue = new Queue<JsonTree>();
    // 专门用于处理失败的请求恢复, 失败的请求进入队列头部, 优先被处理
    private Stack<JsonTree> m_retryRequstStack = new Stack<JsonTree>();
	
	//启动
	void Start()
	{
		StartCoroutine( RequestSendMainLoop() );
	}
    
    public IEnumerator RequestAsync( string url, JsonTree req, bool showLoading = true )
    {
        bool over = false;
        string   ret_error  = string.Empty;
        JsonTree ret_res    = JsonTree.Empty;
        // isHandleError is forced true, so every failure path that calls a handler does so and
        // ends the wait. Paths without a handler call, such as a node switch, keep waiting until
        // the retried request completes.
        Request( url, req, delegate(string _url, JsonTree _req, string error, JsonTree res) {
            over        = true;
            ret_error   = error;
            ret_res     = res;
        }, showLoading, true );

        while ( !over )
        {
            yield return new WaitForFixedUpdate();
        }

        // Callers read this ReqResult from the enumerator's Current once it is yielded.
        yield return new ReqResult( ret_error, ret_res );
    }

    public void Request( JsonTree req )
    {
        GlobalManager.Assert( req != null );
        m_requestQueue.Enqueue( req );
    }

    public void RetryRequest (JsonTree req)
    {
        GlobalManager.Assert( req != null );
        m_retryRequstStack.Push( req);
    }
	//请求	
    public void Request(string url, JsonTree req, System.Action<string, JsonTree, string, JsonTree> handler = null, bool showLoading = true, bool isHandleError = false) {
        // Each new descriptor gets a fresh msg_uid. Re-pushing an existing descriptor, as the
        // recovery paths do, keeps its original uid.
        m_requestQueue.Enqueue(JsonTree.Create("url", url, "req", req,  "handler", handler, "showLoading", showLoading, "isHandleError", isHandleError, "msg_uid", LocalUIDGenerator.NextUID() ) );
    }

    public void RetryRequest(string url, JsonTree req, System.Action<string, JsonTree, string, JsonTree> handler, bool showLoading = true, bool isHandleError = false) {
        m_retryRequstStack.Push(JsonTree.Create("url", url, "req", req, "handler", handler, "showLoading", showLoading, "isHandleError", isHandleError, "msg_uid", LocalUIDGenerator.NextUID()));
    }

    static int dataVersion = 1;

    IEnumerator __Request( JsonTree request )
	{
		string url                                  = request.GetString( "url" );
		JsonTree req                                = request.GetObject( "req" ) as JsonTree;
		System.Action<string, JsonTree, string, JsonTree> handler	    = request.GetObject( "handler" ) as System.Action<string, JsonTree, string, JsonTree>;
		bool isShowLoading                          = request.GetBool( "showLoading" );
        bool isHandleError                          = request.GetBool( "isHandleError" );
		
		string session_id = GlobalManager.instance.globalProperties.GetString( "session_id" );
		// These writes modify the caller's req tree and are redone on every retry, so a node id
		// changed by a switch is picked up.
		req["session_id"] = session_id;
		string node_id = GlobalManager.instance.globalProperties.GetString( "node_id" );
		req["node_id"] = node_id;
        req["msg_uid"] = request.GetString( "msg_uid" );
        if ( GlobalManager.main_actor != null )
        {
            req["actor_uid"] = GlobalManager.main_actor.GetPropController().GetString("uid");
        }
		if ( isShowLoading )
		{
			UIMgr.instance.ShowUI( "NetworkLoadingUI" );
		}
		
		bool over = false;
        string desKey = "XXXXXXXX";
        // desKey is passed as both key arguments. Replies are deciphered with it only when
        // dataVersion is 1 and the body is non-empty.
        string cipherReq = XUtil.DesCipher(req.ToString(), desKey, desKey);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["dataVer"] = dataVersion.ToString();
		GlobalManager.instance.http.Post ( url, cipherReq, delegate ( string url2, string body, string net_error, string data ) 
		{         
            if (dataVersion == 1 && !string.IsNullOrEmpty(data) )
            {
                data = XUtil.DesDecipher(data, desKey, desKey);
            }
			if ( isShowLoading )
			{
				UIMgr.instance.CloseUI( "NetworkLoadingUI" );
			}
			
			JsonTree dataTree = new JsonTree();
            if (string.IsNullOrEmpty(net_error))
            {
                // An empty network error means success; a body that then fails to parse becomes
                // the error, with the raw body as its text.
                net_error = "ok";
            }
			if ( net_error=="ok" && !dataTree.SetJsonString( data ) )
			{
				net_error = data;
			}

			if ( net_error != "ok" ) 
			{
                if ( handler != null && isHandleError )
                {
                    over        = true;
                    handler( url2, req, net_error, null  );                    
                }
                else
                {
				    JsonTree netErrorInfo = JsonTree.Create( "error", net_error, "req", request );
                    // Without an error-handling handler, the current state decides what to do, and
                    // the send loop stays blocked until it calls the continuation.
                    GlobalManager.instance.currentState.OnNetworkError
				    ( 
					    netErrorInfo, 
					    delegate() {
						    over 		= true;
					    }
				    );
                }

			}
			else
			{
                // A repeated request ends without a reply body. The city is re-entered when in
                // battle, City or Explore, and an error-handling handler receives
                // s_error_repeat_req.
                if ( dataTree.GetBool( "body.repeat_req" ) )
                {
                    over = true;
                    // 不要回包， 直接跳转场景刷新
                    if ( GlobalManager.instance.currentBattleState != null 
                        || GlobalManager.instance.currentState.name == "City"
                        || GlobalManager.instance.currentState.name == "Explore" )
                    {
                        CityMgr.instance.EnterCity();
                    }
                    // 等待结果的调用者（RequestAsync）不能一直等下去
                    if ( handler != null && isHandleError )
                        handler( url2, req, "s_error_repeat_req", null );
                    return;                        
                }

                // The change set is applied before the error code is examined, so property updates
                // take effect even on an error reply.
                JsonTree player_change_set = dataTree.GetSubJsonTree("body.change_set");
                if ( player_change_set != null )
                {
                    if ( GlobalManager.main_actor != null )
                    {
                        GlobalManager.main_actor.GetPropController().UpdatePropertySet( player_change_set );
                    }
                }

				string errorCode = dataTree.GetString( "errorCode" );
					
				if ( errorCode == "s_error_session_expired" ) // 登录过期
				{
					// over is set only when the box is confirmed, so every later request waits on
					// the player.
					UIMgr.instance.ShowMessageBox
					(
						"s_error_session_expired",
						MessageBoxMode.OK,
						delegate( JsonTree userDataMsgBox )
						{
							over = true;
							GlobalManager.instance.GotoState( "UserPlatformLogin" );
							if ( handler != null && isHandleError )
							    handler( url2, req, errorCode, dataTree.GetSubJsonTree("body") );
						}
					);
				}
                else if ( errorCode == "s_error_leave_game_too_long" ) // 离线太久
                {
                    UIMgr.instance.ShowMessageBox
                    (
                        "s_error_leave_game_too_long",
                        MessageBoxMode.OK,
                        delegate( JsonTree userDataMsgBox )
                        {
                            over = true;
                            GlobalManager.instance.GotoState( "UserPlatformLogin" );
                            if ( handler != null && isHandleError )
                                handler( url2, req, errorCode, dataTree.GetSubJsonTree("body") );
                        }
                    );
                }
				else if ( errorCode == "s_error_switch_node" ) // 节点切换
				{
					over = true;
					string new_node_id = dataTree.GetString( "body.node_id" );
					GlobalManager.instance.globalProperties.SetString( "node_id", new_node_id, false );
					SyncData( dataTree.GetSubJsonTree( "body" ) );
                    // The retry goes on the stack, so it is sent next, ahead of queued requests,
                    // and carries the new node id.
                    RetryRequest( request  );
				}
				else if ( errorCode == "s_error_sync_data" ) // 数据同步
				{
                    over = true;
                    SyncData( dataTree.GetSubJsonTree( "body" ) );
                    RetryRequest( request );
				}
                else if ( errorCode != "ok" && !isHandleError )
                {
					// Unhandled server errors go to the current state, and the handler is not
					// called.
					over = true;
                    GlobalManager.instance.currentState.OnServerReturnError( errorCode, dataTree );
                }
                else
                {
                    // This branch is reached for ok, or for any other code when the caller handles
                    // errors itself.
                    over = true;
                    if ( handler != null )
                        handler( url2, req, errorCode, dataTree.GetSubJsonTree("body") );
                }
			}
		} , headers);
			
		
		while ( !over )
		{
			yield return new WaitForFixedUpdate();
		}
	}

    void SyncData( JsonTree data )
    {
        JsonTree actor_data = data.GetSubJsonTree("actor_data");
        GlobalManager.Assert( actor_data != null );
        // Replaces the main actor's whole property tree and resyncs the cooldown clock. It
        // requires actor_data and a main actor.
        GlobalManager.main_actor.GetPropController().__GetJsonTree().Replace( actor_data );
        System.DateTime new_server_time = data.GetTime("server_time");
        GlobalManager.main_actor.GetPropertyCDController().SyncServerTime( new_server_time );

    }
    public void SyncPlayerData()
    {
        JsonTree req = new JsonTree();
        // Sent through the retry stack, so it goes ahead of queued requests. With isHandleError
        // off, SyncData runs only for an ok reply.
        RetryRequest( "/sync/syncActorData", req, delegate(string url, JsonTree req_, string error, JsonTree data )
            {
                SyncData( data );
            } );
    }
	
	IEnumerator RequestSendMainLoop()
	{
		while( true )
		{
            while ( m_requestQueue.Count > 0 || m_retryRequstStack.Count > 0 )
            {
                JsonTree request;
                // Retries are popped first, newest first, then the queue in arrival order; each
                // request finishes before the next one starts.
                if ( m_retryRequstStack.Count > 0 )
                {
                    request = m_retryRequstStack.Pop();
                }
                else
                {
                    request = m_requestQueue.Dequeue() ;
                }
                yield return StartCoroutine( __Request( request ) );
            }
			yield return new WaitForFixedUpdate();
		}
	}
}
