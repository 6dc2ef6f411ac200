/*
 * Runs one product-price fetch as a temporary GameObject with a ten-second limit. NewTransaction
 * checks that payments are allowed, then creates the object under StoreManager and attaches the
 * caller's handlers. Start subscribes to StoreManager's fetch events, starts the timer and
 * requests the fetch. Whichever of success, error or timeout comes first starts EndTransaction,
 * which stops the timer, unsubscribes, reports the result and destroys the object. The static
 * onStart and onEnd hooks bracket the whole run.
 */
using UnityEngine;
using System.Collections;

namespace Lanroro
{
	public class StoreFetchProductsTransaction : MonoBehaviour
	{
		private System.Action onSuccess;
		private System.Action<string> onFail;

		public static System.Action onStart;
		public static System.Action onEnd;

		private bool success;
		private string error;
		private bool timeout;

		public static void NewTransaction(System.Action successHandler, System.Action<string> errorHandler)
		{
			// When payments are not allowed, the user sees a message, the error handler is called,
			// and no transaction object is made.
			if(!StoreManager.Instance.CanMakePayments())
			{
				PJUtils.ShowMessage(LocalizationManager.Localize("In-App Purchasing disabled"), 
              	                LocalizationManager.Localize("Check your settings and try again later"),
              	                LocalizationManager.Localize("Cancel"));
				
				if(errorHandler != null)
				{
					errorHandler(LocalizationManager.Localize("In-App Purchasing disabled"));
				}
				
				return;
			}
			
			var go = new GameObject("FetchTransaction");
			go.transform.parent = StoreManager.Instance.transform;

			// Handlers are attached right after AddComponent, before Unity calls Start, so they
			// are in place before any result arrives.
			var transaction = go.AddComponent<StoreFetchProductsTransaction>();
			if(successHandler != null) transaction.onSuccess += successHandler;
			if(errorHandler != null) transaction.onFail += errorHandler;
		}

		void Start()
		{
			if(onStart != null) onStart();

			StoreManager.onProductsFetched += OnProductsFetched;
			StoreManager.onProductsFetchedError += OnProductsFetchedError;
			// The timer is started by name so that StopCoroutine("Timeout") in EndTransaction can
			// cancel it.
			StartCoroutine("Timeout");
			// If the store is busy, FetchProducts returns false without raising an event, and only
			// the timeout ends the transaction.
			StoreManager.Instance.FetchProducts();
		}

		IEnumerator EndTransaction()
		{
			StopCoroutine("Timeout");
			// The result is reported 0.3 seconds after EndTransaction starts.
			yield return new WaitForSeconds(0.3f);

			if(onEnd != null) onEnd();
			StoreManager.onProductsFetched -= OnProductsFetched;
			StoreManager.onProductsFetchedError -= OnProductsFetchedError;
			
			if(success)
			{
				if(onSuccess != null) onSuccess();
			}
			else
			{
				if(onFail != null) onFail(error);

				PJUtils.ShowMessage(LocalizationManager.Localize("Products Request Failed"), 
	              error,
	              LocalizationManager.Localize("Cancel"));
			}
			
			Destroy(gameObject);
		}

		void OnProductsFetched()
		{
			// Once the timeout has fired, late results are ignored so the timeout error stands.
			if(timeout) return;

			success = true;
			StartCoroutine("EndTransaction");
		}

		void OnProductsFetchedError(string error)
		{
			if(timeout) return;
			
			success = false;
			this.error = error;
			StartCoroutine("EndTransaction");
		}

		IEnumerator Timeout()
		{
			yield return new WaitForSeconds(10.0f);
			
			success = false;
			error = LocalizationManager.Localize("Connection timeout.");
			timeout = true;
			StartCoroutine("EndTransaction");
		}
	}
}
