/// <summary>
/// Names four noise kinds, Perlin, Simplex, cell and sine, numbered 0 to 3.
/// </summary>
public enum ENoiseType
{
    Perlin = 0,
    Simplex = 1,
    Cell = 2,
    Sin = 3
}
