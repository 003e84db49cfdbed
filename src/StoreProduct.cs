/*
 * Plain product record, built by one of three factory overloads. The first reads a Google SKU and
 * splits its price string into a number part and a trailing symbol. The second fills fixed literal
 * fields. The third copies StoreItemProperties, using its iosStoreId as the identifier. All three
 * mark the product valid.
 */
using UnityEngine;

public class StoreProduct
{
	public string productIdentifier {get; set;}
	public string title {get; set;}
	public string description {get; set;}
	
	public string price {get; set;}
	public string currencySymbol {get; set;}
	public string currencyCode {get; set;}
	public string formattedPrice {get; set;}
	
	public bool IsValid {get; set;}
	
	public int amount {get; set;}
	
	// Construct internal product based on Google data.
	public static StoreProduct CreateProduct(GoogleSkuInfo inProduct)
	{
		StoreProduct product = new StoreProduct();
		product.productIdentifier = inProduct.productId;
		product.title = inProduct.title;
		product.description = inProduct.description;
		// Utils returns -1 when the description has fewer than two spaces, and 0 when the word
		// between them is not a number.
		product.amount = Utils.ExtractItemAmountFromProductDescription(inProduct.description);
		product.price = inProduct.price;
		// The last character of the price is taken as the symbol, and anything other than "$"
		// becomes a space. For "1.99$" the symbol is "$" and formattedPrice below is "1.99". An
		// empty price makes Substring throw ArgumentOutOfRangeException.
		product.currencySymbol = inProduct.price.Substring(inProduct.price.Length - 1);
		if (product.currencySymbol != "$")
		{
			product.currencySymbol = " ";
		}
		product.currencyCode = string.Empty;
		product.formattedPrice = inProduct.price.Substring(0, inProduct.price.Length - 1);
		
	
		product.IsValid = true;
		Debug.Log("Product created: " + inProduct.productId);
		Debug.Log(string.Format("Product INFO: \nTitle: {0} \nDescription: {1} \nPrice: {2} ]nID: {3}",
								inProduct.title, inProduct.description, inProduct.price, inProduct.productId));
		return product;
	}

	public static StoreProduct CreateProduct()
	{
		StoreProduct product = new StoreProduct();
		product.productIdentifier = "ID";
		product.title = "TITLE";
		product.description = "DESC";
		product.price = "PRICE";
		
		product.currencySymbol = "$";
		product.currencyCode = "USD";
		product.formattedPrice = "NONE";
		
		product.IsValid = true;
		
		Debug.Log("Product created" + product.productIdentifier);
		return product;
	}
	
	public static StoreProduct CreateProduct(StoreItemProperties properties)
	{
		StoreProduct product = new StoreProduct();
		product.productIdentifier = properties.iosStoreId;
		product.title = properties.title;
		product.description = properties.description;
		// Price is whatever ToString gives for properties.price; currency fields are fixed to
		// dollars.
		product.price = properties.price.ToString();
		
		product.currencySymbol = "$";
		product.currencyCode = "USD";
		product.formattedPrice = "NONE";
		
		product.IsValid = true;
		
		Debug.Log("Product created" + product.productIdentifier);
		return product;
	}
}
