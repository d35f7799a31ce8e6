/*
 * Compares an initial and a deformed polyline and reports strain and curvature for each element.
 * SolveInstance reads both curves as polylines and passes them to RHFunctions.Deformation, which
 * fills the strain and curvature arrays. It outputs those arrays together with the segments of the
 * initial polyline for display. If either curve cannot be read as a polyline, the component posts
 * an error and stops.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.Tools;

namespace Gridshell.GHComponents
{
    public class GHComponent_MecaPolyline : GH_Component
    {
        #region "Constructor"

        /// <summary>
        /// Initializes a new instance of the GHComponent_MecaPolyline class.
        /// </summary>
        public GHComponent_MecaPolyline() : base("Meca", "Meca", "Compute the centroid of a point list", "Gridshell", "Post-Analysis") 
        {
            // Construction throws once the current time is past GridshellInfo.expirationDate, so
            // the component cannot be created after that moment.
            GridshellInfo infos= new GridshellInfo();
            if (DateTime.Now > infos.expirationDate)
            {
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
            }
        }

         #endregion

        public override System.Guid ComponentGuid
        {
            get { return new Guid("{23A92EF3-7026-4CE9-8951-2284190499E7}"); }
        }

         public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #region "Methods"

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both inputs use item access, so each solve compares exactly one pair of curves.
            pManager.AddCurveParameter("Polyline", "P0", "Initial geometry", GH_ParamAccess.item);
            pManager.AddCurveParameter("Polyline", "Pt", "Defromed geometry", GH_ParamAccess.item);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The three outputs are filled by SetDataList at indices 0, 1 and 2 in this order.
            pManager.Register_DoubleParam("Strains", "Strains", "Elements strain");
            pManager.Register_DoubleParam("Curvatures", "Curvatures", "Elements curvature");
            pManager.Register_LineParam("Segments", "Segments", "Segments for display");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // declare variable
            Curve p0 = null;
            Curve pt = null;

            // The non-short-circuit & runs both GetData calls; the analysis runs only when both
            // curves arrive.
            if (DA.GetData<Curve>(0, ref p0) &
                DA.GetData<Curve>(1, ref pt))
            {
                // get polyline from curve
                Polyline polyline0;
                // Both curves must be polylines.
                if (!p0.TryGetPolyline(out polyline0)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "P0 is not a polyline"); return; }

                Polyline polylinet;
                // Returning on either failure leaves all three outputs unset for this solve.
                if (!pt.TryGetPolyline(out polylinet)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Pt is not a polyline"); return; }

                // do curvature analysis
                double[] cstrain;
                double[] curv;
                // The initial polyline goes first and the deformed one second, matching the P0 and
                // Pt inputs; both result arrays are created inside Deformation through out
                // parameters.
                RHFunctions.Deformation(polyline0,polylinet,out cstrain,out curv);

                // Strains and curvatures are output as lists in the order Deformation returns
                // them.
                DA.SetDataList(0, cstrain);
                DA.SetDataList(1, curv);
                // Segments come from the initial polyline0 so they line up with the element results.
                DA.SetDataList(2, polyline0.GetSegments());
            }
        }

        #endregion
    }
}
