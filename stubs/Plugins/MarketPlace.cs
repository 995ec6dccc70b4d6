// Stand-in for the app-store billing plug-in: a small catalogue; purchases go unpaid unless a test approves them.
using System.Collections;

static public class MarketPlace {

	public class Product {
		public string id;
		public string price;
		public float productValue;
	}

	// Stand-in only: a test sets it to make purchases succeed.
	static public bool approvePurchases = false;

	static bool last_ok = false;

	static Product[] catalogue = {
		new Product() { id = "coins_pack_1", price = "$0.99", productValue = 0.99f },
		new Product() { id = "coins_pack_2", price = "$1.99", productValue = 1.99f },
		new Product() { id = "coins_pack_3", price = "$4.99", productValue = 4.99f },
		new Product() { id = "coins_pack_4", price = "$9.99", productValue = 9.99f },
	};

	static public Product GetProductByID(string id) {
		foreach (Product p in catalogue) if (p.id == id) return p;
		return null;
	}

	static public IEnumerator PurchaseProduct(string id, int quantity) {
		last_ok = false;
		yield return null;
		last_ok = approvePurchases && GetProductByID(id) != null;
	}

	static public bool IsOKTransaction() {
		return last_ok;
	}
}
