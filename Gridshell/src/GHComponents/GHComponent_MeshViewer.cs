using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Collections;
using GH_IO.Serialization;


using Gridshell;
using Gridshell.Tools;
using Gridshell.GSModel;
using Gridshell.GHData;

namespace Gridshell.GHComponents
{
    /// <summary>
    /// Shows the Xc polylines of an existing GSMesh, split into the H, V, D1 and D2 families.
    /// </summary>
    public class GHComponent_MeshViewer : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshViewer class.
        /// </summary>
        public GHComponent_MeshViewer()
            : base("MeshViewer", "MeshViewer",
                "Display of mesh bars.",
                "Gridshell", "Model")
        {
            //The expiration date of the plugin
            GridshellInfo gs = new GridshellInfo();
            if (DateTime.Now > gs.expirationDate)
                //the grasshopper component should fail if the expirationDate is reached
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{0BE4B6D1-8CD5-4011-B813-C379A42AEA1A}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {     
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);
            pManager[0].Optional = false;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Polylines H", "H", "The polylines of the H direction");
            pManager.Register_CurveParam("Polylines V", "V", "The polylines of the V direction");
            pManager.Register_CurveParam("Polylines D1", "D1", "The polylines of the D1 direction");
            pManager.Register_CurveParam("Polylines D2", "D2", "The polylines of the D2 direction");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GHType_GSMesh ghMesh = null;
            // If no mesh arrives, nothing is output and the outputs stay empty.
            if (!DA.GetData(0, ref ghMesh)) return;
            else
            {
                // GetXc returns one list per family, indexed 0–3 as H, V, D1, D2, which matches
                // the output order.
                List<List<Polyline>> PL_Xc = ghMesh.Value.GetXc();
                DA.SetDataList(0, PL_Xc[0]);// Polylines PL_Xc
                DA.SetDataList(1, PL_Xc[1]);// Polylines PL_Xc
                DA.SetDataList(2, PL_Xc[2]);// Polylines PL_Xc
                DA.SetDataList(3, PL_Xc[3]);// Polylines PL_Xc
            }
        }
    }
}
