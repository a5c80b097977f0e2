/// <summary>
/// Three cell-noise return options, with explicit integer values starting at zero.
/// </summary>
public enum ECellReturnType
{
    Tile = 0,
    Distance1 = 1,
    Distance2 = 2
}
