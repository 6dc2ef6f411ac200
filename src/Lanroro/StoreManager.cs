/*
 * Central in-app purchase state. On Awake it reads the store config, maps product identifiers back
 * to product keys, adds the configured plugin component and opens the store.bin counter file.
 * Requests such as fetch, purchase and restore pass through static delegate slots that the plugin
 * fills. The plugin then reports results by calling the On* methods, which update counters and
 * flags and raise the static events. The fetching, buying and restoring flags make these requests
 * mutually exclusive: each is refused while IsBusying is true.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace Lanroro
{
	public class StoreManager : SingletonAuto<StoreManager>
	{
		public static class Type
		{
			public const int CONSUMABLE = 0;
		}

		/// <summary>
		/// Slots filled by the plugin's Awake. CanMakePayments and CanRestore call theirs without a
		/// null check.
		/// </summary>
		public static System.Func<bool> _CanMakePayments;
		public static System.Action<string[]> _FetchProducts;
		public static System.Action<string> _Purchase;
		public static System.Action _RestorePurchases;
		public static System.Func<bool> _CanRestore;
		public static System.Action<string,string> _NotifyFulfill;

		public static event System.Action onProductsFetched;
		public static event System.Action<string> onProductsFetchedError;
		public static event System.Action<string,string> onPurchased;
		public static event System.Action<string,string> onPurchaseCanceled;
		public static event System.Action<string,string> onPurchasedError;
		public static event System.Action onRestored;
		public static event System.Action<string> onRestoredError;
		/// <summary>
		/// One dictionary holds three kinds of entries: non-consumables keyed by product key with
		/// count 1, consumables keyed by product name with a running count, and "receipt:"+id
		/// entries holding the credited weight.
		/// </summary>
		public static SecurityFile<Dictionary<string, int>> storeFile;

		private static bool restoring = false;
		private static bool buying = false;
		private static bool fetching = false;

		/// <summary>
		/// Used by the callbacks that arrive without a product key, such as OnPurchased() and
		/// OnPurchasedError.
		/// </summary>
		public static string purchasingProduct;
		/// <summary>
		/// Prices reported by the plugin, keyed by product key. The presence of a key is what
		/// IsProductReady checks.
		/// </summary>
		public static Dictionary<string, string> productPrices = new Dictionary<string, string>();
		/// <summary>
		/// Maps a product identifier to its product key. For a config entry "gold" with id "g1", it
		/// holds "g1" → "gold". If two products share an id, the later one wins.
		/// </summary>
		private Dictionary<string,string> productKeyMaps = new Dictionary<string,string>(); 
		public bool useKeychainInIOS = false;
		public bool useDefaultStorage = true;
		public static StoreConfig config;

		void Awake()
		{
			BootStrapper.boots++;
			config = ConfigManager.Instance.ReadConfig<StoreConfig>(new ConfigDesc
			{ 
				name = "store_1.0",
				readFormPersist = true,
				readFromRemote = true,
				readFromStreaming = true
			}, StoreConfig.FromDict);

			if(config == null || config.plugin == null)
			{
				Debug.LogError("Can not parse store config!");
				Application.Quit();
				return;
			}

			foreach(var pair in config.products)
			{
				productKeyMaps[pair.Value.id] = pair.Key;
			}
			
			System.Type plugin = System.Type.GetType(config.plugin);
			if (plugin == null)
			{
				BootStrapper.boots--;
				return;
			}

			gameObject.AddComponent(plugin);

			// storeFile is created only with default storage. The counter and receipt methods read
			// it directly.
			if(useDefaultStorage)
			{
				storeFile = new SecurityFile<Dictionary<string, int>>
				(
				"store.bin",
				(obj)=>
				{					
					// The save path passes the dictionary through unchanged. The load path
					// converts each value back to int with JsonToInt.
					return obj;
				},
				(obj) =>
				{
					return (obj as IDictionary).DeserializeDictionary<int>(SerializeUtils.JsonToInt);
				}
				);
			}

			BootStrapper.boots--;
		}

		public bool CanMakePayments()
		{
			return _CanMakePayments();
		}
		
		public bool IsStoreDisabled()
		{
			return config.disabled;
		}

		public bool IsProductReady(string productKey)
		{
			return productPrices.ContainsKey(productKey);
		}

		public bool IsPurchasing()
		{
			return restoring || buying;
		}
		
		public bool IsFetching()
		{
			return fetching;
		}
		
		public bool IsBusying()
		{
			return IsPurchasing() || IsFetching();
		}

		/// <summary>
		/// A positive stored count or a free config flag counts as purchased. The config lookup
		/// throws for a key that is not in the table.
		/// </summary>
		public bool IsPurchased(string productKey)
		{
			int count = 0;
			storeFile.content.TryGetValue(productKey, out count);
			if(count > 0)
			{
				return true;
			}

			var product = GetConfigProduct(productKey);
			if(product.free)
			{
				return true;
			}
			
			return false;
		}

		public Dictionary<string, Product> GetConfigProducts()
		{
			return config.products;
		}

		public Product GetConfigProduct(string productKey)
		{
			return config.products[productKey];
		}

		public string GetProductRealPrice(string productKey)
		{
			if(productPrices.ContainsKey(productKey))
			{
				return productPrices[productKey];
			}

			return config.products[productKey].price;
		}

		public bool FetchProducts()
		{
			return FetchProducts(config.products.Keys.ToArray());
		}

		public string GetIdentifier(string productKey)
		{
			var o = GetConfigProduct(productKey);
			if(o == null)
			{
				return productKey;
			}
			
			// Falls back to the product key itself when no id is configured.
			if(string.IsNullOrEmpty(o.id))
			{
				return productKey;
			}

			return o.id;
		}
		
		public string GetProductKey(string identifier)
		{
			return productKeyMaps[identifier];
		}

		public Product GetProductFromIdentifier(string identifier)
		{
			return config.products[GetProductKey(identifier)];
		}

		/// <summary>
		/// Returns false without calling the plugin when payments are not allowed or another
		/// request is in progress. Otherwise it sets fetching until OnProductsFetched or
		/// OnProductsFetchedError clears it.
		/// </summary>
		public bool FetchProducts(string[] products)
		{
			if(!CanMakePayments()) return false;
			if(IsBusying()) return false;
			
			fetching = true;
			
			_FetchProducts(products);

			return true;
		}

		public bool Purchase(string productKey)
		{
			if(!CanMakePayments()) return false;
			if(IsBusying()) return false;

			// buying stays true until OnPurchasedWithReceipt or OnPurchasedError clears it.
			buying = true;
			purchasingProduct = productKey;
			_Purchase(productKey);

			return true;
		}

		public bool RestorePurchases()
		{
			if(!CanMakePayments()) return false;
			if(IsBusying()) return false;
			
			restoring = true;
			_RestorePurchases();

			return true;
		}

		public void ClearPurchases()
		{
			storeFile.content.Clear();
			storeFile.Save();
		}

		public bool CanRestore()
		{
			return _CanRestore();
		}

		public int GetProductCount(string identifier)
		{
			int count;
			if(storeFile.content.TryGetValue(identifier, out count))
			{
				return count;
			}

			return 0;
		}

		public bool ConsumeProduct(string identifier, int count)
		{
			// A count of 0 succeeds without touching or saving the file.
			if(count == 0)
			{
				return true;
			}

			// For example, with a stock of 5, consuming 3 leaves 2 and saves. Consuming 6 returns
			// false and leaves the stock at 5.
			if(CanConsumeProduct(identifier, count))
			{
				storeFile.content[identifier] -= count;
				storeFile.Save();
				return true;
			}

			return false;
		}

		public bool CanConsumeProduct(string identifier, int count)
		{
			if(count == 0)
			{
				return true;
			}

			int pocketCount = GetProductCount(identifier);

			if(pocketCount < count) return false;

			return true;
		}

		public void BonuseProduct(string identifier, int count, string receipt)
		{
			// A missing counter is created at 0 so that += has an entry to add to.
			if(!storeFile.content.ContainsKey(identifier))
			{
				storeFile.content[identifier] = 0;
			}

			storeFile.content[identifier] += count;
			storeFile.Save();
		}

		// Called from plugins
		public void OnRestorDone()
		{
			restoring = false;
			
			if(onRestored != null)
			{
				onRestored();
			}
		}
		
		public void OnRestoredError(string error)
		{
			restoring = false;
			
			if(onRestoredError != null)
			{
				onRestoredError(error);
			}
		}
		
		public string GetReceiptKey(string receipt)
		{
			// The prefix keeps receipt entries apart from product counters in the shared file.
			return "receipt:" + receipt;
		}
		
		public bool IsReceiptAvailable(string receipt)
		{
			// A null or empty receipt is always treated as unused, so receipt-less purchases are
			// always credited.
			if(string.IsNullOrEmpty(receipt)) return true;
			
			return !storeFile.content.ContainsKey(GetReceiptKey(receipt));
		}
		
		public void MarkReceipt(string receipt, int weight)
		{
			if(string.IsNullOrEmpty(receipt)) return;
			
			// The change is not saved here. OnPurchasedWithReceipt saves afterwards.
			storeFile.content[GetReceiptKey(receipt)] = weight;
		}
		
		// Called from plugins
		public void OnPurchased()
		{
			OnPurchasedWithReceipt(purchasingProduct, null);
		}

		public void OnPurchased(string productKey)
		{
			OnPurchasedWithReceipt(productKey, null);
		}

		public void OnPurchasedWithReceipt(string receipt)
		{
			OnPurchasedWithReceipt(purchasingProduct, receipt);
		}

		/// <summary>
		/// For a consumable "gold" with count 100 and receipt "r1", the gold counter rises by 100
		/// and "receipt:r1" becomes 100. A repeat of "r1" credits nothing, but onPurchased still
		/// fires and buying is cleared.
		/// </summary>
		public void OnPurchasedWithReceipt(string productKey, string receipt)
		{
			if(useDefaultStorage)
			{
				var productConfig = GetConfigProduct(productKey);
				if(productConfig != null && IsReceiptAvailable(receipt))
				{
					if(productConfig.type == Product.Type.Consumable)
					{
						BonuseProduct(productConfig.name, productConfig.count, receipt);
						MarkReceipt(receipt, productConfig.count);
					}
					else
					{
						BonuseProduct(productKey, 1, receipt);
						MarkReceipt(receipt, productConfig.count);
					}
					
					storeFile.Save();
				}
			}
			
			if(onPurchased != null)
			{
				onPurchased(productKey, receipt);
			}
			
			buying = false;
		}

		public void OnPurchaseCanceled(string productKey, string receipt)
		{
			if(useDefaultStorage)
			{
				string key = GetReceiptKey(receipt);
				var productConfig = GetConfigProduct(productKey);
				int weight = 0;
				// The receipt's recorded weight is taken back from the product's counter by name.
				// If the stock is below the weight, ConsumeProduct returns false and leaves it
				// unchanged, but the receipt entry is still removed.
				if(productConfig != null && storeFile.content.TryGetValue(key, out weight))
				{
					ConsumeProduct(productConfig.name, weight);
					
					storeFile.content.Remove(key);
					storeFile.Save();
				}
			}
			
			if(onPurchaseCanceled != null)
			{
				onPurchaseCanceled(productKey, receipt);
			}
		}

		public void OnPurchasedError(string error)
		{
			Debug.Log("OnPurchaseFail");

			if(onPurchasedError != null)
			{
				onPurchasedError(purchasingProduct, error);
			}
			
			buying = false;
		}
		
		public void OnProductsFetched(Dictionary<string, string> prices)
		{
			if(prices == null) return;
			// New prices overwrite matching keys and leave earlier entries in place.
			foreach (KeyValuePair<string, string> entry in prices)
			{
				Debug.Log(entry.Key + " " + entry.Value);
				productPrices[entry.Key] = entry.Value;
			}
			
			fetching = false;
			
			if(onProductsFetched != null)
			{
				onProductsFetched();
			}
		}

		public void OnProductsFetchedError(string error)
		{
			fetching = false;

			if(onProductsFetchedError != null)
			{
				onProductsFetchedError(error);
			}
		}
	}
}
