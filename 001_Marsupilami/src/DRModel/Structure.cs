using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

#pragma warning disable 1591 

namespace Marsupilami.DRModel
{
	/// <summary>
	/// Callback shapes over per-element jagged arrays, passed by reference so the callee can
	/// replace them.
	/// </summary>
	public delegate void DEL_X(ref Vector3d[][] Xt);
	public delegate void DEL_R(ref Vector3d[][] Xt, ref Vector3d[][] Rt);
	public delegate void DEL_LM(ref double[][] lmt);
}
