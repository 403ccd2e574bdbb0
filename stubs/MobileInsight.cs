// Stand-in for the MobileInsight analytics SDK: each event is written to the log.
using System.Collections.Generic;
using UnityEngine;

public enum MICurrencyType
{
    Value,
    Krw,
    Cny,
    USD,
    Sgd,
    Idr,
    Eur,
    Gbp
}

public class MobileInsightCurrency
{
    private MICurrencyType _hardCurrency;

    public void SetHardCurrency(MICurrencyType type)
    {
        _hardCurrency = type;
    }

    public override string ToString()
    {
        return _hardCurrency.ToString();
    }
}

public class MobileInsightItem
{
    private readonly string _id;
    private readonly int _amount;
    private readonly float _price;

    public MobileInsightItem(string id, int amount, float price)
    {
        _id = id;
        _amount = amount;
        _price = price;
    }

    public override string ToString()
    {
        return _id + " x" + _amount + " @" + _price;
    }
}

public static class MobileInsight
{
    public static void SendSessionStartEvent()
    {
        Debug.Log("MobileInsight: session start");
    }

    public static void SendTutorialEvent(string step, bool isComplete)
    {
        Debug.Log("MobileInsight: tutorial " + step + " " + isComplete);
    }

    public static void SendPurchaseEvent(MobileInsightCurrency currency, List<MobileInsightItem> items, string transactionId, bool isFirstPayment, string orderDate, string paidDate)
    {
        Debug.Log("MobileInsight: purchase " + transactionId + " " + currency + " [" + string.Join(", ", items) + "] first " + isFirstPayment + " " + orderDate + " " + paidDate);
    }
}
