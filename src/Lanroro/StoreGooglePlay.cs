/*
 * Connects the store manager to an Android activity for Google Play billing, and wraps purchase
 * and restore flows in short-lived transaction objects. The plugin registers its methods on the
 * manager's static hooks in Awake and forwards each call to the activity by method name. Results
 * come back as single strings to the GooglePlay_ methods, which parse JSON through the FromDict
 * factories and report to the manager. The transaction components subscribe to the manager's
 * static events, and when a flow ends each one calls its handlers, shows a message and destroys
 * its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Lanroro {
public class GoogleProduct {
    public string productId;
    public string type;
    public string price;
    public string title;
    public string description;
}

public class GooglePurchaseData {
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;
    public int purchaseState;
    public string developerPayload;
    public string purchaseToken;

    /// <summary>
    /// Returns null when the input is not a string-keyed dictionary. Required keys are read with
    /// the indexer, so a missing productId, orderId, packageName, purchaseToken, purchaseState or
    /// purchaseTime throws KeyNotFoundException. developerPayload may be absent and then becomes
    /// null. Convert.ToInt32 and ToInt64 accept whichever numeric type the JSON parser produced.
    /// </summary>
    public static object FromDict(object obj) {
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        if(null == dict)
            return null;

        return new GooglePurchaseData() {
            productId = (string)dict["productId"],
            orderId = (string)dict["orderId"],
            packageName = (string)dict["packageName"],
            developerPayload = (string)dict.ValueOrDefault("developerPayload", null),
            purchaseToken = (string)dict["purchaseToken"],
            purchaseState = Convert.ToInt32(dict["purchaseState"]),
            purchaseTime = Convert.ToInt64(dict["purchaseTime"]),
        };
    }
}

public class GooglePurchaseResult {
    public GooglePurchaseData data;
    public string sign;
    public static object FromDict(object obj) {
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        if(null == dict)
            return null;

        // The nested "data" dictionary is parsed with GooglePurchaseData.FromDict. Both "data" and
        // "sign" must be present.
        return new GooglePurchaseResult() {
            data = dict["data"].DeserializeObject<GooglePurchaseData>(GooglePurchaseData.FromDict),
            sign = (string)dict["sign"]
        };
    }
}

/// <summary>
/// One page of owned purchases. ids, datas and signs are parallel arrays read by the same index,
/// and a non-null token asks for the next page.
/// </summary>
public class GooglePurchases {
    public string[] ids;
    public GooglePurchaseData[] datas;
    public string[] signs;
    public string token;
    public static object FromDict(object obj) {
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        if(null == dict)
            return null;

        // The "as IList" casts give null when a key holds something other than a list. Only
        // "token" may be missing.
        return new GooglePurchases() {
            ids = (dict["ids"] as System.Collections.IList).DeserializeArray<string>(SerializeUtils.JsonToObject<string>).ToArray(),
            datas = (dict["datas"] as System.Collections.IList).DeserializeArray<GooglePurchaseData>(GooglePurchaseData.FromDict).ToArray(),
            signs = (dict["signs"] as System.Collections.IList).DeserializeArray<string>(SerializeUtils.JsonToObject<string>).ToArray(),
            token = (string)dict.ValueOrDefault("token", null)
        };
    }
}

public class StorePluginGooglePlay : MonoBehaviour {
    StoreManager _manager = null;
    /// <summary>
    /// Looked up lazily on the same GameObject, so StoreManager must sit on this object, or every
    /// call through manager throws NullReferenceException.
    /// </summary>
    public StoreManager manager {
        get {
            if(null == _manager) {
                _manager = GetComponent<StoreManager>();
            }
            return _manager;
        }
    }

    void Awake() {
        StoreManager._CanMakePayments += CanMakePayments;
        StoreManager._FetchProducts += FetchProducts;
        StoreManager._Purchase += Purchase;
        // A lambda is needed because RestorePurchases has an optional parameter, which keeps it
        // from binding directly to a parameterless hook.
        StoreManager._RestorePurchases += () => RestorePurchases();
        StoreManager._CanRestore += CanRestore;
        StoreManager._NotifyFulfill += Consume;
        StoreFetchProductsTransaction.onStart += PJUtils.ShowProgressHUD;
        StoreFetchProductsTransaction.onEnd += PJUtils.HideProgressHUD;

        // The activity receives this GameObject's name. Results return through the single-string
        // GooglePlay_ methods below.
        AndroidHelper.activity.Call("setupStore", name);
    }
    
    public bool CanMakePayments() {
        return AndroidHelper.activity.Call<bool>("canMakePayments");
    }

    public bool CanRestore() {
        return true;
    }

    /// <summary>
    /// Store identifiers are sent as a JSON array in the same order as the product keys.
    /// </summary>
    public void FetchProducts(string[] productKeys) {
        string[] ids = new string[productKeys.Length];
        for(int i = 0; i < productKeys.Length; i++) {
            ids[i] = manager.GetIdentifier(productKeys[i]);
        }
        Debug.Log(ids.SerializeObjectToJson());
        AndroidHelper.activity.Call("fetchProducts", ids.SerializeObjectToJson());
    }

    public void Purchase(string productKey) {
        AndroidHelper.activity.Call("purchase", manager.GetIdentifier(productKey));
    }

    public void QueryPurchases(string token) {
        AndroidHelper.activity.Call("queryPurchases", token);
    }

    /// <summary>
    /// The token argument is ignored, so a restore always starts at the first page.
    /// GooglePlay_OnPurchasesQueried requests any later pages.
    /// </summary>
    public void RestorePurchases(string token = null) {
        QueryPurchases(null);
    }

    /// <summary>
    /// Only consumable products are sent to the activity. For other types the call does nothing,
    /// and no OnConsumed or OnConsumedError follows.
    /// </summary>
    public void Consume(string productKey, string token) {
        if(StoreManager.Instance.GetConfigProduct(productKey).type == Product.Type.Consumable) {
            AndroidHelper.activity.Call("consume", manager.GetIdentifier(productKey), token);
        }
    }

    /// <summary>
    /// An empty or null payload reaches the manager as a null dictionary. Otherwise the payload
    /// maps identifier to price and is re-keyed to product key to price. If two identifiers map to
    /// the same key, the later one wins.
    /// </summary>
    void GooglePlay_OnProductsFetched(string json) {
        if(string.IsNullOrEmpty(json)) {
            manager.OnProductsFetched(null);
            return;
        }

        Debug.Log(json);
        Dictionary<string, string> prices = json.DeserializeDictionaryFromJson<string>(SerializeUtils.JsonToObject<string>);
        Dictionary<string, string> products = new Dictionary<string, string>();
        foreach(var kv in prices) {
            products[manager.GetProductKey(kv.Key)] = kv.Value;
        }
        manager.OnProductsFetched(products);
    }

    void GooglePlay_OnProductFetchedError(string error) {
        manager.OnProductsFetchedError(error);
    }

    /// <summary>
    /// Both branches report the purchase token as the receipt. Consumption happens only when the
    /// _NotifyFulfill hook calls Consume.
    /// </summary>
    void GooglePlay_OnPurchased(string json) {
        GooglePurchaseResult googlePurchaseResult = json.DeserializeObjectFromJson<GooglePurchaseResult>(GooglePurchaseResult.FromDict);
        string productKey = manager.GetProductKey(googlePurchaseResult.data.productId);
        Product configProduct = manager.GetConfigProduct(productKey);
        if(configProduct.type == Product.Type.NonConsumable) {
            manager.OnPurchasedWithReceipt(productKey, googlePurchaseResult.data.purchaseToken);
        }
        else {
            //  NOTE: Consume here if never want to restore purchases for Consumable items.
            manager.OnPurchasedWithReceipt(productKey, googlePurchaseResult.data.purchaseToken);
        }
    }

    /// <summary>
    /// The activity reports the store identifier, which is mapped back to a product key before the
    /// purchase is reported.
    /// </summary>
    void GooglePlay_OnConsumed(string identifier) {
        manager.OnPurchased(manager.GetProductKey(identifier));
    }

    void GooglePlay_OnConsumedError(string error) {
        manager.OnPurchasedError(error);
    }

    void GooglePlay_OnPurchasedError(string error) {
        manager.OnPurchasedError(error);
    }

    /// <summary>
    /// Each id is reported with the token from datas at the same index, so datas must be at least
    /// as long as ids. For two pages: the first callback carries token "t", reports its items and
    /// queries again with "t". The second has a null token and finishes the restore.
    /// </summary>
    void GooglePlay_OnPurchasesQueried(string json) {
        Debug.Log("GooglePlay_OnPurchasesQueried: " + json);

        GooglePurchases purchases = json.DeserializeObjectFromJson<GooglePurchases>(GooglePurchases.FromDict);
        
        for(int i = 0; i < purchases.ids.Length; i++) {
            string productKey = manager.GetProductKey(purchases.ids[i]);
            manager.OnPurchasedWithReceipt(productKey, purchases.datas[i].purchaseToken);
        }
        
        if(purchases.token != null) {
            QueryPurchases(purchases.token);
        }
        else {
            manager.OnRestorDone();
        }
    }
    
    void GooglePlay_OnPurchasesQueriedError(string error) {
        manager.OnRestoredError(error);
    }
} 

//  PURCHASE TRANSACTION
public class StorePurchaseTransaction : MonoBehaviour {
    private Action<string> onSuccess = null;
    private Action<string, string> onFail = null;
    private string identifier;
    public static Action onStart = null;
    public static Action onEnd = null;
    private bool success;
    private string error;
    private string errorTitle;
    /// <summary>
    /// Once set, this stops a product fetch that arrives late from starting a purchase after the
    /// timeout has already ended the transaction.
    /// </summary>
    private bool timeout = false;

    /// <summary>
    /// When payments are disabled, this shows a message, calls errorHandler at once and creates no
    /// object. Otherwise it creates a child of the StoreManager. Setting identifier right after
    /// AddComponent is enough, because Unity runs Start later, before the object's first update.
    /// </summary>
    public static void NewTransaction(string identifier, Action<string> successHandler, Action<string, string> errorHandler) {
        if(false == StoreManager.Instance.CanMakePayments()) {
            PJUtils.ShowMessage(LocalizationManager.Localize("In-App Purchasing disabled"), LocalizationManager.Localize("Check your settings and try again later."), LocalizationManager.Localize("Cancel"));
            if(null != errorHandler) {
                errorHandler(identifier, LocalizationManager.Localize("In-App Purchasing disabled"));
            }
            return;
        }

        GameObject purchaseTransaction = new GameObject("PurchaseTransaction");
        purchaseTransaction.transform.parent = StoreManager.Instance.transform;
        StorePurchaseTransaction purchaseTransactionComponent = purchaseTransaction.AddComponent<StorePurchaseTransaction>();
        if(null != successHandler) {
            purchaseTransactionComponent.onSuccess += successHandler;
        }
        if(null != errorHandler) {
            purchaseTransactionComponent.onFail += errorHandler;
        }
        purchaseTransactionComponent.identifier = identifier;
    }

    /// <summary>
    /// Purchase events are subscribed first. If the product is not ready, products are fetched
    /// under a 10-second timeout. Otherwise the purchase starts immediately.
    /// </summary>
    void Start() {
        if(null != onStart) {
            onStart();
        }
        StoreManager.onPurchased += OnPurchased;
        StoreManager.onPurchasedError += OnPurchasedError;

        if(StoreManager.Instance.IsProductReady(identifier) == false) {
            StoreManager.onProductsFetched += OnProductsFetched;
            StoreManager.onProductsFetchedError += OnProductsFetchedError;
            StartCoroutine("Timeout");
            StoreManager.Instance.FetchProducts();
        }
        else {
            StartPurchaseTransaction();
        }
    }

    /// <summary>
    /// The timeout covers only the fetch phase. It is stopped here, so a slow purchase is never
    /// timed out.
    /// </summary>
    private void StartPurchaseTransaction() {
        if(timeout == false) {
            StopCoroutine("Timeout");
            StoreManager.Instance.Purchase(identifier);
        }
    }

    /// <summary>
    /// Waits 0.3 seconds before onEnd, then unsubscribes from every static event and calls the
    /// handlers. A failure dialog appears only when error is non-empty.
    /// </summary>
    System.Collections.IEnumerator EndTransaction() {
        StopCoroutine("Timeout");

        yield return new WaitForSeconds(0.3f);
        if(null != onEnd) {
            onEnd();
        }
        StoreManager.onProductsFetched -= OnProductsFetched;
        StoreManager.onProductsFetchedError -= OnProductsFetchedError;
        StoreManager.onPurchased -= OnPurchased;
        StoreManager.onPurchasedError -= OnPurchasedError;
        if(success) {
            if(null != onSuccess) {
                onSuccess(identifier);
            }
            PJUtils.ShowMessage(this.LOCALIZE("Thank you!"), this.LOCALIZE("Payment Transaction Succeeded."), this.LOCALIZE("Okay"));
        }
        else {
            if(null != onFail) {
                onFail(identifier, error);
            }
            if(string.IsNullOrEmpty(error) == false) {
                PJUtils.ShowMessage(errorTitle, error, this.LOCALIZE("Cancel"));
            }
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Runs after any fetch completes, so the check is repeated for this transaction's product.
    /// </summary>
    void OnProductsFetched() {
        if(StoreManager.Instance.IsProductReady(identifier) == false) {
            OnProductsFetchedError(this.LOCALIZE("Product not Available."));
        }
        else {
            StartPurchaseTransaction();
        }
    }

    void OnProductsFetchedError(string error) {
        this.error = error;
        errorTitle = this.LOCALIZE("Products Request Failed");
        success = false;
        StartCoroutine("EndTransaction");
    }

    /// <summary>
    /// The events are static and several transactions can be alive, so each one ignores results for
    /// other identifiers.
    /// </summary>
    void OnPurchased(string id, string receipt) {
        if(identifier != id) {
            return;
        }
        success = true;
        StartCoroutine("EndTransaction");
    }

    void OnPurchasedError(string id, string error) {
        if(identifier != id) {
            return;
        }
        this.error = error;
        errorTitle = this.LOCALIZE("Payment Transaction Failed");
        success = false;
        StartCoroutine("EndTransaction");
    }

    /// <summary>
    /// After 10 seconds, this ends the transaction as a failed products request unless
    /// StartPurchaseTransaction stopped it first.
    /// </summary>
    System.Collections.IEnumerator Timeout() {
        yield return new WaitForSeconds(10f);
        success = false;
        errorTitle = this.LOCALIZE("Products Request Failed");
        error = this.LOCALIZE("Connection timeout.");
        timeout = true;
        StartCoroutine("EndTransaction");
    }
} 

//  RESTORE TRANSATION
public class StoreRestoreTransaction : MonoBehaviour {
    private Action onSuccess = null;
    private Action<string> onFail = null;
    public static Action onStart = null;
    public static Action onEnd = null;
    private bool success;
    private string error;
    private string errorTitle;
    
    /// <summary>
    /// Same guard as the purchase transaction. With payments enabled, it creates a child of the
    /// StoreManager, and Start begins the restore on a later frame.
    /// </summary>
    public static void NewTransaction(Action successHandler, Action<string> errorHandler) {
        if(false == StoreManager.Instance.CanMakePayments()) {
            PJUtils.ShowMessage(LocalizationManager.Localize("In-App Purchasing disabled"), LocalizationManager.Localize("Check your settings and try again later"), LocalizationManager.Localize("Cancel"));
            if(null != errorHandler) {
                errorHandler(LocalizationManager.Localize("In-App Purchasing disabled"));
            }
            return;
        }

        GameObject restoreTransaction = new GameObject("RestoreTransaction");
        restoreTransaction.transform.parent = StoreManager.Instance.transform;
        StoreRestoreTransaction restoreTransactionComponent = restoreTransaction.AddComponent<StoreRestoreTransaction>();
        if(null != successHandler) {
            restoreTransactionComponent.onSuccess += successHandler;
        }
        if(null != errorHandler) {
            restoreTransactionComponent.onFail += errorHandler;
        }
    }

    /// <summary>
    /// Subscribes before starting the restore, so a result delivered straight away is not missed.
    /// </summary>
    void Start() {
        if(null != onStart) {
            onStart();
        }
        StoreManager.onRestored += OnRestored;
        StoreManager.onRestoredError += OnRestoredError;
        StoreManager.Instance.RestorePurchases();
    }

    /// <summary>
    /// Same order as the purchase transaction's ending: delay, onEnd, unsubscribe, handlers,
    /// message, then self-destruction.
    /// </summary>
    System.Collections.IEnumerator EndTransaction() {
        yield return new WaitForSeconds(0.3f);
        if(null != onEnd) {
            onEnd();
        }
        StoreManager.onRestored -= OnRestored;
        StoreManager.onRestoredError -= OnRestoredError;
        if(success) {
            if(null != onSuccess) {
                onSuccess();
            }
            PJUtils.ShowMessage(LocalizationManager.Localize("Restore Transactions Succeeded"), string.Empty, LocalizationManager.Localize("Okay"));
        }
        else {
            if(null != onFail) {
                onFail(error);
            }
            if(string.IsNullOrEmpty(error) == false) {
                PJUtils.ShowMessage(LocalizationManager.Localize("Restore Transactions Failed"), error, LocalizationManager.Localize("Cancel"));
            }
        }
        Destroy(gameObject);
    }

    void OnRestored() {
        success = true;
        StartCoroutine("EndTransaction");
    }

    void OnRestoredError(string error) {
        success = false;
        this.error = error;
        StartCoroutine("EndTransaction");
    }
} // StoreRestoreTransaction
} // namespace Lanroro
