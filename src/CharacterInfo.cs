/// <summary>
/// One character from NEKO_INFO/Neko_Char_Data_*: what it makes in a character slot, how much,
/// and how many hours that takes.
/// </summary>
public class CharacterInfo
{
    private int _index;
    private string _name;
    private bool _isKind;
    private ITEM_TYPE _itemType;
    private int _itemValue;
    private int _grade;
    private int _bonus;
    private string _info;

    /// <summary>
    /// grade is the making time in hours.
    /// </summary>
    public CharacterInfo(int index, string name, bool isKind, ITEM_TYPE itemType, int itemValue, int grade, int bonus, string info)
    {
        _index = index;
        _name = name;
        _isKind = isKind;
        _itemType = itemType;
        _itemValue = itemValue;
        _grade = grade;
        _bonus = bonus;
        _info = info;
    }

    public int GetCharacterIndex()
    {
        return _index;
    }

    public string GetName()
    {
        return _name;
    }

    public ITEM_TYPE GetItemType()
    {
        return _itemType;
    }

    public int GetAmount()
    {
        return _itemValue;
    }

    public int GetTime()
    {
        return _grade;
    }

    public string GetSubscript()
    {
        return _info;
    }

    /// <summary>
    /// The stage at which the character's box opens: character 1 at stage 5, character n from 2 on
    /// at stage 15 * (n - 1). Character 0 is not found on the map and gives 0.
    /// </summary>
    public int GetStage()
    {
        if (_index < 2)
            return _index * 5;
        return 15 * (_index - 1);
    }
}
