// Stand-in for Grasshopper, the host program, which can't be had here.
// The plug-ins import these namespaces without using anything from them; a namespace exists
// only when it holds a type, so each holds one internal marker.

namespace Grasshopper.Kernel.Parameters
{
    internal static class ParametersNamespaceMarker
    {
    }
}

namespace Grasshopper.Kernel.Geometry
{
    internal static class GeometryNamespaceMarker
    {
    }
}

namespace Grasshopper.GUI.Canvas
{
    internal static class CanvasNamespaceMarker
    {
    }
}

namespace GH_IO.Serialization
{
    internal static class SerializationNamespaceMarker
    {
    }
}
