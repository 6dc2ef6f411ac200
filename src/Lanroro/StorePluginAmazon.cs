/*
 * Connects StoreManager's slots to Amazon's Android purchasing classes through JNI. Outgoing calls
 * convert product keys to store identifiers with GetIdentifier. Incoming results convert
 * identifiers back with GetProductKey. The Java helper is given this GameObject's name in setup,
 * and the Amazon_* methods receive its results, mostly as JSON strings. Purchase updates are
 * requested at start and on each resume, so receipts not yet seen are credited through the same
 * OnPurchasedWithReceipt path, where receipt tracking skips repeats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Lanroro
{
	public class StorePluginAmazon : MonoBehaviour 
	{
		private StoreManager _manager;
		private static AndroidJavaClass _ps;
		private static AndroidJavaClass _iap;
		/// <summary>
		/// Java class handles are created on first use and shared by every instance.
		/// </summary>
		private static AndroidJavaClass ps{get{ if(_ps == null)_ps =  new AndroidJavaClass("com.amazon.device.iap.PurchasingService"); return _ps; }}
		private static AndroidJavaClass iap{get{ if(_iap == null)_iap =  new AndroidJavaClass("com.lanroro.libs.AmazonIAP"); return _iap; }}
		/// <summary>
		/// Stays false until user data arrives. CanMakePayments returns it, so fetches and
		/// purchases are refused until then.
		/// </summary>
		public bool available = false;

		public StoreManager manager
		{
			get
			{
				if (_manager == null)
				{
					_manager = GetComponent<StoreManager>();
				}
				return _manager;
			}
		}

		void Awake () 
		{
			StoreManager._CanMakePayments += ()=>{ return available; };
			StoreManager._CanRestore += ()=>{ return false; };
			StoreManager._FetchProducts += (string[] productKeys)=>
			{
				FetchProducts(System.Array.ConvertAll(productKeys, manager.GetIdentifier));
			};
			// Restoring does nothing here, and CanRestore always reports false.
			StoreManager._RestorePurchases += ()=>{};
			StoreManager._Purchase += (string productKey)=>
			{
				Purchase(manager.GetIdentifier(productKey));
			};
			// Fulfillment needs only the receipt id, so the product key is ignored.
			StoreManager._NotifyFulfill += (productKey, receipt)=>
			{
				NotifyFulfillment(receipt);
			};
			// setup runs before the user-data and purchase-update queries that follow.
			iap.CallStatic("setup", AndroidHelper.activity, name);
			GetUserData();
			GetPurchaseUpdates(false);
			StoreFetchProductsTransaction.onStart += PJUtils.ShowProgressHUD;
			StoreFetchProductsTransaction.onEnd += PJUtils.HideProgressHUD;
		}

		void OnApplicationPause(bool pause)
		{
			// Queries are repeated only when the app resumes and no purchase or restore is in
			// flight.
			if(!pause && !StoreManager.Instance.IsPurchasing())
			{
				GetUserData();
				GetPurchaseUpdates(false);
			}
		}

		public static void GetUserData()
		{
			ps.CallStatic<AndroidJavaObject>("getUserData");
		}

		public static void GetPurchaseUpdates(bool reset)
		{
			ps.CallStatic<AndroidJavaObject>("getPurchaseUpdates", reset);
		}

		public static void NotifyFulfillment(string receiptId)
		{
			iap.CallStatic("notifyFulfillment", receiptId, "FULFILLED");
		}

		public static void Purchase(string identifier)
		{
			ps.CallStatic<AndroidJavaObject>("purchase", identifier);
		}
		
		public static void FetchProducts(string[] identifiers)
		{
			// The identifiers are sent as one JSON array string.
			iap.CallStatic("fetchProducts", Json.Serialize(identifiers));
		}

		// Called from plugins
		void Amazon_OnUserDataFetched()
		{
			available = true;
		}
		
		void Amazon_OnUserDataFetchedError()
		{
			available = false;
		}

		void Amazon_OnProductsFetched(string json)
		{
			if(string.IsNullOrEmpty(json))
			{
				// An empty payload passes null, and OnProductsFetched returns at once.
				manager.OnProductsFetched(null);
				return;
			}
			
			var dict = json.DeserializeDictionaryFromJson<string>(SerializeUtils.JsonToObject<string>);
			var productMaps = new Dictionary<string, string>();
			foreach(var pair in dict)
			{
				// Prices are re-keyed from identifier to product key, so {"g1":"0.99"} becomes
				// "gold" → "0.99". An identifier that is not in the config throws.
				productMaps[manager.GetProductKey(pair.Key)] = pair.Value;
			}
			
			manager.OnProductsFetched(productMaps);
		}
		
		void Amazon_OnProductFetchedError(string error)
		{
			manager.OnProductsFetchedError(error);
		}
		
		void Amazon_OnPurchased(string jsonString)
		{
			var receipt = jsonString.DeserializeObjectFromJson<AmazonReceipt>(AmazonReceipt.FromDict);
			if(!receipt.isCanceled)
			{
				manager.OnPurchasedWithReceipt(manager.GetProductKey(receipt.identifier), receipt.receiptId);
			}
			else
			{
				manager.OnPurchaseCanceled(manager.GetProductKey(receipt.identifier), receipt.receiptId);
			}
		}
		
		void Amazon_OnPurchasedError()
		{
			// Amazon reports no error text, so null is passed on.
			manager.OnPurchasedError(null);
		}
		
		void Amazon_OnPurchaseUpdate(string jsonString)
		{
			var update = jsonString.DeserializeObjectFromJson<AmazonPurchaseUpdate>(AmazonPurchaseUpdate.FromDict);

			// With no receipts, the method returns before checking hasMore.
			if(update.receipts == null) return;
			foreach(var receipt in update.receipts)
			{
				if(!receipt.isCanceled)
				{
					manager.OnPurchasedWithReceipt(manager.GetProductKey(receipt.identifier), receipt.receiptId);
				}
				else
				{
					manager.OnPurchaseCanceled(manager.GetProductKey(receipt.identifier), receipt.receiptId);
				}
			}
			
			// While hasMore is true, the next page is requested, and its result comes back here.
			if(update.hasMore)
			{
				GetPurchaseUpdates(false);
			}
		}
	}

	public class AmazonReceipt
	{
		public string identifier;
		public string receiptId;
		public bool isCanceled;
		
		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string, object>;
			if(dict == null) return null;
			var this_ = new AmazonReceipt();
			// All three keys are required, and a missing one throws KeyNotFoundException.
			this_.identifier = (string)dict["identifier"];
			this_.receiptId = (string)dict["receiptId"];
			this_.isCanceled = (bool)dict["isCanceled"];
			return this_;
		}
	}
	
	public class AmazonPurchaseUpdate
	{
		public bool hasMore;
		public List<AmazonReceipt> receipts;
		
		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string, object>;
			if(dict == null) return null;
			var this_ = new AmazonPurchaseUpdate();
			this_.receipts = (dict["receipts"] as IList).DeserializeArray<AmazonReceipt>(AmazonReceipt.FromDict);
			// hasMore is read with the indexer, so it must be present.
			this_.hasMore = (bool)dict["hasMore"];
			return this_;
		}
	}
}
