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
    /// Grasshopper component that builds a truss braced by two sliding cables and relaxes it a
    /// bounded number of cycles per solve; state lives in fields so relaxation continues across
    /// solves.
    /// </summary>
    public class GHComponent_CableBracingTruss : GH_Component
    {

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public GHComponent_CableBracingTruss()
      : base("Cable Bracing Truss", "Cable Bracing Truss", "Cable Bracing Truss", "Marsupilami", "Truss")
        {
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{73BE17DB-69D8-412C-9F8E-087A4040D9AD}"); }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        /// <summary>
        /// prevRAZ starts false and RAZ defaults true, so the first solve that reads RAZ = true
        /// builds the model; afterwards any toggle of RAZ, either way, rebuilds it.
        /// </summary>
        bool prevRAZ = false; //inputs
        /// <summary>
        /// prevL0 starts at 0, so any nonzero L0 on the first solve also triggers the rebuild
        /// below.
        /// </summary>
        double prevL0 = 0; //inputs
        double L0 = 0; //inputs

        bool RAZ = true; //inputs
        int COUNT = 1; //calcul
        /// <summary>
        /// Panel width l, height h and panel count N are fixed here; no input changes them.
        /// </summary>
        double l = 2; //calcul
        double h = 1; //calcul
        int N = 3;//calcul
        public List<DRElement> elements; //final elements
        public List<DRConstraint> constraints; //final contraints
        List<double> EC = new List<double>(); //historique des coeficients énergie cinétique a l'equilibre
        int CYCLES = 0; //inputs

        public DRRelax rel = null;
        List<Guid> previews = new List<Guid>(); //preview polylines in the Rhino document

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("L0", "L0", "Longueur à vide du sliding cable", GH_ParamAccess.item);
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
            // Any missing input ends the solve before outputs are set, and relaxation state is
            // kept untouched.
            if (!DA.GetData(0, ref L0)) return;
            if (!DA.GetData(1, ref CYCLES)) return;
            if (!DA.GetData(2, ref RAZ)) return;

            // Rebuild on a change of RAZ, not on its value, so flipping the toggle restarts the
            // simulation; the energy history is reset with the initial kinetic energy.
            if (RAZ != prevRAZ)
            {
                RH.RhinoApp.WriteLine("RAZ");
                prevRAZ = RAZ;
                COUNT = 1;
                TRUSS(l, h, N, out this.elements, out this.constraints, 1.0);
                this.rel = new DRRelax(this.elements.ToArray(), this.constraints);
                this.EC.Clear();
                this.EC.Add(this.rel.Ect);
            }

            // rel stays null until the first restart, so nothing is relaxed or output before then.
            if (this.rel != null)
            {
                // A change of L0 rebuilds the model from scratch, with L0 as the sliding cables'
                // rest length, but keeps the energy history.
                if (L0 != prevL0)
                {
                    prevL0 = L0;
                    TRUSS(l, h, N, out this.elements, out this.constraints, 1.0);
                    this.rel = new DRRelax(this.elements.ToArray(), this.constraints);
                }

                // Once kinetic energy drops to the limit, further solves do no cycles and add no
                // history entry.
                if (this.rel.Ect > this.rel.Eclim)
                {
                    // CYCLES bounds the work per solve; zero or negative runs nothing but still
                    // appends the current energy.
                    for (int i = 0; i < CYCLES; i++)
                    {
                        this.rel.Run();
                        COUNT = COUNT + 1;
                        if (this.rel.Ect < this.rel.Eclim)
                        {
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
        /// Builds n panels of width l and height h offset by (dx, dz): three bars per panel
        /// numbered 3i, 3i+1, 3i+2, then sliding cables 3n (top) and 3n+1 (bottom). n must be at
        /// least 1; element indices in constraints depend on this numbering.
        /// </summary>
        public void TRUSS(double l, double h, int n,
            out List<DRElement> elements,
            out List<DRConstraint> constraints,
            double dt)
        {
            elements = new List<DRElement>();
            constraints = new List<DRConstraint>();

            Vector3d[] PT = new Vector3d[n + 1]; //Poistion top
            Vector3d[] VT = new Vector3d[n + 1]; //Viteese top
            Point3d[] PSI = new Point3d[n + 1]; //Poistion indicateur 
            Vector3d[] PB = new Vector3d[n + 1]; //Poistion bottom
            Vector3d[] VB = new Vector3d[n + 1]; //Viteese bottom
            Point3d[] PSII = new Point3d[n + 1]; //Poistion indicateur 

            Vector3d load = new Vector3d(0.0, 0.0, -100.0); //Charge sur la membrure supérieure
            double dx = 1.0; //Décalage horizontal
            double dz = 5.0; //Décalage vertical

            // Fixes node 0 of the first top bar, node 1 of the first bottom bar, and node 0 of
            // each sliding cable; changing the element order breaks these indices.
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(0, 0));
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(2, 1));
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(3 * n, 0));
            constraints.Add(DRKinematicConstraint.CreateSphericalConstraint(3 * n + 1, 0));

            Vector3d p1 = new Vector3d(0.0 * l + dx, 0.0, h + dz); //Position node1              
            Vector3d p2 = new Vector3d(1.0 * l + dx, 0.0, h + dz); //Position node2
            elements.Add(DRBarElement.CreateSimpleBarElement(0, p1, p2, l, new Vector3d(0, 0, 0), load, dt)); //Crée un élement du model CABLE

            Vector3d p3 = new Vector3d(1.0 * l + dx, 0.0, 0.0 + dz); //Position node3
            Vector3d p4 = new Vector3d(0.0 * l + dx, 0.0, 0.0 + dz); //Position node4
            elements.Add(DRBarElement.CreateSimpleBarElement(1, p2, p3, h, new Vector3d(0, 0, 0), new Vector3d(0, 0, 0), dt)); //Crée un élement du model CABLE
            elements.Add(DRBarElement.CreateSimpleBarElement(2, p3, p4, l, new Vector3d(0, 0, 0), new Vector3d(0, 0, 0), dt)); //Crée un élement du model CABLE

            PT[0] = p1;
            PT[1] = p3;
            PB[0] = p4;
            PB[1] = p2;


            // Panels 1 to n-1 are added here; panel 0 was built above. Each link joins the shared
            // corner of the new panel, the previous panel and cable node i.
            for (int i = 1; i < n; i++)
            {
                Vector3d pi1 = new Vector3d(i * l + dx, 0.0, h + dz); //Position node1              
                Vector3d pi2 = new Vector3d((i + 1) * l + dx, 0.0, h + dz); //Position node2
                elements.Add(DRBarElement.CreateSimpleBarElement(3 * i, pi1, pi2, l, new Vector3d(0, 0, 0), load, dt)); //Crée un élement du model CABLE

                Vector3d pi3 = new Vector3d((i + 1) * l + dx, 0.0, 0.0 + dz); //Position node3
                Vector3d pi4 = new Vector3d(i * l + dx, 0.0, 0.0 + dz); //Position node4
                elements.Add(DRBarElement.CreateSimpleBarElement(3 * i + 1, pi2, pi3, h, new Vector3d(0, 0, 0), new Vector3d(0, 0, 0), dt)); //Crée un élement du model CABLE
                elements.Add(DRBarElement.CreateSimpleBarElement(3 * i + 2, pi3, pi4, l, new Vector3d(0, 0, 0), new Vector3d(0, 0, 0), dt)); //Crée un élement du model CABLE

                int[] dofi1;
                int[] dofi2;
                int[] dofi3;
                int[] dofi4;

                // Odd and even panels swap which cable passes through the top and bottom corners,
                // so the cables zigzag. For n = 3: top cable passes pi2 at i = 1 and pi3 at i = 2.
                if (i % 2 == 1)//INTERIEUR
                {
                    PT[i + 1] = pi2;
                    PB[i + 1] = pi3;

                    dofi1 = new int[] { 3 * i, 3 * (i - 1), 3 * (i - 1) + 1, 3 * n + 1 };
                    // Second array gives the local node index in each element listed in the first
                    // array, position for position.
                    dofi2 = new int[] { 0, 1, 0, i };
                    dofi3 = new int[] { 3 * i + 2, 3 * (i - 1) + 2, 3 * (i - 1) + 1, 3 * n };
                    dofi4 = new int[] { 1, 0, 1, i };
                }
                else
                {
                    PT[i + 1] = pi3;
                    PB[i + 1] = pi2;

                    dofi1 = new int[] { 3 * i, 3 * (i - 1), 3 * (i - 1) + 1, 3 * n };
                    dofi2 = new int[] { 0, 1, 0, i };
                    dofi3 = new int[] { 3 * i + 2, 3 * (i - 1) + 2, 3 * (i - 1) + 1, 3 * n + 1 };
                    dofi4 = new int[] { 1, 0, 1, i };
                }
                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(dofi1, dofi2));
                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(dofi3, dofi4));
            }

            // Closing joints for the last panel corner; the parity of n decides which cable ends
            // at top and which at bottom, matching the zigzag above.
            if (n % 2 == 1)
            {
                int[] dofn1 = { 3 * (n - 1) + 2, 3 * (n - 1) + 1, 3 * n };
                int[] dofn2 = { 0, 1, n };
                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(dofn1, dofn2));

                int[] dofm1 = { 3 * (n - 1), 3 * (n - 1) + 1, 3 * n + 1 };
                int[] dofm2 = { 1, 0, n };
                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(dofm1, dofm2));

            }
            else
            {
                int[] dofn1 = { 3 * (n - 1), 3 * (n - 1) + 1, 3 * n };
                int[] dofn2 = { 1, 0, n };
                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(dofn1, dofn2));

                int[] dofm1 = { 3 * (n - 1) + 2, 3 * (n - 1) + 1, 3 * n + 1 };
                int[] dofm2 = { 0, 1, n };
                constraints.Add(DRLinkConstraint.CreateMultipleJointConstraint(dofm1, dofm2));

            }

            // Velocities start at zero; PSI and PSII copy cable paths for display polylines.
            for (int i = 0; i < PT.Length; i++)
            {
                PSI[i] = new Point3d(PT[i]);
                VT[i] = new Vector3d(0.0, 0.0, 0.0);
                PSII[i] = new Point3d(PB[i]);
                VB[i] = new Vector3d(0.0, 0.0, 0.0);
            }
            // Adds preview polylines to the active Rhino document on every rebuild, in place of
            // those of the previous rebuild.
            foreach (Guid old in previews) RH.RhinoDoc.ActiveDoc.Objects.Delete(old, true);
            previews.Clear();
            Guid g = RH.RhinoDoc.ActiveDoc.Objects.AddPolyline(PSI);
            previews.Add(g);
            RH.RhinoApp.WriteLine(g.ToString());
            g = RH.RhinoDoc.ActiveDoc.Objects.AddPolyline(PSII);
            previews.Add(g);
            RH.RhinoApp.WriteLine(g.ToString());

            // Both cables take the L0 input as rest length; one shorter than their path (6.7 for
            // n = 3, l = 2) makes them start in tension.
            elements.Add(DRCableElement.CreateSlindingCableElement(3 * n, PT, L0, VT, dt));   //Crée un élement du model CABLE
            elements.Add(DRCableElement.CreateSlindingCableElement(3 * n + 1, PB, L0, VB, dt));   //Crée un élement du model CABLE

        }
        #endregion
    }
}
