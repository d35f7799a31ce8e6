using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Gridshell.GSModel;
using Gridshell.GHData;

namespace Gridshell.GHComponents
{
    /// <summary>
    /// Grasshopper component number 2 to display a mesh object
    /// </summary>
    public class GHComponent_MeshViewer_2 : GH_Component
    {
        #region Fields
        private int rf;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the GHComponent_MeshViewer_2 class.
        /// </summary>
        public GHComponent_MeshViewer_2()
            : base("MeshViewer_2", "MeshViewer_2", "Display of mesh bars.", "Gridshell", "Model")
        {
            GridshellInfo gsInfo = new GridshellInfo();
            if (DateTime.Now > gsInfo.expirationDate)
            {
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
            }
        }
        #endregion

        #region Component informations
        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{D8600317-2449-43B3-993E-8FB5F0EBED5A}"); }
        }

        /// <summary>
        /// Gets the exposure of this component.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The mesh input is required; rf defaults to 1.
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Refine factor", "rf", "The number of bars to delete", GH_ParamAccess.item,1);
            pManager[0].Optional = false;
            pManager[1].Optional = true;

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Polylines H", "H", "The polylines of the H direction");
            pManager.Register_CurveParam("Polylines V", "V", "The polylines of the V direction");
            pManager.Register_CurveParam("Polylines D1", "D1", "The polylines of the D1 direction");
            pManager.Register_CurveParam("Polylines D2", "D2", "The polylines of the D2 direction");
        }
        #endregion
        #region Methods
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object is used to retrieve from inputs and store in outputs.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GHType_GSMesh gsmeshType = null;
            if (!DA.GetData(0, ref gsmeshType)) { return; }
            // rf is kept in a field, but it is read again on every solve.
            if (!DA.GetData(1, ref rf)) { return; }
            // GetXc returns four lists, taken here in the order H, V, D1 and D2 to match the
            // output order.
            List<List<Polyline>> grid_poly = gsmeshType.Value.GetXc(rf,1);
            DA.SetDataList(0, grid_poly[0]);
            DA.SetDataList(1, grid_poly[1]);
            DA.SetDataList(2, grid_poly[2]);
            DA.SetDataList(3, grid_poly[3]);
        }

         #endregion

    }
}
