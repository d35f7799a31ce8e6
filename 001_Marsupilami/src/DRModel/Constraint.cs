using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

#pragma warning disable 1591 

namespace Marsupilami.DRModel
{
    /// <summary>
    /// Kinematic constraints impose positions, mechanical ones add forces, and links join nodes of
    /// different elements.
    /// </summary>
    public enum ConstraintTypes {Kinematic, Mechanical, Link}

    public enum KinematicConstraintTypes {Spherical, Cylindrical, Planar, PlanarOneWay, NurbsCrv, NurbsSrf}
    public enum MechanicalConstraintTypes {Spring, PointAttractor, PlaneAttractor, SurfaceAttractor}
    public enum LinkConstraintTypes { SingleJoint, ExcentricSingleJoint, MultipleJoint }
}
