/*
 * Provides a store that always succeeds at once: static methods are registered on the manager's
 * hooks. Every configured product is reported with its configured price, and purchases and
 * restores are answered immediately by sending messages to the StoreManager's GameObject. Payments
 * are always allowed, and restore is reported as unsupported.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Lanroro {
public class StorePluginDefault : MonoBehaviour {

    void Awake() {
        StoreManager._CanMakePayments += CanMakePayments;
        StoreManager._FetchProducts += FetchProducts;
        StoreManager._Purchase += Purchase;
        StoreManager._RestorePurchases += RestorePurchases;
        StoreManager._CanRestore += CanRestore;
    }

    public static bool CanRestore() {
        return false;
    }

    public static bool CanMakePayments() {
        return true;
    }

    public static bool IsPaymentReady() {
        return true;
    }
    
    public static bool IsPurchased(string productKey) {
        return false;
    }

    /// <summary>
    /// The requested productKeys are ignored, and every product in the config is reported, keyed by
    /// product key.
    /// </summary>
    public static void FetchProducts(string[] productKeys) {
        Dictionary<string, string> products = new Dictionary<string, string>();
        foreach(KeyValuePair<string, Product> p in StoreManager.config.products) {
            products[p.Key] = p.Value.price;
        }
        // The GameObject is found by the manager's name, so the manager needs a unique name in the
        // scene.
        GameObject.Find(StoreManager.Instance.name).SendMessage("OnProductsFetched", products);
    }

    public static void Purchase(string productKey) {
        GameObject.Find(StoreManager.Instance.name).SendMessage("OnPurchased", productKey);
    }

    public static void RestorePurchases() {
        GameObject.Find(StoreManager.Instance.name).SendMessage("OnRestorDone", string.Empty);
    }

    public static bool IsProductReady(string identifier) {
        return true;
    }
} 
}
