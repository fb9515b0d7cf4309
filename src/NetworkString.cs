/// <summary>
/// A string carried by a NetworkVariable; converts to and from string, and the default is "".
/// </summary>
public struct NetworkString
{
    private string info;

    public override string ToString()
    {
        return info ?? "";
    }

    public static implicit operator string(NetworkString s)
    {
        return s.ToString();
    }

    public static implicit operator NetworkString(string s)
    {
        return new NetworkString { info = s };
    }

    // Two of them compare by their text
    public static bool operator ==(NetworkString a, NetworkString b)
    {
        return a.ToString() == b.ToString();
    }

    public static bool operator !=(NetworkString a, NetworkString b)
    {
        return a.ToString() != b.ToString();
    }

    public override bool Equals(object obj)
    {
        return obj is NetworkString other && this == other;
    }

    public override int GetHashCode()
    {
        return ToString().GetHashCode();
    }
}
