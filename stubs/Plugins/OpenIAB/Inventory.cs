// Stand-in for the OpenIAB billing plug-in: the answer to an inventory query.
using System.Collections.Generic;

namespace OnePF
{
	/// <summary>
	/// The store's listings and the user's purchases for the products asked about.
	/// </summary>
	public class Inventory
	{
		private Dictionary<string, SkuDetails> mSkuMap = new Dictionary<string, SkuDetails>();
		private Dictionary<string, Purchase> mPurchaseMap = new Dictionary<string, Purchase>();

		internal Inventory(IEnumerable<SkuDetails> details, IEnumerable<Purchase> purchases)
		{
			foreach (SkuDetails skuDetails in details)
			{
				mSkuMap[skuDetails.Sku] = skuDetails;
			}
			foreach (Purchase purchase in purchases)
			{
				mPurchaseMap[purchase.Sku] = purchase;
			}
		}

		/// <summary>
		/// null when the store does not list the product.
		/// </summary>
		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails skuDetails;
			mSkuMap.TryGetValue(sku, out skuDetails);
			return skuDetails;
		}

		public bool HasPurchase(string sku)
		{
			return mPurchaseMap.ContainsKey(sku);
		}
	}
}
