// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
// Placeholders for namespaces that the code imports but uses nothing from.

namespace Rhino.Commands
{
    /// <summary>Placeholder.</summary>
    public enum Result
    {
    }
}

namespace Rhino.UI
{
    /// <summary>Placeholder.</summary>
    public static class Dialogs
    {
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>Placeholder.</summary>
    public class BrepFaceList
    {
    }
}
