// Stand-in for the OpenIAB billing plug-in: a purchase record.
namespace OnePF
{
	/// <summary>
	/// A bought product. Only the stand-in's billing service makes these, and it makes them only
	/// for what a test has put in it.
	/// </summary>
	public class Purchase
	{
		public string Sku { get; private set; }

		public static Purchase CreateFromSku(string sku)
		{
			Purchase purchase = new Purchase();
			purchase.Sku = sku;
			return purchase;
		}

		public override string ToString()
		{
			return "Purchase(" + Sku + ")";
		}
	}
}
