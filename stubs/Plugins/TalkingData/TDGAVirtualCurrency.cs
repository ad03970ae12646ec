// Stand-in for the TalkingData analytics SDK's TDGAVirtualCurrency (not the SDK): charges and rewards of the game's
// currency, written to the log only; nothing is sent anywhere.
using UnityEngine;

public static class TDGAVirtualCurrency
{
    public static void OnChargeRequest(string orderId, string iapId, float currencyAmount, string currencyType, float virtualCurrencyAmount, string paymentType)
    {
        Debug.Log("TalkingData (stand-in): OnChargeRequest " + orderId + " " + iapId + " " + currencyAmount + " " + currencyType + " " + virtualCurrencyAmount + " " + paymentType);
    }

    public static void OnChargeSuccess(string orderId) { Debug.Log("TalkingData (stand-in): OnChargeSuccess " + orderId); }
    public static void OnReward(float virtualCurrencyAmount, string reason) { Debug.Log("TalkingData (stand-in): OnReward " + virtualCurrencyAmount + " " + reason); }
}
