/*
 * Serializable bundle of noise settings plus two separate lists of noise filters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


[System.Serializable]
public class NoiseDataContainer
{
    public NoiseDataS Data;
    public List<NoiseFilterS> NoiseFilters;
    public List<NoiseFilterS> DWFilters;
}
