/*
 * Computes noise through the Unity job system into native arrays that the scheduled job reads and
 * writes; one subclass schedules a Burst job type and the other a plain job type. The shared base
 * owns the persistent native result and filter arrays and the last job handle. OnNoiseUpdate waits
 * on that handle before replacing arrays, and each subclass then rebuilds its job struct so it
 * points at the new arrays. Compute schedules the job, waits for it and passes the native result
 * array to the receiver; Dispose waits on the job before freeing both arrays.
 */
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

public abstract class ComputeCPUNoiseDataJobsBase : ComputeNoiseBase
{
    protected NativeArray<float> _resultNativeArray;
    protected NativeArray<NoiseFilterS> _noiseFiltersNativeArray;

    protected JobHandle _jobHandle;

    public bool UseUnityNoise = true;
    
    protected ComputeCPUNoiseDataJobsBase(NoiseDataContainer ndc, bool optimized) : base(ndc, optimized) {}

    protected ComputeCPUNoiseDataJobsBase(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized) : base(ndc, ntm, optimized) {}
        
    public override float[] GetResult()
    {
        // The job may still be writing the native array, so it must finish before its contents are
        // copied into the managed _result.
        _jobHandle.Complete();
        _resultNativeArray.CopyTo(_result);
        
        return base.GetResult();
    }
    
    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        ndc.Data.Scale *= new float4(ndc.Data.Resolution, 1);

        // A running job still holds the arrays that are about to be disposed below, so it is
        // finished first.
        if (!_jobHandle.IsCompleted) _jobHandle.Complete();

        bool sizeChanged = UpdateResultsArray(ndc);
        _noiseDataContainer = ndc;

        // The result array is reallocated only when it does not exist yet or the result size
        // changed. The filter array below is rebuilt on every update because the filter lists can
        // change.
        if (!_resultNativeArray.IsCreated || sizeChanged)
        {
            // The first update finds the array not yet created, with nothing to dispose.
            if (_resultNativeArray.IsCreated) _resultNativeArray.Dispose();
            _resultNativeArray = new NativeArray<float>(_result.Length, Allocator.Persistent);
        }

        if (_noiseFiltersNativeArray.IsCreated)
        {
            _noiseFiltersNativeArray.Dispose();
        }

        _noiseFiltersNativeArray = new NativeArray<NoiseFilterS>(_noiseDataContainer.DWFilters
            .Concat(_noiseDataContainer.NoiseFilters).ToArray(), Allocator.Persistent);
        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }
    
    public override void Dispose()
    {
        _jobHandle.Complete();

        if (_resultNativeArray.IsCreated)
        {
            _resultNativeArray.Dispose();
            // Resetting to default makes IsCreated false, so a later Dispose or update skips these
            // arrays.
            _resultNativeArray = default;
        }
        if (_noiseFiltersNativeArray.IsCreated)
        {
            _noiseFiltersNativeArray.Dispose();
            _noiseFiltersNativeArray = default;
        }
        _result = null;
    }
}


public class ComputeCPUNoiseJobsBurst : ComputeCPUNoiseDataJobsBase
{
    private ComputeNoiseBurstJob _computeNoiseJob;


    public ComputeCPUNoiseJobsBurst(NoiseDataContainer ndc, bool optimized = true) : base(ndc, optimized)
    {
        OnNoiseUpdate(ndc);
    }
    
    public ComputeCPUNoiseJobsBurst(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base(ndc, ntm, optimized)
    {
        OnNoiseUpdate(ndc);
    }
    
    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // The base call must come first because it may replace both native arrays. The job struct
        // copies their handles, so it is rebuilt afterwards to point at the current arrays.
        base.OnNoiseUpdate(ndc);
        _computeNoiseJob = new ComputeNoiseBurstJob
        {
            NoiseData = _noiseDataContainer.Data, NoiseFilters = _noiseFiltersNativeArray,
            NoiseResult = _resultNativeArray, UseUnityNoise = UseUnityNoise
        };
    }

    public override void Compute()
    {
        // UseUnityNoise may be set after the constructor built the job (an object initializer).
        _computeNoiseJob.UseUnityNoise = UseUnityNoise;
        // Workers take 64 indices per batch. The new job depends on the previous handle, and the
        // Complete call below makes Compute block until every value is written.
        if (ComputeParallel) _jobHandle = _computeNoiseJob.ScheduleParallel(_resultNativeArray.Length, 64, _jobHandle);
        else _jobHandle = _computeNoiseJob.Schedule(_resultNativeArray.Length, _jobHandle);
        _jobHandle.Complete();
        _noiseReceiver?.UpdateResultBuffer(_resultNativeArray);
    }
}

public class ComputeCPUNoiseJobs : ComputeCPUNoiseDataJobsBase
{
    private ComputeNoiseJob _computeNoiseJob;
    
    public ComputeCPUNoiseJobs(NoiseDataContainer ndc, bool optimized = true) : base(ndc, optimized)
    {
        OnNoiseUpdate(ndc);
    }
    
    public ComputeCPUNoiseJobs(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base(ndc, ntm, optimized)
    {
        OnNoiseUpdate(ndc);
    }
    
    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        base.OnNoiseUpdate(ndc);
        _computeNoiseJob = new ComputeNoiseJob
        {
            NoiseData = _noiseDataContainer.Data, NoiseFilters = _noiseFiltersNativeArray,
            NoiseResult = _resultNativeArray,  UseUnityNoise = UseUnityNoise
        };
    }

    public override void Compute()
    {
        _computeNoiseJob.UseUnityNoise = UseUnityNoise;
        if (ComputeParallel) _jobHandle = _computeNoiseJob.ScheduleParallel(_resultNativeArray.Length, 64, _jobHandle);
        else _jobHandle = _computeNoiseJob.Schedule(_resultNativeArray.Length, _jobHandle);
        _jobHandle.Complete();
        if (_noiseReceiver != null) _noiseReceiver.UpdateResultBuffer(_resultNativeArray);
    }
}
