/*
 * Abstract base for noise computers. It holds the current settings container, an optional material
 * receiver, the CPU result array and two mode flags, and leaves computing, updating and disposal
 * to subclasses.
 */
using Unity.Mathematics;
using Unity.Jobs;
using UnityEngine;
using static ProcessNoiseData;

public abstract class ComputeNoiseBase
{
    protected NoiseDataContainer _noiseDataContainer;
    protected float[] _result;
    protected NoiseToMaterial _noiseReceiver;
    public bool Optimized
    {
        get;
        set;
    }
    public bool ComputeParallel
    {
        get;
        set;
    }

    public abstract void Compute();
    public abstract void OnNoiseUpdate(NoiseDataContainer ndc);
    public abstract void Dispose();

    public ComputeNoiseBase(NoiseDataContainer ndc, bool optimized)
    {
        Optimized = optimized;
        _noiseDataContainer = ndc;
    }

    public ComputeNoiseBase(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized)
    {
        _noiseDataContainer = ndc;
        _noiseReceiver = ntm;
        Optimized = optimized;
    }

    public virtual float[] GetResult() => _result;

    /// <summary>
    /// Returns true only when it allocates, that is when no array exists or the dimensions or
    /// resolution differ from the stored container. Dimensions 1, 2 and above 2 give x, x*y and
    /// x*y*z elements, e.g. 2 with (64, 32, 8) gives 2048. A dimension of 0 matches no case, leaves
    /// _result as it was and still returns true.
    /// </summary>
    protected bool UpdateResultsArray(NoiseDataContainer ndc)
    {
        if (_result != null && _noiseDataContainer.Data.Dimensions == ndc.Data.Dimensions &&
            _noiseDataContainer.Data.Resolution.Equals(ndc.Data.Resolution))
            return false;


        uint3 resolution = ndc.Data.Resolution;
        uint dimensions = ndc.Data.Dimensions;
        switch (dimensions)
        {
            case 1:
                _result = new float[resolution.x];
                break;
            case 2:
                _result = new float[resolution.x * resolution.y];
                break;
            case > 2:
                _result = new float[resolution.x * resolution.y * resolution.z];
                break;
        }

        return true;
    }
}
