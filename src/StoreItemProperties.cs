/// <summary>
/// A store item as described locally, for StoreProduct.CreateProduct.
/// </summary>
public class StoreItemProperties
{
	public string iosStoreId;
	public string title;
	public string description;
	public float price;
}
