// Stand-in for part of Unity's engine API (namespaces src imports but uses nothing from), written for this project's callers; not Unity.
namespace UnityEngine.Rendering { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Events { internal static class NamespacePlaceholder { } }
namespace Unity.Properties { internal static class NamespacePlaceholder { } }
