/// <summary>
/// Basic interface that every noise type will get data from
/// </summary>
public interface INoiseGetter
{
    /// <summary>
    /// Takes the settings by value, so changes inside are not seen by the caller.
    /// </summary>
    void GetNoise(NoiseData noiseData);
}
