/// <summary>
/// Two kinds of thing a production makes: a building or a unit.
/// </summary>
public enum ProductionType
{
    Building,
    Unit
}
