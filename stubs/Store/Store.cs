// Stand-in for the app store's billing service under BravoShop (the stores and the network are not here):
// it lists no product, every purchase comes back unpaid and a restore finds nothing; only a test's own
// call may list a product or approve one purchase. Answers come on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Billing
{
	public class StoreProduct
	{
		public string productId;
		public string priceText;
		public string currencyCode;
	}

	public class Store : MonoBehaviour
	{
		public delegate void ProductsAnswer(StoreProduct[] _products);
		public delegate void PurchaseAnswer(bool _paid, string _receipt, string _signature);
		public delegate void RestoreAnswer(string[] _productIds);

		private static Store instance;

		private readonly Dictionary<string, StoreProduct> products = new Dictionary<string, StoreProduct>();
		private string approvedProductId;

		// The products of these ids that the store lists, with their price text and currency.
		public static void QueryProducts(string[] _productIds, ProductsAnswer _answer)
		{
			List<StoreProduct> found = new List<StoreProduct>();
			foreach (string id in _productIds)
			{
				StoreProduct product;
				if (id != null && Get().products.TryGetValue(id, out product))
				{
					found.Add(product);
				}
			}
			EngineLoop.NextFrame(() => _answer(found.ToArray()));
		}

		public static void Purchase(string _productId, PurchaseAnswer _answer)
		{
			bool paid = _productId != null && _productId == Get().approvedProductId;
			if (paid)
			{
				instance.approvedProductId = null;
			}
			EngineLoop.NextFrame(() => _answer(paid, paid ? "receipt:" + _productId : null, paid ? "signature:" + _productId : null));
		}

		public static void Restore(RestoreAnswer _answer)
		{
			EngineLoop.NextFrame(() => _answer(new string[0]));
		}

		// ---- the stand-in's own setters, for tests (not the service's API); gone with EngineLoop.Reset ----

		public static void ListProduct(string _productId, string _priceText, string _currencyCode)
		{
			Get().products[_productId] = new StoreProduct { productId = _productId, priceText = _priceText, currencyCode = _currencyCode };
		}

		// The next purchase of this product is paid.
		public static void ApproveNextPurchase(string _productId)
		{
			Get().approvedProductId = _productId;
		}

		private static Store Get()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("Store");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Store>();
			}
			return instance;
		}
	}
}
