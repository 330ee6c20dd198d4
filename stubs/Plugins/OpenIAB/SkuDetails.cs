// Stand-in for the OpenIAB billing plug-in: a product's store listing.
namespace OnePF
{
	/// <summary>
	/// A product as the store lists it: its price as shown and the currency.
	/// </summary>
	public class SkuDetails
	{
		public string Sku { get; private set; }
		public string Price { get; private set; }
		public string CurrencyCode { get; private set; }

		public SkuDetails(string sku, string price, string currencyCode)
		{
			Sku = sku;
			Price = price;
			CurrencyCode = currencyCode;
		}
	}
}
