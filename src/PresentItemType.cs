/// <summary>
/// A gift: which item and how many.
/// </summary>
public class PresentItemType
{
    private ITEM_TYPE _itemType;
    private int _amount;

    public PresentItemType(ITEM_TYPE itemType, int amount)
    {
        _itemType = itemType;
        _amount = amount;
    }

    public ITEM_TYPE GetItemType()
    {
        return _itemType;
    }

    public int GetAmount()
    {
        return _amount;
    }
}
