public enum BuildingType
{
    Production,
    Infantry,
    Vehicle,
    Air,
    Naval
}
