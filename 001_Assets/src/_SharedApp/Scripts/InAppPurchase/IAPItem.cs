/// <summary>
/// Holds one store product's SKU, text, price string and quantity.
/// </summary>
public class IAPItem
{
	public string SKU;
	public string Title;
	public string Description;
	public string Price;
	public int Quantity;
}
