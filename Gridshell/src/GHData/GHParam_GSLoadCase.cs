/*
 * Grasshopper parameter that carries GHType_GSLoadCase values and appears under Gridshell >
 * Params. Its fixed GUID lets saved definitions find it again, and it is shown in the primary
 * exposure group.
 */
using System;
using System.Windows.Forms;


using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Collections;
using GH_IO.Serialization;

namespace Gridshell.GHData
{
    public class GHParam_GSLoadCase : GH_Param<GHType_GSLoadCase>
    {
        public GHParam_GSLoadCase() : base(new GH_InstanceDescription("GSLoadCase", "GSLoadCase", "Represents a collection of GSLoadCase instances", "Gridshell", "Params")) { }
        public override Guid ComponentGuid
        {
            get { return new Guid("{E4F95A25-8D94-4F66-8AC7-E619655AD2B3}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }
    }
}
