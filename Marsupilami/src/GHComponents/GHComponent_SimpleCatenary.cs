using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using GH = Grasshopper;
using RH = Rhino;
using DR = Marsupilami;
using Marsupilami.DRModel;

namespace Marsupilami.GHComponents
{
  /// <summary>
  /// Grasshopper component that relaxes a single cable hanging from its two end points, starting
  /// from the input curve's vertices.
  /// </summary>
  public class GHComponent_SimpleCatenary : GH_Component
  {

    /// <summary>
    /// Each implementation of GH_Component must provide a public 
    /// constructor without any arguments.
    /// Category represents the Tab in which the component will appear, 
    /// Subcategory the panel. If you use non-existing tab or panel names, 
    /// new tabs/panels will automatically be created.
    /// </summary>
    public GHComponent_SimpleCatenary()
      : base("Simple Catenary", "Simple Catenary", "Simple Catenary", "Marsupilami", "Catenary")
    {
    }

    /// <summary>
    /// Each component must have a unique Guid to identify it. 
    /// It is vital this Guid doesn't change otherwise old ghx files 
    /// that use the old ID will partially fail during loading.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("{239BA7FC-507C-4625-81CF-FA7D6525EA93}"); }
    }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        bool prevRAZ = false; //inputs
        /// <summary>
        /// Node count of the last built model; a change of vertex count forces a full rebuild
        /// because the arrays are sized by it.
        /// </summary>
        int prevN = 0; //calcul
        double prevL0 = 0; //inputs
        double prevLi = 0; //calcul

        bool RAZ = true; //inputs
        int COUNT = 1; //calcul
        Polyline Pi = new Polyline(); //inputs
        List<string> STR; //final
        List<string> CL; //final
        public  DRElement[] elements; //final elements
        public  List<DRConstraint> constraints; //final contraints
        List<double> EC = new List<double>(); //historique des coeficients énergie cinétique a l'equilibre
        Curve crv = null; //inputs
        double L0 = 0; //inputs
        int CYCLES = 0; //inputs

