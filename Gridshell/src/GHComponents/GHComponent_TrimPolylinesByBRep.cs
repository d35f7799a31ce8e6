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

namespace Gridshell.GHComponents
{
    /// <summary>
    /// Class GHComponent_cutPolylinesByBRep takes a list of polylines and cut it with a brep
    /// </summary>
    public class GHComponent_TrimPolylinesByBRep : GH_Component
    {
        //The inisialisation values
        private int output;
        //The cutting surface
        private Brep cuttingSrf;
        //The intersection tolerance
        private double intersection_tolerance = 0.001;
        //A test boolean to use or not the non secant curves
        private bool includeNonSecantCrv  = true;
        //The list of the curves
        private List<Curve> curves = new List<Curve>();

        /// <summary>
        /// Initializes a new instance of the TrimPolylinesByBRep class.
        /// </summary>
        public GHComponent_TrimPolylinesByBRep()
            : base("Trim", "Trim",
            "Trim a mesh by a brep. Warning : the data stream matching must be set on 'longest list' ",
            "Gridshell", "Compass")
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
            get { return new Guid("{4A7D4B06-4E7B-4FE1-BDC5-46DBEE5AB656}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Polylines", "P", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddBrepParameter("Cutting brep", "cuttingBrep", "The cutting surface", GH_ParamAccess.item);
            // The default comes from the field output, which is 0 at construction, meaning all
            // sub-polylines are kept.
            pManager.AddIntegerParameter("Output", "output", "keep all the subpolylines (output = 0), those above the surface (output = 1), those below the surface (output = -1)", GH_ParamAccess.item, output);
            pManager.AddBooleanParameter("IncludeNonSecantCrv", "incNSC", "Include non secante curves in the process  (true). Try to determine if the curve is above or below the brep, according to brep orientation", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("intersection_tolerance", "INTERSECTION", "The intersection tolerance", GH_ParamAccess.item, intersection_tolerance);      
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
            pManager.Register_CurveParam("Trimed polylines P", "P", "The trimed polylines in the specified output direction");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Variables
            curves = new List<Curve>();

            //Data import
            if (!DA.GetData(4, ref intersection_tolerance)) { return; }
            if (!DA.GetData(3, ref includeNonSecantCrv)) { return; }
            // Any value other than 1 or -1 falls back to 0 (keep all). For example, an input of 2
            // behaves like 0.
            if (DA.GetData(2, ref output))
            {
                // si la valeur output récupéré n'est pas valide 
                if (output != 1 && output != -1)
                {
                    // initialisation à 0
                    output = 0;
                }
            }
            else
            {
                return;
            }
            

            // The & reads both inputs. Trimming runs only if the curve list and the brep were both
            // obtained.
            if (DA.GetDataList(0, curves) & DA.GetData(1, ref cuttingSrf)) 
            {
                List<Polyline> trimmedPolylines = RHFunctions.TrimPolylineCurvesByBrep(curves, cuttingSrf, output, includeNonSecantCrv, intersection_tolerance);
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Curves : "+ curves.Count);
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Results : "+ trimmedPolylines.Count);
                DA.SetDataList(0, trimmedPolylines);
            }
        }

    }
}
