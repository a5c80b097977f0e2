/*
 * Computes noise on the GPU with a compute shader loaded from Resources, keeping settings, filters
 * and results in ComputeBuffers bound to the selected kernel. ComputeGPUNoiseData picks one of
 * four kernels by the number of dimensions. On each settings update it uploads the scaled settings
 * and the filters, then recreates the result buffer when its size or the kernel changed and hands
 * it to the receiver. Compute dispatches the current kernel, GetResult reads the result buffer
 * back into the managed array, and Dispose frees all three buffers.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;

public abstract class ComputeGPUNoiseBase : ComputeNoiseBase
{
    protected readonly ComputeShader _computeNoiseShader;
    protected int _kernelIndex;
    protected ComputeBuffer _noiseDataBuffer;
    protected ComputeBuffer _noiseFilterBuffer;

    public ComputeBuffer ResultsBuffer { get; private set; }

    public ComputeGPUNoiseBase(string csName, NoiseDataContainer ndc, bool optimized) : base(ndc, optimized)
    { 
        _computeNoiseShader = Resources.Load<ComputeShader>(csName);
    }
    public ComputeGPUNoiseBase(string csName, NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized) : base(ndc, ntm, optimized)
    {
        _computeNoiseShader = Resources.Load<ComputeShader>(csName);
    }

    public override void Compute()
    {
        // One thread group is dispatched per 512 results, rounded up, so 1000 results give 2
        // groups.
        int numGroups = Mathf.CeilToInt(ResultsBuffer.count / 512f);
        _computeNoiseShader.Dispatch(_kernelIndex, numGroups, 1, 1);
    }

    public override float[] GetResult()
    {
        // Copies the GPU results back into _result; this call waits for the dispatched work to
        // finish.
        ResultsBuffer.GetData(_result);
        return _result;
    }

    protected void UpdateNoiseDataBuffer(NoiseDataS nd)
    {
        // The buffer is created once with room for a single settings struct; later calls only
        // rebind and refill it. Binding is repeated on every call because a buffer bound to one
        // kernel is not seen by another, and the kernel can change.
        _noiseDataBuffer ??= new ComputeBuffer(1, Marshal.SizeOf(typeof(NoiseDataS)));
        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseDataBuffer", _noiseDataBuffer);
        _noiseDataBuffer.SetData(new[] { nd });
    }


    protected void UpdateResultsBuffer()
    {
        // A ComputeBuffer cannot have a count of zero, so an empty result keeps the buffers as
        // they are.
        if (_result.Length == 0)
        {
            Debug.LogWarning("Result array is empty. Cannot update GPU buffers.");
            return;
        }
        
        ResultsBuffer?.Dispose();
        ResultsBuffer = new ComputeBuffer(_result.Length, sizeof(float));
        _computeNoiseShader.SetBuffer(_kernelIndex, "_result", ResultsBuffer);
        _computeNoiseShader.SetInt("_size", ResultsBuffer.count);
        _noiseReceiver?.UpdateResultBuffer(ResultsBuffer);
    }

    public override void Dispose()
    {
        ResultsBuffer?.Dispose();
        ResultsBuffer = null;
        _noiseDataBuffer?.Dispose();
        _noiseDataBuffer = null;
        _noiseFilterBuffer?.Dispose();
        _noiseFilterBuffer = null;
    }
}

public class ComputeGPUNoiseData : ComputeGPUNoiseBase
{
    protected readonly System.Collections.Generic.Dictionary<uint, int> _dimToKernelMap;
    
    public ComputeGPUNoiseData(NoiseDataContainer ndc, bool optimized = true) : base("ComputeShaders/ComputeNoiseOpt", ndc, optimized)
    {
        _dimToKernelMap = new System.Collections.Generic.Dictionary<uint, int>
        {
            { 1, _computeNoiseShader.FindKernel("ComputeNoiseData1D") },
            { 2, _computeNoiseShader.FindKernel("ComputeNoiseData2D") },
            { 3, _computeNoiseShader.FindKernel("ComputeNoiseData3D") },
            { 4, _computeNoiseShader.FindKernel("ComputeNoiseData4D") }
        };
        OnNoiseUpdate(ndc);
    }

    public ComputeGPUNoiseData(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base("ComputeShaders/ComputeNoiseOpt", ndc, ntm, optimized)
    {
        _dimToKernelMap = new System.Collections.Generic.Dictionary<uint, int>
        {
                { 1, _computeNoiseShader.FindKernel("ComputeNoiseData1D") },
                { 2, _computeNoiseShader.FindKernel("ComputeNoiseData2D") },
                { 3, _computeNoiseShader.FindKernel("ComputeNoiseData3D") },
                { 4, _computeNoiseShader.FindKernel("ComputeNoiseData4D") }
        };
        OnNoiseUpdate(ndc);
    }
    
    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        NoiseDataS nd = ndc.Data;

        // Scales a local copy, so ndc.Data itself, which the receiver gets, stays unscaled.
        nd.Scale *= new float4(nd.Resolution, 1);
        
        bool dimsChanged = ndc.Data.Dimensions != _noiseDataContainer.Data.Dimensions;
        // Only Dimensions 1 to 4 have a kernel; any other value makes this lookup throw.
        _kernelIndex = _dimToKernelMap[nd.Dimensions];
        
        UpdateNoiseDataBuffer(nd);
        uint numFilters = ndc.Data.NoiseFiltersCount + ndc.Data.DWFiltersCount;
        if (_noiseFilterBuffer == null || _noiseFilterBuffer.count != numFilters)
        {
            _noiseFilterBuffer?.Dispose();
            // A ComputeBuffer cannot hold zero elements, so with no filters one unused slot is
            // allocated and the SetData call below is skipped.
            _noiseFilterBuffer = new ComputeBuffer(Mathf.Max(1, (int)numFilters), Marshal.SizeOf(typeof(NoiseFilterS)));
        }
        
        _computeNoiseShader.SetBuffer(_kernelIndex, "_noiseFilterBuffer", _noiseFilterBuffer);
        
        if (numFilters > 0) _noiseFilterBuffer.SetData(ndc.DWFilters.Concat(ndc.NoiseFilters).ToArray());
        
        bool resultsChanged = UpdateResultsArray(ndc);
        _noiseDataContainer = ndc;

        // A change of dimensions selects another kernel, which needs the result buffer bound to
        // it, so that case also runs UpdateResultsBuffer.
        if (ResultsBuffer == null || resultsChanged || dimsChanged) UpdateResultsBuffer();
        
        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }
}
