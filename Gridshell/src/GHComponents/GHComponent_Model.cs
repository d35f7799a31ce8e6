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
using Grasshopper.Kernel.Geometry;

namespace Gridshell.GHComponents
{
    /// <summary>
    /// Builds a GSMesh from the four polyline families and the mesh size, and outputs it wrapped
    /// for downstream components such as MeshViewer.
    /// </summary>
    public class GHComponent_Model : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Model class.
        /// </summary>
        public GHComponent_Model()
            : base("Model", "Model",
            "Modelisation du GS.",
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
            get { return new Guid("{52A76084-4AAF-4EEF-A3E1-9FE27BF9CCAB}"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Polylines H", "H", "Polylines in direction H", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines V", "V", "Polylines in direction V", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines D1", "D1", "D1 polylines of GSMesh", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines D2", "D2", "D2 polylines of GSMesh", GH_ParamAccess.list);
            pManager.AddNumberParameter("w", "w", "Mesh size", GH_ParamAccess.item);
            // All inputs are required. GetData overwrites the 0.001 default w, so that value
            // is never used when the mesh is built.
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = false;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new GHParam_GSMesh(), "GSMesh", "GSMesh", "Holds the information of a gridshell object.");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Constants
            double w = 0.001;
            //Variables
            List<Curve> polylines_H = new List<Curve>();
            List<Curve> polylines_V = new List<Curve>();
            List<Curve> polylines_D1 = new List<Curve>();
            List<Curve> polylines_D2 = new List<Curve>();

            //Get data
            if (!DA.GetData(4, ref w)) { return; }
            // The non-short-circuit & reads every list, but the solve stops unless all four were
            // read.
            if (!(DA.GetDataList(0, polylines_H) & DA.GetDataList(1, polylines_V) & DA.GetDataList(2, polylines_D1) & DA.GetDataList(3, polylines_D2)))
            { return; }

            // Curves that cannot be read as polylines are dropped silently, so family counts can
            // be smaller than the inputs.
            List<Polyline> pLLH = new List<Polyline>();
            List<Polyline> pLLV = new List<Polyline>();
            List<Polyline> pLLD1 = new List<Polyline>();
            List<Polyline> pLLD2 = new List<Polyline>();
            Polyline pl = new Polyline();
            foreach (Curve crv in polylines_H)
            {
                if (crv.TryGetPolyline(out pl)) { pLLH.Add(pl); }
            }
            foreach (Curve crv in polylines_V)
            {
                if (crv.TryGetPolyline(out pl)) { pLLV.Add(pl); }
            }
            foreach (Curve crv in polylines_D1)
            {
                if (crv.TryGetPolyline(out pl)) { pLLD1.Add(pl); }
            }
            foreach (Curve crv in polylines_D2)
            {
                if (crv.TryGetPolyline(out pl)) { pLLD2.Add(pl); }
            }

            //Constructor
            GSMesh mesh = new GSMesh(pLLH, pLLV, pLLD1, pLLD2, w);
            // The mesh is wrapped in GHType_GSMesh so it can flow through GHParam_GSMesh
            // connections.
            DA.SetData(0, new GHType_GSMesh(mesh));
        }
    }
}
