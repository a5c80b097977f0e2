// Stand-in for part of Unity's engine API (Unity.Burst), written for this project's callers; not Unity.
using System;

namespace Unity.Burst
{
    /// <summary>Marks code for the Burst compiler; here the code runs as plain C#.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute { }
}

namespace Unity.Burst.CompilerServices
{
    // Placeholder so that src's `using Unity.Burst.CompilerServices;` resolves; src uses nothing from it.
    internal static class NamespacePlaceholder { }
}
