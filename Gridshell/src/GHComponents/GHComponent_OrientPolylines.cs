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
    /// Class GHComponent_orientPolylines tries to orient polylines in the given direction
    /// The input is Polylines, the guide vector indicates the orientation
    /// The output are the oriented curves
    /// </summary>
    public class GHComponent_OrientPolylines : GH_Component
    {
        /// <summary>
        /// These fields persist across solves. curves is replaced at the start of each solve, and
        /// polylines is reassigned through the out parameter.
        /// </summary>
        private List<Curve> curves = new List<Curve>();//The curves
        private List<Polyline> polylines = new List<Polyline>();//The curves
        private Vector3d guidevector = new Vector3d();//The guide vector

        /// <summary>
        /// Initializes a new instance of the OrientPolylines class.
        /// </summary>
        public GHComponent_OrientPolylines()
            : base("Orient", "Orient",
            "Orient a list of polylines in the given direction",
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
            get { return new Guid("{A7F66AAF-11A8-48FD-B3A0-48658D597F5F}"); }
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
            pManager.AddVectorParameter("Guide vector", "d", "This vector defines the orientation of the polylines", GH_ParamAccess.item);
            pManager[0].Optional = false;
            pManager[1].Optional = false;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_CurveParam("Oriented polylines", "P", "The polylines oriented in direction of the guide vector");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Variables
            curves = new List<Curve>();//polylines

            //Data import
            if (!DA.GetData(1, ref guidevector)) { return; }
            // If the curve list cannot be read, the output is left unset for this solve.
            if (DA.GetDataList(0, curves)) //If the polyline list has been successfully read
            {
                // The guide vector sets the direction each polyline is oriented toward.
                RHFunctions.OrientPolylineCurves(curves, guidevector, out polylines);
                
                DA.SetDataList(0, polylines);
            }
        }
    }
}
