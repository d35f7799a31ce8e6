/*
 * Declares the Grasshopper parameter that holds GHType_GSMesh values. It appears under the name
 * and nickname GSMesh in the Gridshell tab's Params panel, at primary exposure.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Gridshell.GHData
{
    // <summary>
    /// GSMesh define a performance grid to be used with topology optimization
    /// </summary>
    [CLSCompliant(false)]
    public class GHParam_GSMesh : GH_Param<GHType_GSMesh>
    {

        public GHParam_GSMesh() : base(new GH_InstanceDescription("GSMesh", "GSMesh", "Represents a collection of GSMesh instances", "Gridshell", "Params")) { }

        public override Guid ComponentGuid
        {
          // Grasshopper matches saved definitions to this parameter by this GUID, so changing it
          // stops existing files from finding it.
          get { return new Guid("{12AC957E-51AC-4A76-AAA6-90AF3E898B07}"); }
        }

        public override GH_Exposure Exposure
        {
          get { return GH_Exposure.primary; }
        }

    }
}
