using UnityEngine;
using Unity.Collections;

/// <summary>
/// Passes the grid shape and the noise result buffer to a material. It disposes only the buffers it
/// creates itself, never buffers handed in from outside.
/// </summary>
public class NoiseToMaterial : MonoBehaviour
{
    [SerializeField] private Material _material;

    private ComputeBuffer _resultsBuffer;
    private bool _bufferOwned = false;

    //May be updated through inspector button
    public void OnNoiseUpdate(NoiseDataS nd)
    {
        _material.SetVector("_resolution", new Vector4(nd.Resolution.x, nd.Resolution.y, nd.Resolution.z, 1));
        _material.SetInt("_dimensions", (int)nd.Dimensions);
    }

    //May be updated through inspector button
    public void OnNoiseUpdate(NoiseData nd)
    {
        _material.SetVector("_resolution", new Vector4(nd.Resolution.x, nd.Resolution.y, nd.Resolution.z, 1));
        _material.SetInt("_dimensions", nd.Dimensions);
    }

    public void UpdateResultBuffer(ComputeBuffer resultsBuffer)
    {
        // A buffer this helper made from an array is released before it is replaced.
        if (_bufferOwned) _resultsBuffer?.Dispose();
        _resultsBuffer = resultsBuffer;
        // A buffer passed in belongs to the caller, so it is marked as not owned and must not be
        // disposed here.
        _bufferOwned = false;

        _material.SetBuffer("_result", _resultsBuffer);
    }

    public void UpdateResultBuffer(float[] resultsArray)
    {
        if (resultsArray == null || resultsArray.Length == 0)
        {
            Debug.LogWarning("Results array is null or empty. Cannot update result buffer.");
            return;
        }

        //check if buffer needs to be remade, or if buffer from NT4M is just not set
        if (_resultsBuffer == null || !_resultsBuffer.IsValid() || resultsArray.Length != _resultsBuffer.count || !_bufferOwned)
        {
            if (_bufferOwned)
            {
                _resultsBuffer?.Dispose();
            }
            _bufferOwned = true;

            // One float per element, to match sizeof(float) stride in the shader-side _result.
            _resultsBuffer = new ComputeBuffer(resultsArray.Length, sizeof(float));
            _material.SetBuffer("_result", _resultsBuffer);
        }

        _resultsBuffer.SetData(resultsArray);
    }

    public void UpdateResultBuffer(NativeArray<float> resultsArray) 
    {
        if (!resultsArray.IsCreated || resultsArray.Length == 0)
        {
            Debug.LogWarning("NativeArray aint proper!");
            return;
        }

        //check if buffer needs to be remade, or if buffer from NT4M is just not set
        if (_resultsBuffer == null || !_resultsBuffer.IsValid() || resultsArray.Length != _resultsBuffer.count || !_bufferOwned)
        {
            if (_bufferOwned)
            {
                _resultsBuffer?.Dispose();
            }
            _bufferOwned = true;

            _resultsBuffer = new ComputeBuffer(resultsArray.Length, sizeof(float));
            _material.SetBuffer("_result", _resultsBuffer);
        }

        _resultsBuffer.SetData(resultsArray);
    }

    public void OnDestroy()
    {
        // Only owned buffers are released; buffers passed in are left for their owner to dispose.
        if (_bufferOwned)
        {
            _resultsBuffer?.Dispose();
        }
    }
}