        public DRRelax rel = null;

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Pi", "Pi", "Poistion initiale", GH_ParamAccess.item);
            pManager.AddNumberParameter("L0", "L0", "Longueur à vide de la chainette", GH_ParamAccess.item);
            pManager.AddIntegerParameter("CYCLES", "CYCLES", " Nombre de cycle", GH_ParamAccess.item);
            pManager.AddBooleanParameter("RAZ", "RAZ", "Restart", GH_ParamAccess.item);

            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("info", "info", "");
            pManager.Register_PointParam("Xi", "Xi", "");
            pManager.Register_VectorParam("Xt", "Xt", "");
            pManager.Register_VectorParam("Vt", "Vt", "");
            pManager.Register_DoubleParam("LMt", "LMt", "");
            pManager.Register_VectorParam("Rt", "Rt", "");
            pManager.Register_DoubleParam("Ect", "Ect", "");
            pManager.Register_DoubleParam("Nt", "Nt", "");
            pManager.Register_DoubleParam("Tt", "Tt", "");
            pManager.Register_DoubleParam("Mt", "Mt", "");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.GetData(0, ref crv)) return;
            if (!DA.GetData(1, ref L0)) return;
            if (!DA.GetData(2, ref CYCLES)) return;
            if (!DA.GetData(3, ref RAZ)) return;

            // A curve that is not a polyline gives no nodes to hang the cable on.
            if (!crv.TryGetPolyline(out Pi))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Pi is not a polyline");
                return;
            }
            // Rebuild on a RAZ toggle or a change of node count, restarting from the input
            // vertices with a fresh energy history.
            if (RAZ != prevRAZ || Pi.Count != prevN)
            {
                RH.RhinoApp.WriteLine("RAZ");
                prevRAZ = RAZ;
                prevN = Pi.Count;
                COUNT = 1;
                CATENARY_SIMPLE(Pi, L0, out this.elements, out this.constraints, 1.0);
                this.rel = new DRRelax(this.elements, this.constraints);
                this.EC.Clear();
                this.EC.Add(this.rel.Ect);
            }

            if (this.rel != null)
            {
                // On a new L0 or input length, restart from the current relaxed positions rather
                // than the input shape, keeping only the end points from the input; velocities
                // reset while the history is kept.
                if (L0 != prevL0 || Pi.Length != prevLi)
                {
                    prevL0 = L0;
                    prevLi = Pi.Length;
                    Polyline l = new Polyline();
                    l.Add(Pi[0]);
                    // Interior nodes come from the relaxed positions Xt[0]; this relies on rel
                    // having the same node count as Pi, which the rebuild above ensures.
                    for (int i = 1; i < this.rel.CountNodes-1; i++)
                    {
                        l.Add(new Point3d(this.rel.Xt[0][i]));
                    }
                    l.Add(Pi[this.rel.CountNodes - 1]);

                    CATENARY_SIMPLE(l, L0, out this.elements, out this.constraints, 1.0);
                    this.rel = new DRRelax(this.elements, this.constraints);
                }

                // Stops stepping once energy is below the limit; a later L0 change builds a new
                // rel and resumes.
                if (this.rel.Ect > this.rel.Eclim)
                {
                    for (int i = 0; i < CYCLES; i++)
                    {
                        this.rel.Run();
                        COUNT = COUNT + 1;
                        if (this.rel.Ect < this.rel.Eclim) {
                            break;
                        }
                    }
                    this.EC.Add(this.rel.Ect);
                }


                DA.SetDataList(0, this.rel.Info());
                DA.SetDataTree(1, this.rel.GHTree_Xi());
                DA.SetDataTree(2, this.rel.GHTree_Xt());
                DA.SetDataTree(3, this.rel.GHTree_Vt());
                DA.SetDataTree(4, this.rel.GHTree_LMt());
                DA.SetDataTree(5, this.rel.GHTree_Rt());
                DA.SetDataList(6, this.EC);
                DA.SetDataTree(7, this.rel.GHTree_N());
                DA.SetDataTree(8, this.rel.GHTree_T());
                DA.SetDataTree(9, this.rel.GHTree_M());
            }
        }

        #region functions
        /// <summary>
        /// Builds one cable element with n nodes and n-1 equal segments, under a uniform nodal
        /// load, pinned at both ends. Needs at least 2 points.
        /// </summary>
        public void CATENARY_SIMPLE(Polyline Pi, double L,
                        out  DRElement[] elements,
                        out  List<DRConstraint> constraints,
                        double dt)
        {
            elements = new  DRElement[1];
            constraints = new List<DRConstraint>();

            int n = Pi.Count;
            Vector3d[] P = new Vector3d[n]; //Positions nodales
            Vector3d[] V;
            int[][] DOF = new int[n][]; //Degrés de liberté nodaux
            double[] L0 = new double[n - 1]; //Longueurs "au repos" element
            V = new Vector3d[n];  //Forces nodales

            for (int i = 0; i < n; i++)
            {
                P[i] = new Vector3d(Pi[i]);
            }

            for (int i = 0; i < n; i++)
            {
                DOF[i] = new int[] { 1, 1, 1 };
            }

            for (int i = 0; i < n; i++)
            {
                // Uniform nodal load of -0.981 in z for every node, ends included.
                V[i] = new Vector3d(0.0, 0.0, -0.981);
            }

            for (int i = 0; i < n - 1; i++)
            {
                // Rest length is split evenly. For L = 10 and 5 nodes, each segment is 2.5.
                L0[i] = L / (n - 1);
            }

            // End nodes get all-zero DOF, marking them as fixed, matching the two spherical
            // constraints below.
            DOF[0] = new int[3];
            DOF[n - 1] = new int[3];

            elements[0] = DRCableElement.CreateSimpleCableElement(0, P, L0, V, dt); //Crée un élement du model CABLE
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(0, 0));
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(0,n-1));
        }
    #endregion
    }
  }
