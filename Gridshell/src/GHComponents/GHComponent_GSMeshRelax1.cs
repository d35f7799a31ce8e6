/*
 * Relaxes a gridshell's H and V laths as elastic beams by dynamic relaxation, then rebuilds its
 * diagonal laths with intersection nodes offset by a connection excentricity. When the RAZ boolean
 * toggles, SolveInstance reads the mesh and the parameters. It then has ELASTICA_MULTIPLE turn the
 * H and V polylines into beam elements, end spring supports and excentric H/V joints, and builds a
 * fresh DRRelax from them. On each later solve it runs up to CYCLES relaxation steps while rel.Ect
 * stays above rel.Eclim, records Ect in a history, and rebuilds the H and V polylines from the
 * relaxed positions. Intersection nodes of the D1 and D2 laths are then moved off the relaxed V
 * laths along the local normal, and every result goes to its output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

using Marsupilami;
using Marsupilami.DRModel;
using GH_IO.Serialization;
using Rhino.Collections;

namespace Gridshell.GHComponents
{
    public class GHComponent_GSMeshRelax1 : GH_Component
    {
        /// <summary>
        /// Latest value of the RAZ input; a reset happens whenever it differs from prevRAZ, so
        /// toggling the boolean either way restarts the relaxation.
        /// </summary>
        private bool RAZ = true;
        /// <summary>
        /// Defaults to false, so on the first solve a true RAZ triggers setup, while a false one
        /// leaves rel null and sets no outputs.
        /// </summary>
        private bool prevRAZ;

        /// <summary>
        /// H and V lath counts from the last reset; rel.Xt holds the H laths at 0..nH-1 and the V
        /// laths right after them, and the rebuild loops rely on that order.
        /// </summary>
        private int nH;
        private int nV;

        /// <summary>
        /// Relaxed H and V polylines, rebuilt from rel.Xt on every solve and indexed again when
        /// offsetting D1/D2 intersection nodes.
        /// </summary>
        private List<Polyline> polylines_H = new List<Polyline>();
        private List<Polyline> polylines_V = new List<Polyline>();
        /// <summary>
        /// Unrelaxed D1 and D2 polylines taken from the mesh at reset; here they only set the
        /// starting capacity of the offset lists.
        /// </summary>
        private List<Polyline> polylines_D1 = new List<Polyline>();
        private List<Polyline> polylines_D2 = new List<Polyline>();
        private List<Polyline> res = new List<Polyline>();

        /// <summary>
        /// Text rows filled by ELASTICA_MULTIPLE on reset: STR gets one row per node, CL two rows
        /// per lath.
        /// </summary>
        private List<string> STR;
        private List<string> CL;

        /// <summary>
        /// Maximum number of rel.Run steps per solve; like the other parameters it is read only on
        /// reset.
        /// </summary>
        private int CYCLES;

        /// <summary>
        /// Mesh from the last reset; its D1/D2 topology is read again on every solve, and it is
        /// passed unchanged to output 10.
        /// </summary>
        GHType_GSMesh data;

        /// <summary>
        /// History of rel.Ect: the value right after reset, then one more entry after each solve
        /// that started above Eclim.
        /// </summary>
        private List<double> Ec = new List<double>();

        /// <summary>
        /// Offset distance used both for the H/V joint constraints and for moving diagonal
        /// intersection nodes.
        /// </summary>
        double excentricity;

        /// <summary>
        /// Spring stiffnesses of the end supports; ELASTICA_MULTIPLE reads these fields directly,
        /// so they must be set before it runs.
        /// </summary>
        double kx;
        double ky;
        double kz;

        /// <summary>
        /// Model state built on reset; rel stays null until the first reset, and until then
        /// SolveInstance does nothing past the RAZ check.
        /// </summary>
        public DRElement[] elements;
        public List<DRConstraint> constraints;
        public DRRelax rel;

        /// <summary>
        /// Registers the name, nickname and description, and places the component in the Gridshell
        /// tab under the Relax panel.
        /// </summary>
        public GHComponent_GSMeshRelax1()
            : base("GSMesh - relax with ex", "GSMesh - relax with ex", "GSMesh Relax", "Gridshell", "Relax"){}

        /// <summary>
        /// Fixed identifier that saved Grasshopper definitions use to find this component, so it
        /// must not change.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{83A68C74-BE5E-46F2-A97D-105856580B67}"); } }
        public override GH_Exposure Exposure { get { return GH_Exposure.primary; } }

        /// <summary>
        /// Input order fixes the indices SolveInstance reads: 0 mesh, 1 excentricity, 2 to 4 spring
        /// stiffnesses, 5 cycle count, 6 RAZ.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "Holds the topological information of a mesh.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Excentricity", "ex", "Excentricty of connections", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("kx", "kx", "bearing spring", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("ky", "ky", "bearing spring", GH_ParamAccess.item, 100);
            pManager.AddNumberParameter("kz", "kz", "bearing spring", GH_ParamAccess.item, 100);

            // CYCLES and RAZ have no default value, so both must be connected before anything is
            // computed.
            pManager.AddIntegerParameter("CYCLES", "CYCLES", "Nombre de cycle", GH_ParamAccess.item);
            
            pManager.AddBooleanParameter("RAZ", "RAZ", "Restart", GH_ParamAccess.item);

            // All seven inputs are required, including those that have defaults.
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = false;
            pManager[3].Optional = false;
            pManager[4].Optional = false;
            pManager[5].Optional = false;
            pManager[6].Optional = false;
        }

        /// <summary>
        /// Output order must match the SetData indices at the end of SolveInstance: 0 info, 1 to 5
        /// relaxation trees, 6 energy history, 7 to 9 N, T and M trees, 10 mesh, 11 to 14
        /// polylines, 15 and 16 joint lines.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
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

            pManager.AddParameter(new GHParam_GSMesh());

            // H and V carry the relaxed laths; D1 and D2 carry the diagonals with their
            // intersection nodes offset.
            pManager.AddCurveParameter("Polylines", "H", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "V", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "D1", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddCurveParameter("Polylines", "D2", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);

            // HV and VD receive lines only from intersection nodes of the D2 laths.
            pManager.AddLineParameter("Polylines", "HV", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
            pManager.AddLineParameter("Polylines", "VD", "A list of polylines H/V/D1/D2", GH_ParamAccess.list);
        
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // RAZ is read first on every solve because it decides whether to rebuild; the other
            // inputs are read only on reset, so changing them has no effect until RAZ toggles.
            if (!DA.GetData(6, ref RAZ))return;

            if (RAZ != prevRAZ)
            {
                prevRAZ = RAZ;
                // The values printed here are those from the previous reset, or zero before the
                // first one, because the new inputs are read only afterwards.
                RhinoApp.WriteLine("================");
                RhinoApp.WriteLine("RAZ");
                RhinoApp.WriteLine(excentricity.ToString());
                RhinoApp.WriteLine(kx.ToString());
                RhinoApp.WriteLine(ky.ToString());
                RhinoApp.WriteLine(kz.ToString());

                // If an input is missing, the method returns with prevRAZ already updated, so no
                // outputs are set this solve and the reset is not retried until RAZ toggles again.
                if (!DA.GetData(0, ref data)) return;
                if (!DA.GetData(1, ref excentricity)) return;
                if (!DA.GetData(2, ref kx)) return;
                if (!DA.GetData(3, ref ky)) return;
                if (!DA.GetData(4, ref kz)) return;
                if (!DA.GetData(5, ref CYCLES)) return;

                // The code uses slots 0 to 3 as H, V, D1 and D2; only H and V become beam
                // elements.
                List<List<Polyline>> res = data.Value.GetXc();
                nH = res[0].Count;
                nV = res[1].Count;

                polylines_D1 = res[2];
                polylines_D2 = res[3];
                

                // dt is fixed at 1.00; the elements and constraints land in the public fields, and
                // the STR and CL rows are kept but sent to no output.
                ELASTICA_MULTIPLE(res[0], res[1], out elements, out constraints,excentricity, 1.00,out STR, out CL);
                // A new DRRelax replaces the previous one, so all earlier relaxation progress is
                // discarded.
                rel = new DRRelax(elements, constraints);

                Ec.Clear();
                Ec.Add(rel.Ect);
            }

            if (rel != null)
            {
                // Once Ect is at or below Eclim, no step runs and Ec stops growing, but all
                // outputs are still refreshed below.
                if (rel.Ect > rel.Eclim)
                {
                    // Runs at most CYCLES steps per solve and stops as soon as Ect drops below
                    // Eclim; with CYCLES zero or negative nothing runs, yet Ec still gains an
                    // entry.
                    for (int i = 0; i < CYCLES; i++)
                    {
                        rel.Run();
                        if (rel.Ect < rel.Eclim)
                        {
                            break;
                        }
                    }
                
                    Ec.Add(rel.Ect);
                }




                // Entry i of rel.Xt is H lath i for i < nH and V lath i - nH after that; each node
                // vector becomes a point of the rebuilt polyline.
                polylines_H = new List<Polyline>(nH);
                polylines_V = new List<Polyline>(nV);

                for (int i = 0; i < nH; i++)
                {
                    List<Point3d> pts = new List<Point3d>();

                    foreach (Vector3d vec in rel.Xt[i])
                    {
                        pts.Add(new Point3d(vec));
                    }

                    polylines_H.Add(new Polyline(pts));
                }

                for (int i = 0; i < nV; i++)
                {
                    List<Point3d> pts = new List<Point3d>();

                    foreach (Vector3d vec in rel.Xt[nH + i])
                    {
                        pts.Add(new Point3d(vec));
                    }

                    polylines_V.Add( new Polyline(pts));
                }



                // Diagonal topology comes from the mesh; nodes that are not intersections keep
                // their stored positions, which the relaxation does not move.
                List<GSPolyline> D1 = data.Value.GetGSPolylines("D1");
                List<GSPolyline> D2 = data.Value.GetGSPolylines("D2");
                List<Polyline> polylines_D1_with_ex = new List<Polyline>(this.polylines_D1.Count);
                List<Polyline> polylines_D2_with_ex = new List<Polyline>(this.polylines_D2.Count);

                List<Curve> curves_H = new List<Curve>(polylines_H.Count);
                List<Curve> curves_V = new List<Curve>(polylines_V.Count);

                List<Line> HV = new List<Line>();
                List<Line> VD = new List<Line>();


                // Each D1 node is either copied as it is or, for an intersection node, replaced by
                // a point offset from the relaxed V lath.
                for (int i = 0; i < D1.Count; i++)
                {
                    Polyline D1_with_ex = new Polyline(D1[i].Count);

                    for (int j = 0; j < D1[i].Count; j++)
                    {
                        if (!D1[i][j].isINT())
                        {
                            D1_with_ex.Add(D1[i][j].Point.Value);
                        }
                        else
                        {
                            // The code treats slave node 0 as lying on an H lath and slave node 1
                            // on a V lath; their Num values are 1-based, hence the minus one, and
                            // index the relaxed polylines.
                            int master_pl_index = D1[i][j].MasterNode.SlaveNodes[0].GSPolyline.Num - 1;
                            int master_pt_index = D1[i][j].MasterNode.SlaveNodes[0].Num - 1;
                            int slave_pl_index = D1[i][j].MasterNode.SlaveNodes[1].GSPolyline.Num - 1;
                            int slave_pt_index = D1[i][j].MasterNode.SlaveNodes[1].Num - 1;

                            // A degree-3 curve through the relaxed H lath gives a smooth tangent
                            // at the node, which the polyline's straight segments do not.
                            Curve z0 = Curve.CreateInterpolatedCurve(polylines_H[master_pl_index], 3);
                            double t0; z0.ClosestPoint(polylines_H[master_pl_index][master_pt_index], out t0);
                            Vector3d T0 = z0.TangentAt(t0);

                            curves_H.Add(z0);

                            // Same for the V lath; the two tangents span the local surface at the
                            // joint.
                            Curve z1 = Curve.CreateInterpolatedCurve(polylines_V[slave_pl_index], 3);
                            double t1; z1.ClosestPoint(polylines_V[slave_pl_index][slave_pt_index], out t1);
                            Vector3d T1 = z1.TangentAt(t1);

                            curves_V.Add(z1);

                            // new temp point 
                            Vector3d n = Vector3d.CrossProduct(T0, T1);
                            // The normal is the unit cross product of the H and V tangents, so the
                            // order of the two factors decides on which side the offset goes.
                            n.Unitize();

                            // Example: T0 = (1,0,0) and T1 = (0,1,0) give n = (0,0,1), so with
                            // excentricity 0.1 a V node at (2,3,5) becomes (2,3,4.9).
                            var toadd = polylines_V[slave_pl_index][slave_pt_index] - excentricity * n;
                            D1_with_ex.Add(toadd);

                           
                        }
                    }
                   
                    // The finished diagonal has one point per node of the mesh diagonal, in the
                    // same order.
                    polylines_D1_with_ex.Add(D1_with_ex);
                }

                

                // D2 follows the same steps as D1, and each intersection node also adds a line
                // from its H node to its V node and one from the V node to the offset point.
                for (int i = 0; i < D2.Count; i++)
                {
                    // The constructor argument is only the starting capacity; the polyline still
                    // grows to hold every node added.
                    Polyline D2_with_ex = new Polyline(D2[i].Count-2);

                    for (int j = 0; j < D2[i].Count; j++)
                    {
                        if (!D2[i][j].isINT()) 
                        {
                            D2_with_ex.Add(D2[i][j].Point.Value);
                        }
                        else
                        {
                            int master_pl_index = D2[i][j].MasterNode.SlaveNodes[0].GSPolyline.Num - 1;
                            int master_pt_index = D2[i][j].MasterNode.SlaveNodes[0].Num - 1;
                            int slave_pl_index = D2[i][j].MasterNode.SlaveNodes[1].GSPolyline.Num - 1;
                            int slave_pt_index = D2[i][j].MasterNode.SlaveNodes[1].Num - 1;

                            Curve z0 = Curve.CreateInterpolatedCurve(polylines_H[master_pl_index], 3);
                            double t0; z0.ClosestPoint(polylines_H[master_pl_index][master_pt_index], out t0);
                            Vector3d T0 = z0.TangentAt(t0);

                            curves_H.Add(z0);

                            Curve z1 = Curve.CreateInterpolatedCurve(polylines_V[slave_pl_index], 3);
                            double t1; z1.ClosestPoint(polylines_V[slave_pl_index][slave_pt_index], out t1);
                            Vector3d T1 = z1.TangentAt(t1);
                            curves_V.Add(z1);

                            // new temp point 
                            Vector3d n = Vector3d.CrossProduct(T0, T1);
                            n.Unitize();

                            var toadd = polylines_V[slave_pl_index][slave_pt_index] - excentricity * n;
                            D2_with_ex.Add(toadd);

                            // line
                            HV.Add(new Line(polylines_H[master_pl_index][master_pt_index],
                                            polylines_V[slave_pl_index][slave_pt_index]));
                            // VD spans the offset itself, so its length equals the absolute
                            // excentricity whenever n was unitized.
                            VD.Add(new Line(polylines_V[slave_pl_index][slave_pt_index],
                                            toadd));
                           
                        }
                    }
                   
                    polylines_D2_with_ex.Add(D2_with_ex);
                }

                // Once rel exists, all outputs are set on every solve, even when no relaxation
                // step ran.
                DA.SetDataList(0, rel.Info());

                DA.SetDataTree(1,  rel.GHTree_Xi());
                DA.SetDataTree(2, rel.GHTree_Xt());
                DA.SetDataTree(3, rel.GHTree_Vt());
                DA.SetDataTree(4, rel.GHTree_LMt());
                DA.SetDataTree(5, rel.GHTree_Rt());

                // The full energy history since the last reset, one value per entry.
                DA.SetDataList(6, Ec);

                DA.SetDataTree(7, rel.GHTree_N());
                DA.SetDataTree(8, rel.GHTree_T());
                DA.SetDataTree(9, rel.GHTree_M());

                // The input mesh is passed through unchanged.
                DA.SetData(10, data);

                DA.SetDataList(11, polylines_H);
                DA.SetDataList(12, polylines_V);
                DA.SetDataList(13, polylines_D1_with_ex);
                DA.SetDataList(14, polylines_D2_with_ex);
                
                DA.SetDataList(15, HV);
                DA.SetDataList(16, VD);
                



            }
        }

        /// <summary>
        /// Builds one beam element per lath, with the H laths numbered 0..nH-1 and then the V laths
        /// numbered nH..nH+nV-1. Both ends of each lath sit on bearing springs (kx, ky, kz), and
        /// coincident H/V nodes get an excentric joint. STR and CL receive tab-separated text rows
        /// describing the nodes and the end supports.
        /// </summary>
        public void ELASTICA_MULTIPLE(
            List<Polyline> polylines_H,
            List<Polyline> polylines_V,
            out DRElement[] elements,
            out List<DRConstraint> constraints,
            double excentricity,
            double dt,
            out List<string> STR,
            out List<string> CL)
        {
            // The text lists and the constraint list are created fresh on each call, and elements
            // gets one slot per lath.
            CL = new List<string>();
            STR = new List<string>();

            constraints = new List<DRConstraint>();

            // These locals shadow the fields of the same names and are taken from the polylines
            // passed in.
            int nH = polylines_H.Count;
            int nV = polylines_V.Count;

            int N = nH + nV;

            int Nn;

            Vector3d[] xyz;

            int[][] fb;

            double[] dist;

            Vector3d[] offsets;

            Polyline poly;
            // z stays 0, so every node offset passed to the beam element is the zero vector.
            double z = 0.0;

            elements = new DRElement[N];

            #region H                          
            // Each H lath j becomes element j; this numbering is what SolveInstance relies on when
            // reading rel.Xt.
            for (int j = 0; j < nH; j++)
            {
                poly = polylines_H[j];

                // Each lath needs at least two nodes, since dist has Nn - 1 entries and both ends
                // receive a spring.
                Nn = poly.Count;
                xyz = new Vector3d[Nn];

                fb = new int[Nn][];
                dist = new double[Nn - 1];

                offsets = new Vector3d[Nn];

                // Create and populate the coordinate array
                for (int i = 0; i < Nn; i++)
                    xyz[i] = new Vector3d(poly[i]);

                // Fixation array
                for (int i = 0; i < Nn; i++)
                    fb[i] = new int[] { 1, 1, 1 };

                // Rotational array 
                for (int i = 0; i < Nn; i++)
                    offsets[i] = new Vector3d(0, 0, z);


                // Distance array
                for (int i = 0; i < Nn - 1; i++)
                    dist[i] = poly[i].DistanceTo(poly[i + 1]);

                fb[0] = new int[] { 0, 0, 0 };
                fb[Nn - 1] = new int[] { 0, 0, 0 };

                // Export elements 
                elements[j] = DRBeamElement.CreateSimpleBeamElement(j,
                    xyz,
                    dist,
                    offsets,
                    dt);

                // Fixation constraints
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(j, 0, xyz[0], kx, ky, kz));
                // Only the first and last nodes are held, on the bearing springs kx, ky and kz, in
                // position but not in rotation.
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(j, Nn - 1, xyz[Nn - 1], kx, ky, kz));

                // Export to excel
                for (int i = 0; i < Nn; i++)
                {
                    // One STR row per node: 1-based lath and node numbers, the coordinates twice,
                    // a zero and the node offset, then a fixed set of numeric columns.
                    var op = String.Format("{0}\t{1}\t", (j + 1), (i + 1))
                           + String.Format("{0:F6}\t{1:F6}\t{2:F6}\t", xyz[i].X, xyz[i].Y, xyz[i].Z)
                           + String.Format("{0:F6}\t{1:F6}\t{2:F6}\t", xyz[i].X, xyz[i].Y, xyz[i].Z)
                           + String.Format("{0:F6}\t{1:F6}\t{2:F6}\t{3:F6}\t", 0, offsets[i].X, offsets[i].Y, offsets[i].Z)
                           + String.Format("{0:E3}\t{1:E3}\t{2:E3}\t{3:E3}\t{4}", 25, 7.908, 0.04233, 2.1, 1);

                    STR.Add(op);
                }

                // CL gets two rows per lath, one for node 1 and one for node Nn, matching the two
                // spring supports; the remaining columns are constant.
                var a0 = String.Format("{0}\t", (j + 1))
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0:F2}\t", 0)
                + String.Format("{0:F2}", 0);

                var a1 = String.Format("{0}\t", (j + 1))
                       + String.Format("{0}\t", Nn)
                       + String.Format("{0}\t", 1)
                       + String.Format("{0}\t", 1)
                       + String.Format("{0}\t", 1)
                       + String.Format("{0:F2}\t", 0)
                       + String.Format("{0:F2}", 0);

                CL.Add(a0);
                CL.Add(a1);

            }
            #endregion

            #region V

            // V laths repeat the H steps, with element and row numbers shifted by nH, which is why
            // SolveInstance reads them from rel.Xt at nH + j.
            for (int j = 0; j < nV; j++)
            {
                poly = polylines_V[j];
                Nn = poly.Count;

                xyz = new Vector3d[Nn];

                fb = new int[Nn][];
                dist = new double[Nn - 1];

                offsets = new Vector3d[Nn];

                // Create and populate the coordinate array
                for (int i = 0; i < Nn; i++)
                    xyz[i] = new Vector3d(poly[i]);

                // Fixation array
                for (int i = 0; i < Nn; i++)
                    fb[i] = new int[] { 1, 1, 1 };

                // Rotational array 
                for (int i = 0; i < Nn; i++)
                    offsets[i] = new Vector3d(0, 0, z);


                // Distance array
                for (int i = 0; i < Nn - 1; i++)
                    dist[i] = poly[i].DistanceTo(poly[i + 1]);

                fb[0] = new int[] { 0, 0, 0 };
                fb[Nn - 1] = new int[] { 0, 0, 0 };

                // Export elements 
                elements[nH + j] = DRBeamElement.CreateSimpleBeamElement(nH + j,
                    xyz,
                    dist,
                    offsets,
                    dt);

                // Fixation constraints
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(nH + j, 0, xyz[0], kx, ky, kz));
                // The last node gets the same spring support as the first.
                constraints.Add(DRMechanicalConstraint.CreateSpringConstraint(nH + j, Nn - 1, xyz[Nn - 1], kx, ky, kz));

                // Export to excel
                for (int i = 0; i < Nn; i++)
                {
                    // Row numbering continues after the H laths, so V lath j is written as lath nH
                    // + j + 1.
                    var op = String.Format("{0}\t{1}\t", (nH + j + 1), (i + 1))
                           + String.Format("{0:F6}\t{1:F6}\t{2:F6}\t", xyz[i].X, xyz[i].Y, xyz[i].Z)
                           + String.Format("{0:F6}\t{1:F6}\t{2:F6}\t", xyz[i].X, xyz[i].Y, xyz[i].Z)
                           + String.Format("{0:F6}\t{1:F6}\t{2:F6}\t{3:F6}\t", 0, offsets[i].X, offsets[i].Y, offsets[i].Z)
                           + String.Format("{0:E3}\t{1:E3}\t{2:E3}\t{3:E3}\t{4}", 25, 7.908, 0.04233, 2.1, 1);

                    STR.Add(op);
                }


                var a0 = String.Format("{0}\t", (nH + j + 1))
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0:F2}\t", 0)
                + String.Format("{0:F2}", 0);

                var a1 = String.Format("{0}\t", (nH + j + 1))
                + String.Format("{0}\t", Nn)
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0}\t", 1)
                + String.Format("{0:F2}\t", 0)
                + String.Format("{0:F2}", 0);

                CL.Add(a0);
                CL.Add(a1);
            }
            #endregion


            #region Linkages

            // Hpts and Vpts record each matched H and V node pair, in the same order as the link
            // constraints added below.
            List<Int32[]> Hpts = new List<Int32[]>(0);
            List<Int32[]> Vpts = new List<Int32[]>(0);
            Polyline pH, pV;
            Int32 nptsH, nptsV;

            // Every H node is compared with every node of every V lath, so the cost grows with the
            // product of the two node totals.
            for (int h = 0; h < nH; h++)
            {
                pH = polylines_H[h];
                nptsH = pH.Count;
                for (int i = 0; i < nptsH; i++)
                {
                    for (int v = 0; v < nV; v++)
                    {
                        pV = polylines_V[v];
                        nptsV = pV.Count;

                        for (int j = 0; j < nptsV; j++)
                        {
                            // Nodes closer than 1e-3 model units are treated as the same joint.
                            if (pH[i].DistanceTo(pV[j]) < 1e-3)
                            {
                                Hpts.Add(new Int32[] { h, i });
                                Vpts.Add(new Int32[] { v, j });
                                 
                                // Links element h node i to element nH + v node j; e.g. with nH =
                                // 4, H lath 2 node 5 meeting V lath 0 node 3 links element 2 with
                                // element 4.
                                constraints.Add(DRLinkConstraint.CreateExcentricSingleJointConstraint(h, i, nH + v, j,excentricity));
                                // break leaves only the loop over this V lath's nodes, so an H
                                // node links to at most one node per V lath but may link to
                                // several V laths.
                                break;
                            }
                        }
                    }
                }
            }
            #endregion Linkages

        }
    }
}
