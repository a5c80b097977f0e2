/*
 * Fills a managed float array with CPU noise, one value per result index, by calling a static
 * per-index routine with the shared noise settings and one combined filter array. OnNoiseUpdate
 * must run before Compute, and the constructors call it, because it scales the settings, sizes the
 * result array and builds the filter array that Compute reads. Compute then passes the filled
 * array to the receiver, if one is set. The Burst subclass keeps this setup and swaps only the
 * per-index routine.
 */
using System.Threading.Tasks;
using System.Linq;
using Unity.Mathematics;

public class ComputeCPUNoiseData : ComputeNoiseBase
{
    /// <summary>
    /// Holds DWFilters followed by NoiseFilters as one array, rebuilt on each settings update;
    /// Compute passes the whole array for every index.
    /// </summary>
    protected NoiseFilterS[] _noiseFilters;
    
    public bool UseUnityNoise;

    public ComputeCPUNoiseData(NoiseDataContainer ndc, bool optimized = true) : base(ndc, optimized)
    {
        OnNoiseUpdate(ndc);
    }
    
    public ComputeCPUNoiseData(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base(ndc, ntm, optimized)
    {
        OnNoiseUpdate(ndc);
    }
    
    public override void Compute()
    {
        // Each iteration writes only its own slot of _result, so the parallel loop needs no
        // locking.
        if (ComputeParallel) Parallel.For(0, _result.Length, i => { _result[i] = ProcessNoiseData.processNoiseData((uint)i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise); });
        else
        {
            for (uint i = 0; i < _result.Length; i++)
            {
                _result[i] = ProcessNoiseData.processNoiseData(i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise);
            }
        }
        _noiseReceiver?.UpdateResultBuffer(_result);
    }
    
    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // Multiplies x, y and z of Scale by the resolution and leaves w as is: Resolution (64, 64,
        // 1) with Scale (2, 2, 2, 2) gives (128, 128, 2, 2). The product is written back into
        // ndc.Data, which the receiver is later given.
        ndc.Data.Scale *= new float4(ndc.Data.Resolution, 1);
        
        UpdateResultsArray(ndc);
        _noiseDataContainer = ndc;
        
        _noiseFilters = ndc.DWFilters.Concat(ndc.NoiseFilters).ToArray();
        
        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }

    public override void Dispose() {}
}


public class ComputeCPUNoiseDataBurst : ComputeCPUNoiseData
{
    public ComputeCPUNoiseDataBurst(NoiseDataContainer ndc, bool optimized = true) : base(ndc, optimized) {}
    public ComputeCPUNoiseDataBurst(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base(ndc, ntm, optimized) {}
    
    public override void Compute()
    {
        if (ComputeParallel) Parallel.For(0, _result.Length, i => { _result[i] = ProcessNoiseDataBurst.processNoiseData((uint)i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise); });
        else
        {
            for (uint i = 0; i < _result.Length; i++)
            {
                _result[i] = ProcessNoiseDataBurst.processNoiseData(i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise);
            }
        }
        _noiseReceiver?.UpdateResultBuffer(_result);
    }
}
