/*
 * Groups two names, an int MultiplyWNoise value and a TextureColorStruct list.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public struct TextureDataS
{
    public string Name;
    public string NoiseName;
    public int MultiplyWNoise;
    public List<TextureColorStruct> TextColors;
}
