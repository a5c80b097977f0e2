/// <summary>
/// Two ways of applying noise, additive or multiplicative, coded 0 and 1.
/// </summary>
public enum ENoiseApplication
{
    Additive = 0,
    Multiplicative = 1
}
