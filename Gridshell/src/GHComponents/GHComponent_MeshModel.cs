/*
 * Grasshopper component that turns four families of curves (H, V, D1, D2) and a mesh size into a
 * GSMesh, projects its node table onto a plane given by an origin and two vectors, and outputs two
 * sets of polylines per direction. When both brep inputs are supplied, it also builds a facet on
 * every node, computes facet normals against the gsDomain brep, runs a snow load case, and outputs
 * facets, normals, node points, load magnitudes and the mesh itself. Each solve that gets past the
 * input checks ends by writing a GSA definition file into the given directory. GetFacetContour is
 * a separate helper that gathers the centroids of the complete quads around one grid node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.UI;

using Gridshell.Tools;
using Gridshell.GSModel;
using Gridshell.GHData;

namespace Gridshell.GHComponents
{
    /// <summary>
    /// Gridshell_Model is in charge of modelling a mesh
    /// </summary>
    public class GHComponent_MeshModel : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshModel class.
        /// </summary>
        public GHComponent_MeshModel()
            : base("Model - Old", "Model - Old",
            "Modelisation du GS. Attention : mettre en shortestlist",
            "Gridshell", "Model")
        {
            //The expiration date of the plugin
            GridshellInfo gs = new GridshellInfo();
            if (DateTime.Now > gs.expirationDate)
                // the grasshopper component should fail if the expirationDate is reached
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{284A6F62-14F5-41F9-BFB4-263B48BFD18F}"); }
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
            pManager.AddCurveParameter("Polylines H", "H", "The H polylines of the mesh", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines V", "V", "The V polylines of the mesh", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines D1", "D1", "The D1 polylines of the mesh", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines D2", "D2", "The D2 polylines of the mesh", GH_ParamAccess.list);
            // Input indexes used by SolveInstance: 0 to 3 are the curve lists, 4 is w, 5 to 7 are
            // the projection frame, 8 is the export directory, 9 is the normals brep and 10 is the
            // load brep.
            pManager.AddNumberParameter("w", "w", "The mesh size", GH_ParamAccess.item);
            pManager.AddPointParameter("Origin", "proj_O", "Origine du plan de projection du maillage", GH_ParamAccess.item);
            pManager.AddVectorParameter("Vector H", "proj_H", "Vecteur H du plan de projection du maillage", GH_ParamAccess.item);
            pManager.AddVectorParameter("Vector V", "proj_V", "Vecteur V du plan de projection du maillage", GH_ParamAccess.item);
            pManager.AddTextParameter("Path", "Path", "Path", GH_ParamAccess.item);
            pManager.AddBrepParameter("gsDomain", "gsDomain", "gsDomain pour le calcul des normales des facettes", GH_ParamAccess.item);
            pManager.AddBrepParameter("Load Brep", "Load Brep", "The domain used for the load", GH_ParamAccess.item);
            // Only the first three inputs get an explicit flag; the others keep their default
            // setting.
            pManager[0].Optional = false;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Outputs 0 to 3 receive the GetX0 polylines and outputs 4 to 7 the GetXc polylines,
            // each in the order H, V, D1, D2. Outputs 8 to 12 are filled only inside the brep
            // branch of SolveInstance.
            pManager.Register_CurveParam("Polylines H", "X0_H", "The polylines of the H direction");
            pManager.Register_CurveParam("Polylines V", "X0_V", "The polylines of the V direction");
            pManager.Register_CurveParam("Polylines D1", "X0_D1", "The polylines of the D1 direction");
            pManager.Register_CurveParam("Polylines D2", "X0_D2", "The polylines of the D2 direction");
            pManager.Register_CurveParam("Polylines H", "Xc_H", "The polylines of the H direction");
            pManager.Register_CurveParam("Polylines V", "Xc_V", "The polylines of the V direction");
            pManager.Register_CurveParam("Polylines D1", "Xc_D1", "The polylines of the D1 direction");
            pManager.Register_CurveParam("Polylines D2", "Xc_D2", "The polylines of the D2 direction");
            pManager.Register_BRepParam("Facets", "Facets", "Facets");
            pManager.Register_VectorParam("Normals", "Normals", "Normals");
            pManager.Register_PointParam("FacetCenter", "FacetCenter", "FacetCenter");
            pManager.Register_DoubleParam("FacetLoad", "FacetLoad", "FacetLoad");
            pManager.RegisterParam(new GHParam_GSMesh(), "GSMesh", "GSMesh", "Holds the topological information of a mesh.");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Declaration
            /* CONSTANTES */
            double w = 1;
            /* VARIABLES */
            Point3d proj_O = new Point3d();
            Vector3d proj_H = new Vector3d();
            Vector3d proj_V = new Vector3d();
            Vector3d D1 = new Vector3d();
            Vector3d D2 = new Vector3d();
            List<Curve> polylines_H = new List<Curve>();
            List<Curve> polylines_V = new List<Curve>();
            List<Curve> polylines_D1 = new List<Curve>();
            List<Curve> polylines_D2 = new List<Curve>();
            #endregion
            Brep domain = null;
            Brep loadDomain = null;
            #region Get Data
            // Each of these early returns leaves every output unset. The preset w of 1 is replaced
            // by the input value when the read succeeds.
            if (!DA.GetData(4, ref w)) { return; }
            if (!DA.GetData(5, ref proj_O)) { return; }
            if (!DA.GetData(6, ref proj_H)) { return; }
            if (!DA.GetData(7, ref proj_V)) { return; }
            // This prefix is kept when input 8 supplies no value. The file name is appended
            // directly to it later, so any path given must end with a directory separator.
            string path = "C:\\Documents and Settings\\Administrateur\\Mes documents\\";
            DA.GetData(8, ref path);
            // The non-short-circuit & reads all four lists. The component stops unless every one
            // of the four reads reports success.
            if (!(DA.GetDataList(0, polylines_H) & DA.GetDataList(1, polylines_V) & DA.GetDataList(2, polylines_D1) & DA.GetDataList(3, polylines_D2)))
            { return; }
            #endregion
            List<Polyline> pLLH = new List<Polyline>();
            List<Polyline> pLLV = new List<Polyline>();
            List<Polyline> pLLD1 = new List<Polyline>();
            List<Polyline> pLLD2 = new List<Polyline>();
            // One Polyline is reused as the out target. Curves that TryGetPolyline cannot convert
            // are dropped without a message, so each pLL list can be shorter than its input list.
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

            // Diagonal directions are taken as the unitized sum and difference of the unit frame
            // vectors. For example, proj_H (1,0,0) and proj_V (0,1,0) give D1 ≈ (0.707,0.707,0)
            // and D2 ≈ (0.707,-0.707,0).
            proj_H.Unitize();
            proj_V.Unitize();
            D1 = proj_H + proj_V;
            D1.Unitize();
            D2 = proj_H - proj_V;
            D2.Unitize();

            #region	Constructeur et génération de l'objet GSMesh
            // The node table is projected onto the plane before the polylines are read back. GetX0
            // receives the same origin and vectors, while GetXc takes none.
            GSMesh mesh = new GSMesh(pLLH, pLLV, pLLD1, pLLD2, w);
            mesh.ProjectNodeTable(proj_O, proj_H, proj_V);
            List<List<Polyline>> PL_X0 = new List<List<Polyline>>();
            PL_X0 = mesh.GetX0(proj_O, proj_H, proj_V);
            List<List<Polyline>> PL_Xc = new List<List<Polyline>>();
            PL_Xc = mesh.GetXc();
            
            DA.SetDataList(0, PL_X0[0]);
            DA.SetDataList(1, PL_X0[1]);
            DA.SetDataList(2, PL_X0[2]);
            DA.SetDataList(3, PL_X0[3]);

            DA.SetDataList(4, PL_Xc[0]);
            DA.SetDataList(5, PL_Xc[1]);
            DA.SetDataList(6, PL_Xc[2]);
            DA.SetDataList(7, PL_Xc[3]);
            #endregion

            #region test partie 1
            // The first dimension of GSNodeTable is treated as the H count and the second as the V
            // count. These bounds drive the load loop below, and the remark shows them, for
            // example "T : 10x12".
            int DimV = mesh.GSNodeTable.GetLength(1);
            int DimH = mesh.GSNodeTable.GetLength(0);

            List<Brep> PL_fck = new List<Brep>();
            List<Vector3d> PL_NRM = new List<Vector3d>();
            List<Point3d> PL_PT = new List<Point3d>();
            List<double> PL_fckLoad = new List<double>();
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "T : "+ DimH + "x"+DimV);

            double totalLoad = 0;
            GSFacet fck;

            // The & evaluates both GetData calls. Facets and loads are computed only when both
            // breps are present; otherwise outputs 8–12 stay unset while the export below still
            // runs.
            if (DA.GetData(9, ref domain) & DA.GetData(10, ref loadDomain))
            {
                
                // foreach walks every cell of the 2D table; null cells are grid positions without
                // a node. Each facet is attached to its node before its normal is set, and the
                // load loop later reads it back through node.Facet.
                foreach (GSMasterNode node in mesh.GSNodeTable)
                {
                    if (node != null)
                    {
                        // 0.01 is passed to the facet constructor. The same figure is passed to
                        // the second LC_Snow call.
                        fck = new GSFacet(node, mesh.GSNodeTable, 0.01);
                        node.Facet = fck;
                        fck.SetFacetNormal(domain, w);
                    }
                }

                // The load case is numbered 1 and gets fixed text labels.
                GSLoadCase lc_1 = new GSLoadCase(1, "pouet", "pouet");

                // Two LC_Snow overloads run in sequence with the same downward vector of length
                // 10. The second also takes loadDomain, an upward unit vector and 0.01. nodeLoads
                // is read only after both calls.
                lc_1.LC_Snow(mesh.GSNodeTable, new Vector3d(0, 0, -10));
                lc_1.LC_Snow(mesh.GSNodeTable, new Vector3d(0, 0, -10), loadDomain, new Vector3d(0,0,1), 0.01);

                // The loop uses indexes rather than foreach so that the same (i, j) addresses both
                // GSNodeTable and nodeLoads.
                for (int i = 0; i < DimH; i++)
                {
                    for (int j = 0; j < DimV; j++)
                    {
                        GSMasterNode masterNode = mesh.GSNodeTable[i, j];
                        // Facet is assigned above for every non-null node, so the null test on
                        // Surface is the one that filters out nodes without a facet surface.
                        if (masterNode != null && masterNode.Facet.Surface != null)
                        {
                            // Nodes with no load value are left out of all four lists and reported
                            // on the Rhino command line. Because the four lists are appended
                            // together, index k in each of them refers to the same node.
                            if (lc_1.nodeLoads[i, j].HasValue)
                            {
                                PL_fck.Add(masterNode.Facet.Surface);
                                PL_NRM.Add(masterNode.Facet.Normal);
                                PL_PT.Add(masterNode.Point);
                                // The magnitude of the load vector is stored, so the sign and
                                // direction are lost; a load of (0,0,-10) is recorded as 10. The
                                // same value is added to totalLoad, which is printed after the
                                // loop.
                                PL_fckLoad.Add(lc_1.nodeLoads[i, j].Value.Length);
                                totalLoad += lc_1.nodeLoads[i, j].Value.Length;
                            }
                            else
                            {
                                Rhino.RhinoApp.WriteLine("No projectio");
                            }
                        }
                    }
                }
                Rhino.RhinoApp.WriteLine("Total : " + totalLoad);

                DA.SetDataList(8, PL_fck);
                DA.SetDataList(9, PL_NRM);
                DA.SetDataList(10, PL_PT);
                DA.SetDataList(11, PL_fckLoad);
                // The GSMesh output is set only in this branch, so it stays empty when either brep
                // is missing.
                DA.SetData(12, new GHType_GSMesh(mesh));
            }
            #endregion
            #region test partie 2 - GSA export
            // The export runs whether or not the breps were supplied, using the projected mesh and
            // the same frame.
            GSStructuralAnalysis_GSA gsaExport = new GSStructuralAnalysis_GSA(mesh, proj_O, proj_H, proj_V);
            gsaExport.WriteGSADefinition(path + "IMP_GSADefinitionFromGH.gwa");
            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Export réussi : " + path + "IMP_GSADefinitionFromGH.gwa");
            #endregion
        }
        
        /// <summary>
        /// For interior node (u, v), the method tests up to four quads in turn: toward +v then +u,
        /// +u then -v, -v then -u, and -u then +v. Each quad whose four corners in TT are non-null
        /// adds its centroid, so the result holds 0 to 4 points. Border nodes always return an
        /// empty list.
        /// </summary>
        public List<Point3d> GetFacetContour(GSMasterNode masterNode, Point3d?[,] TT)
        {
            int u = masterNode.Row;
            int v = masterNode.Column;
            int DimV = TT.GetLength(1);
            int DimH = TT.GetLength(0);
            List<Point3d> Centroids = new List<Point3d>();
            bool NotCheckedFacet = false;

            // This range check keeps u±1 and v±1 inside the array; with DimH = 4, only u = 1 and u
            // = 2 pass. For example, a node at (0, 2) skips every quad.
            if (u > 0 && u < DimH - 1 && v > 0 && v < DimV - 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, u + "x" + v);
                if (TT[u, v] != null && TT[u, v + 1] != null && TT[u + 1, v + 1] != null && TT[u + 1, v] != null)
                {
                    // The casts from Point3d? come after the four null checks of the same
                    // condition.
                    Centroids.Add(RHFunctions.Centroid(new List<Point3d>(new Point3d[4] { (Point3d)TT[u, v], (Point3d)TT[u, v + 1], (Point3d)TT[u + 1, v + 1], (Point3d)TT[u + 1, v] })));
                }
                else
                {
                    // NotCheckedFacet becomes true as soon as any of the four quads is incomplete.
                    NotCheckedFacet = true;
                }

                if (TT[u, v] != null && TT[u + 1, v] != null && TT[u + 1, v - 1] != null && TT[u, v - 1] != null)
                {
                    Centroids.Add(RHFunctions.Centroid(new List<Point3d>(new Point3d[4] { (Point3d)TT[u, v], (Point3d)TT[u + 1, v], (Point3d)TT[u + 1, v - 1], (Point3d)TT[u, v - 1] })));
                }
                else
                {
                    NotCheckedFacet = true;
                }

                if (TT[u, v] != null && TT[u, v - 1] != null && TT[u - 1, v - 1] != null && TT[u - 1, v] != null)
                {
                    Centroids.Add(RHFunctions.Centroid(new List<Point3d>(new Point3d[4] { (Point3d)TT[u, v], (Point3d)TT[u, v - 1], (Point3d)TT[u - 1, v - 1], (Point3d)TT[u - 1, v] })));
                }
                else
                {
                    NotCheckedFacet = true;
                }

                if (TT[u, v] != null && TT[u - 1, v] != null && TT[u - 1, v + 1] != null && TT[u, v + 1] != null)
                {
                    Centroids.Add(RHFunctions.Centroid(new List<Point3d>(new Point3d[4] { (Point3d)TT[u, v], (Point3d)TT[u - 1, v], (Point3d)TT[u - 1, v + 1], (Point3d)TT[u, v + 1] })));
                }
                else
                {
                    NotCheckedFacet = true;
                }

                // The remark is posted only when all four quads contributed a centroid.
                if (!NotCheckedFacet)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "10");
                }
            }
            return Centroids;
        }
    }
}
