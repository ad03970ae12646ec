/*
 * Runs Google Play in-app purchases as a coroutine-driven state machine on one component. On first
 * use, StartPay initialises billing: it registers the current recharge shop's products, loads the
 * store, fetches product details and consumes items already owned, then sets m_state to READY. A
 * purchase flows through the purchased event, a consume call, the consumed event and an HTTP GET
 * to the payment callback URL. That reply sets m_error and PURCHASE_OVER, which releases the
 * waiting StartPay. Each failing step writes m_error, which is copied into the client request's
 * "error" field.
 */
using System.Collections;
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using UnionAssets.FLE;

public class GooglePlayPayAdapter : XSmartBehaviour, IPayAdapter
{
	private PAY_ADAPTER_STATE m_state;
	private string m_cbUrl;
	private JsonTree m_clientReq;
	private string m_curReqID;
	private static GooglePlayPayAdapter _inst;
	private string m_publicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
	private string m_error = string.Empty;

	public GooglePlayPayAdapter()
	{
		m_state = PAY_ADAPTER_STATE.NOT_INITED;
	}
	
	/// <summary>
	/// Attaches the adapter to GlobalManager.root the first time it is read and reuses that
	/// component afterwards.
	/// </summary>
	public static GooglePlayPayAdapter instance
	{
		get
		{
			if (_inst == null)
			{
				_inst = GlobalManager.root.CheckAddComponent<GooglePlayPayAdapter>();
			}
			return _inst;
		}
	}
	
	public IEnumerator StartPay(JsonTree req)
	{
		// A second StartPay while the store is still loading gets an error at once instead of
		// starting another Init, whose assert requires NOT_INITED.
		if (m_state == PAY_ADAPTER_STATE.INITING) {
			req.SetString("error", "s_last_pay_not_finished");
			yield return req;
			yield break;
		}

		// Reset before Init so that a successful setup leaves "ok" here; the setup failure
		// callbacks overwrite it.
		m_error = "ok";
		m_clientReq = req;
		if (m_state == PAY_ADAPTER_STATE.NOT_INITED) {
			yield return StartCoroutine(Init());
		}
		// Init ends as soon as m_state leaves INITING. Setup or product lookup failures put it
		// back to NOT_INITED, so the next StartPay tries setup again.
		if (m_state != PAY_ADAPTER_STATE.READY) {
			m_clientReq.SetString("error", m_error);
			yield return m_clientReq;
		} else {

			Debug.Log ("purchage "+req.GetString("recharge_id"));
			m_curReqID = LocalUIDGenerator.NextUID();
			SA_Singleton<AndroidInAppPurchaseManager>.instance.purchase(req.GetString("recharge_id"), m_curReqID);
			while (m_state != PAY_ADAPTER_STATE.PURCHASE_OVER) {
				yield return null;
			}
			m_state = PAY_ADAPTER_STATE.READY;

			m_clientReq.SetString("error", m_error);
			yield return m_clientReq;
		}
	}
	
	/// <summary>
	/// Read from the "server" config on first use and cached; an empty value is looked up again on
	/// the next read.
	/// </summary>
	private string paycb_url {
		get {
			if (string.IsNullOrEmpty(m_cbUrl))
			{
				var s = ConfigManager.GetConfig("server");
				
				m_cbUrl = s.GetString("pay_cb_url");
			}
			return m_cbUrl;
		}
	}
	
	void consume(string SKU)
	{
		Debug.Log ("consume "+SKU);
		SA_Singleton<AndroidInAppPurchaseManager>.instance.consume(SKU);
	}
	
