// Stand-in for the Android Native plug-in's in-app billing (not the plug-in): billing is not available here, so every
// answer is a failure, given at once: loadStore dispatches "on_billing_setup_finished" with isSuccess false, and a
// product query, a purchase or a consume, if asked for anyway, fails the same way. Nothing is ever paid.
using System.Collections.Generic;
using UnityEngine;
using UnionAssets.FLE;

public enum GooglePurchaseState { PURCHASED }

public class GoogleProductTemplate
{
    public string SKU;
    public string title;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string orderId;
    public string originalJson;
    public string signature;
    public string packageName;
    public long time;
    public string developerPayload;
    public string token;
    public GooglePurchaseState state;
}

public class BillingResult
{
    public BillingResult(bool isSuccess, int response, string message, GooglePurchaseTemplate purchase)
    {
        this.isSuccess = isSuccess;
        this.response = response;
        this.message = message;
        this.purchase = purchase;
    }

    public bool isSuccess { get; private set; }
    public int response { get; private set; }
    public string message { get; private set; }
    public GooglePurchaseTemplate purchase { get; private set; }
}

// the store's products and what is owned: product details are never retrieved and nothing is bought, so both stay empty
public class GoogleProductInventory
{
    readonly List<GoogleProductTemplate> m_products = new List<GoogleProductTemplate>();

    public List<GoogleProductTemplate> products { get { return m_products; } }
    public bool IsProductPurchased(string SKU) { return false; }
}

public class AndroidInAppPurchaseManager : EventDispatcher
{
    const int BillingUnavailable = 3;  // Google Play billing's response code for "billing unavailable"
    const string NotAvailable = "billing not available";

    readonly GoogleProductInventory m_inventory = new GoogleProductInventory();

    public GoogleProductInventory inventory { get { return m_inventory; } }

    public void addProduct(string SKU) { Debug.Log("AndroidInAppPurchaseManager (stand-in): product " + SKU); }
    public void loadStore(string publicKey) { Fail("on_billing_setup_finished"); }
    public void retrieveProducDetails() { Fail("on_retrieve_produc_finished"); }
    public void purchase(string SKU, string developerPayload) { Fail("on_product_purchased"); }
    public void consume(string SKU) { Fail("on_product_consumed"); }

    void Fail(string eventName)
    {
        Debug.Log("AndroidInAppPurchaseManager (stand-in): " + eventName + ": " + NotAvailable);
        dispatch(eventName, new BillingResult(false, BillingUnavailable, NotAvailable, null));
    }
}
