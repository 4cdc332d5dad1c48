// Stand-in for the billing service (not the real service): nothing is bought; only a test's own
// call can mark a product bought.
using System.Collections.Generic;
using UnityEngine;

public class IAPManager : MonoBehaviour
{
    public static IAPManager Instance;

    HashSet<string> purchased = new HashSet<string>();

    void Awake()
    {
        Instance = this;
    }

    public bool GetProductPurchasedState(string productId)
    {
        return purchased.Contains(productId);
    }

    internal void MarkPurchasedForTest(string productId)
    {
        purchased.Add(productId);
    }
}