	void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase)
	{
		consume(purchase.SKU);
	}
	
	/// <summary>
	/// The query string starts as "?&amp;orderId=". Only callbackInfo, the client request in
	/// Base64, is URL-encoded; the other purchase fields are appended as the plugin supplies them.
	/// The purchase counts as ok only when the HTTP call reports "ok" and the body is exactly
	/// "success".
	/// </summary>
	void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase) // 请求web
	{
		GlobalManager.Assert(purchase.state == GooglePurchaseState.PURCHASED);
		StringBuilder builder = new StringBuilder();
		builder.Append(paycb_url);
		builder.Append("?");
		builder.Append("&orderId=");
		builder.Append(purchase.orderId);
		builder.Append("&callbackInfo=");
		builder.Append(XUtil.UrlEncode(XUtil.Base64Encode(m_clientReq.ToString())));
		builder.Append("&originalJson=");
		builder.Append(purchase.originalJson);
		builder.Append("&sign=");
		builder.Append(purchase.signature);
		builder.Append("&SKU=");
		builder.Append(purchase.SKU);
		builder.Append("&packageName=");
		builder.Append(purchase.packageName);
		builder.Append("&time=");
		builder.Append(purchase.time);
		builder.Append("&developerPayload=");
		builder.Append(purchase.developerPayload);
		builder.Append("&token=");
		builder.Append(purchase.token);
		string url = builder.ToString();
		Debug.Log("pay_cb_url "+paycb_url);
		GlobalManager.instance.http.Get(url, (gurl, error, text) =>
		                    {
			if (error != "ok") {
				m_error = error;
			} else {
				if (text != "success") { // 服务器端没有成功
					m_error = text;
				} else {
					m_error = "ok";
				}
			}
			m_state = PAY_ADAPTER_STATE.PURCHASE_OVER;
		});
	}
	
	/// <summary>
	/// On success this only starts the consume, and PURCHASE_OVER waits for the server reply. A
	/// failure ends the wait at once with the billing response and message in m_error.
	/// </summary>
	void OnProductPurchased(CEvent e)
	{
		BillingResult result = e.data as BillingResult;
		if(result.isSuccess) {
			OnProcessingPurchasedProduct(result.purchase);
		} else {
			m_error = result.response.ToString() +" "+ result.message;
			AndroidMessage.Create("Product Purchase Failed", m_error);
			m_state = PAY_ADAPTER_STATE.PURCHASE_OVER;
		}
		Debug.Log("Purchased Responce: " + result.response.ToString() +" "+ result.message);
	}
	
	/// <summary>
	/// Consumes started by UpdateStoreData during setup also arrive here and are reported to the
	/// server with whatever m_clientReq holds at that time.
	/// </summary>
	void OnProductConsumed(CEvent e)
	{
		BillingResult result = e.data as BillingResult;
		
		if(result.isSuccess) {
			OnProcessingConsumeProduct(result.purchase);
		} else {
			AndroidMessage.Create("Product Cousume Failed",result.response.ToString() +" "+ result.message);
		}
		
		Debug.Log("Cousume Responce: " + result.response.ToString() +" "+ result.message);
	}

	public IEnumerator Init()
	{
		GlobalManager.Assert(m_state == PAY_ADAPTER_STATE.NOT_INITED);
		m_state = PAY_ADAPTER_STATE.INITING;
		InitStore();
		while (m_state == PAY_ADAPTER_STATE.INITING) {
			yield return null;
		}
	}
	void InitStore()
	{
		JsonTree rechargeAll = ConfigManager.GetConfig("recharge");
		var platform = UserPlatformMgr.instance.curRechargeShopID;
		foreach (var it in rechargeAll)
		{
			var cfg = it.Value as JsonTree;
			if (cfg.GetString("recharge_shop_id") != platform)
				continue;
			
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addProduct(cfg.GetString("id"));
		}
		
		SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_purchased", OnProductPurchased);
		SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_consumed", OnProductConsumed);
		SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_billing_setup_finished", OnBillingConnected);
		
		SA_Singleton<AndroidInAppPurchaseManager>.instance.loadStore(m_publicKey);
	}
	
	/// <summary>
	/// Removes itself, so only one setup result is handled. On success m_error still holds the "ok"
	/// set by StartPay, which is what the message box shows.
	/// </summary>
	private void OnBillingConnected(CEvent  e)
	{
		BillingResult result = e.data as BillingResult;
		SA_Singleton<AndroidInAppPurchaseManager>.instance.removeEventListener("on_billing_setup_finished", OnBillingConnected);
		if(result.isSuccess) {
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_retrieve_produc_finished", OnRetrieveProductsFinised);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.retrieveProducDetails();
		} else {
			m_state = PAY_ADAPTER_STATE.NOT_INITED;
			m_error = result.response.ToString () + " " + result.message;
		}
		AndroidMessage.Create("Connection Responce", m_error);
		Debug.Log("Connection Responce: " + m_error);
	}

	private void OnRetrieveProductsFinised(CEvent  e)
	{
		BillingResult result = e.data as BillingResult;
		SA_Singleton<AndroidInAppPurchaseManager>.instance.removeEventListener("on_retrieve_produc_finished", OnRetrieveProductsFinised);
		if (result.isSuccess) {
			UpdateStoreData();
		} else {
			m_state = PAY_ADAPTER_STATE.NOT_INITED;
			AndroidMessage.Create("Connection Responce", result.response.ToString() + " " + result.message);
			m_error = result.response.ToString();
		}
	}
	
	/// <summary>
	/// Every owned product is consumed through consume, so its consumption goes through
	/// OnProductConsumed to the server before the adapter becomes READY.
	/// </summary>
	private void UpdateStoreData()
	{
		foreach(GoogleProductTemplate product in SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.products) {
			Debug.Log("Loaded product: " + product.title);
			if(SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.IsProductPurchased(product.SKU)) {
				consume(product.SKU);
			}
		}
		m_state = PAY_ADAPTER_STATE.READY;
	}
}
