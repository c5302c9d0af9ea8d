/// <summary>
/// Base for enum-like classes that hold an integer value and a name. Equality and the hash use only
/// the value, so instances of different subclasses with equal values compare equal. ToString
/// returns the name, and the implicit int conversion returns the value.
/// </summary>
public abstract class TypeSafeEnum
{
    private readonly int _value;
    private readonly string _name;

    protected TypeSafeEnum(int value, string name)
    {
        _value = value;
        _name = name;
    }

    public int Value
    {
        get { return _value; }
    }

    public string Name
    {
        get { return _name; }
    }

    public override string ToString()
    {
        return Name;
    }

    public override int GetHashCode()
    {
        return Value.GetHashCode();
    }

    public override bool Equals(System.Object obj)
    {
        var typeSafeEnum = obj as TypeSafeEnum;

        if (ReferenceEquals(typeSafeEnum, null))
        {
            return false;
        }

        bool result = Value == typeSafeEnum.Value;
        return result;
    }

    public static implicit operator int(TypeSafeEnum nameValue)
    {
        return nameValue.Value;
    }
}
