using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

#pragma warning disable 1591 

namespace Marsupilami.DRModel
{
    /// <summary>
    /// Categories of elements, each with its own list of variants below.
    /// </summary>
    public enum ElementTypes {Cable, Bar, Beam}
    public enum CableElementTypes {Simple, Sliding}
    public enum BarElementTypes {Simple, CompressionOnly, TensionOnly}
    public enum BeamElementTypes {Simple, Torsion}
}
