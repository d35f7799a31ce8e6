/*
 * Builds the facet around one master node of a node grid: the region bounded by edge midpoints and
 * centroids of the neighbouring nodes, together with its area, normal and surface. The constructor
 * reads the 3x3 neighbourhood of the node from the grid table and cuts it into four 2x2 quarters,
 * each starting at the node. It classifies each quarter by which neighbours exist, builds that
 * quarter's outline points, and chains the inner points of the four quarters into one closed
 * contour. Area and normal come either from that contour or, in the second constructor, from the
 * closest point on a given surface. Surface, ContourCrv and, while unset, Area are computed on
 * first read from the stored points.
 */
using Gridshell.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Gridshell.GSModel
{
    /// <summary>
    /// Most state is fixed by the constructor; only Normal can be set afterwards, and the public
    /// Set methods recompute area or normal from the stored contour.
    /// </summary>
    public class GSFacet
    {
        // Private Declarations
        private double tolerance;
        /// <summary>
        /// The node the facet surrounds; its Point is the reference point for the area routines and
        /// the point projected onto the surface for the normal.
        /// </summary>
        private GSMasterNode masterNode;
       
        /// <summary>
        /// 3x3 window of the grid centred on the master node: F[1,1] is the node itself and
        /// F[1+dr,1+dc] is T[row+dr,column+dc], while cells outside the grid stay null.
        /// </summary>
        private GSMasterNode[,] F;
        /// <summary>
        /// Closed outline of the whole facet, built from the inner points of the four quarters; its
        /// last point repeats its first.
        /// </summary>
        private List<Point3d> facet_pts;
        /// <summary>
        /// Built on first read of ContourCrv from facet_pts; since the field is public, a value
        /// assigned from outside is returned as is.
        /// </summary>
        public Polyline contour_crv;
        private Brep facet_srf;
        /// <summary>
        /// Zero is read by the Area getter as not yet computed.
        /// </summary>
        private double facet_area;
        /// <summary>
        /// In the second constructor this stays the zero vector if the surface projection fails.
        /// </summary>
        private Vector3d facet_normal;
        
        /// <summary>
        /// Four 2x2 quarters of F, each with the master node at [0,0], its same-row neighbour at
        /// [0,1], its same-column neighbour at [1,0] and the diagonal at [1,1].
        /// </summary>
        private GSMasterNode[][,] SF;
        /// <summary>
        /// Typology code per quarter, or an empty string when no outline could be built for it.
        /// </summary>
        private string[] typology;
        /// <summary>
        /// Outline points per quarter, always starting at the master point when not empty.
        /// </summary>
        private List<Point3d>[] subfacet_pts;
        private Brep[] subfacet_srf;

        /// <summary>
        /// True only when all four quarters are typology "4", which means all eight surrounding
        /// grid cells hold a node.
        /// </summary>
        private bool type;
        private double curvature;
        private double distortion;

        // Public Declarations
        public GSFacet(GSMasterNode masterNode, GSMasterNode[,] T, double tolerance)
        {
            this.masterNode = masterNode;
            this.tolerance = tolerance;
            typology = new string[4];
            subfacet_pts = new List<Point3d>[4];
            subfacet_srf = new Brep[4];
            facet_pts = new List<Point3d>();
            // Per-quarter (dirH, dirV): dirH has the sign of the quarter's column step, while dirV
            // has the opposite sign of its row step (quarter 0 steps to row +1 but gets dirV -1).
            int[,] direction = new int[,] { { +1, -1 }, { -1, -1 }, { -1, +1 }, { +1, +1 } };
            F = this.GetFacetTable(masterNode, T);
            SF = this.GetSubFacets(F);
            for (int i = 0; i < 4; i++)
            {
                typology[i] = this.GetSubFacetTypology(SF[i], direction[i, 0], direction[i, 1], out subfacet_pts[i]);
                // Keeps points 1..Count-2: the first is the master point and the last is skipped.
                // With four full quarters the contour runs midpoint(column+1), centroid 0,
                // midpoint(row+1), centroid 1, midpoint(column-1), centroid 2, midpoint(row-1),
                // centroid 3, so each shared edge midpoint enters once. An empty quarter gives a
                // negative bound and adds nothing.
                for (int j = 1; j < subfacet_pts[i].Count - 1; j++)
                {
                    facet_pts.Add(subfacet_pts[i][j]);
                }
            }
            // Closes the contour for the polyline and the area routines; this needs at least one
            // quarter to have contributed a point.
            facet_pts.Add(facet_pts[0]);
            // Sets both area and normal, so the Area getter finds a nonzero value and does not
            // recompute.
            this.SetFacetAreaVector();
            // The flag is reset to true on each pass and the first code other than "4" sets it
            // false and stops, so it ends true only if all four codes are "4".
            foreach(string type in typology)
            {
                this.type = true;
                if(type != "4")
                {
                    this.type = false;
                    break;
                }
            }
        }
        /// <summary>
        /// Same construction as the first constructor, except that the normal is taken from srf
        /// near the master node and the area is left for the Area getter to compute.
        /// </summary>
        public GSFacet(GSMasterNode masterNode, GSMasterNode[,] T, Brep srf, double tolerance)        
        {
            this.masterNode = masterNode;
            this.tolerance = tolerance;
            typology = new string[4];
            subfacet_pts = new List<Point3d>[4];
            subfacet_srf = new Brep[4];
            facet_pts = new List<Point3d>();
            int[,] direction = new int[,] { { +1, -1 }, { -1, -1 }, { -1, +1 }, { +1, +1 } };
            F = this.GetFacetTable(masterNode, T);
            SF = this.GetSubFacets(F);
            for (int i = 0; i < 4; i++)
            {
                typology[i] = this.GetSubFacetTypology(SF[i], direction[i, 0], direction[i, 1], out subfacet_pts[i]);
                for (int j = 1; j < subfacet_pts[i].Count - 1; j++)
                {
                    facet_pts.Add(subfacet_pts[i][j]);
                }
            }
            facet_pts.Add(facet_pts[0]);           
            // The facet tolerance doubles as the search distance, so the master point must lie
            // within tolerance of srf for a normal to be set.
            this.SetFacetNormal(srf, tolerance);
            foreach (string type in typology)
            {
                this.type = true;
                if (type != "4")
                {
                    this.type = false;
                    break;
                }
            }
        }
        public Brep Surface
        {
            get
            {
                // Built once from the four quarter outlines and cached.
                if (facet_srf == null)
                {
                    facet_srf = GetFacetSrf(subfacet_pts, tolerance);
                }
                return facet_srf;
            }
        }
        public Polyline ContourCrv
        {
            get
            {
                if (contour_crv == null)
                {
                    contour_crv = new Polyline(facet_pts);
                }
                return contour_crv;
            }
        }
        public double Area
        {
            get
            {
                // A facet whose computed area is exactly zero is recomputed on every read.
                if (facet_area == 0)
                {
                    this.SetFacetArea();
                }
                return facet_area;
            }
        }
        public Vector3d Normal
        {
            get { return facet_normal; }
            // Lets callers replace the normal computed by either constructor.
            set { facet_normal = value; }
        }
        public bool Type
        {
            get
            {
                return type;
            }
        }

        // Private Methods
        private GSMasterNode[,] GetFacetTable(GSMasterNode masterNode, GSMasterNode[,] T)
        {
            GSMasterNode[,] F = new GSMasterNode[3, 3];
            // With no master node the table is returned all null.
            if (masterNode == null)
            {
                return F;
            }

            // Steps that would leave the grid are removed: at row 0 the -1 row step, on the last
            // row the +1 step, and the same for columns. Example: a master at row 0, column 2 of a
            // 5-column grid fills only F rows 1 and 2, leaving F[0,*] null.
            int NC = T.GetLength(1);
            int NR = T.GetLength(0);
            int rowMaster = masterNode.Row;
            int columnMaster = masterNode.Column;
            List<int> steps_row = new List<int>() { -1, 0, 1 };
            List<int> steps_column = new List<int>() { -1, 0, 1 };
            if (rowMaster == 0)
            {
                steps_row.Remove(-1);
            }
            else if (rowMaster == NR - 1)
            {
                steps_row.Remove(1);
            }
            if (columnMaster == 0)
            {
                steps_column.Remove(-1);
            }
            else if (columnMaster == NC - 1)
            {
                steps_column.Remove(1);
            }
            foreach (int step_row in steps_row)
            {
                foreach (int step_column in steps_column)
                {
                    // Cells of T that hold null also stay null in F, and the typology code treats
                    // them like cells outside the grid.
                    F[1 + step_row, 1 + step_column] = T[rowMaster + step_row, columnMaster + step_column];
                }
            }

            return F;
        }
        private Brep GetFacetSrf(List<Point3d>[] subfacet_pts, double tolerance)
        {
            // One surface per quarter, in the quarter order of SF; entries can be null.
            Brep[] srf_subfacets = new Brep[4];
            for (int i = 0; i < 4; i++)
            {
                srf_subfacets[i] = GetSubFacetSrf(subfacet_pts[i], tolerance);
            }
            // Quarters without points have no surface and are left out; with none left the facet
            // has no surface.
            Brep[] joined = Brep.JoinBreps(srf_subfacets.Where(b => b != null), tolerance);
            return joined != null && joined.Length > 0 ? joined[0] : null;
        }
        /// <summary>
        /// Quarter order is column+1/row+1, column-1/row+1, column-1/row-1, column+1/row-1. Since
        /// every quarter uses the same corner layout, the typology code handles all four alike,
        /// with only the direction pair telling them apart.
        /// </summary>
        private GSMasterNode[][,] GetSubFacets(GSMasterNode[,] F)
        {
            GSMasterNode[][,] SF = new GSMasterNode[4][,];

            SF[0] = new GSMasterNode[,] { { F[1, 1], F[1, 2] }, { F[2, 1], F[2, 2] } }; // denominato NordEst
            SF[1] = new GSMasterNode[,] { { F[1, 1], F[1, 0] }, { F[2, 1], F[2, 0] } }; // denominato NordOvest
            SF[2] = new GSMasterNode[,] { { F[1, 1], F[1, 0] }, { F[0, 1], F[0, 0] } }; // denominato SudOvest
            SF[3] = new GSMasterNode[,] { { F[1, 1], F[1, 2] }, { F[0, 1], F[0, 2] } }; // denominato SudEst

            return SF;
        }

        /// <summary>
        /// Classifies a quarter by which of its three other corners exist, returns the code, and
        /// fills subfacet_pts with the outline starting at the master point. Outline points are
        /// node points, two-point midpoints and centroids of the present nodes plus any nodes
        /// returned by TryGetContiguousGSMasterNode along "H" or "V".
        /// </summary>
        private string GetSubFacetTypology(GSMasterNode[,] SF, int dirH, int dirV, out List<Point3d> subfacet_pts)
        {
            subfacet_pts = new List<Point3d>();

            GSMasterNode SubFacet_adj_H, SubFacet_adj_V, SubFacet_adj_V_2, SubFacet_adj_H_2;
            Point3d SubFacet_Centroid, SubFacet_MC_Adj;
            // Starts at 1 for the master node, so the final count ranges from 1 to 4.
            int count = 1;
            string typology = "";

            if (SF[1, 1] != null)
            {
                count++;
            }
            if (SF[0, 1] != null)
            {
                count++;
            }
            if (SF[1, 0] != null)
            {
                count++;
            }

            // Codes: "1" no other corner; "2.1" only [0,1]; "2.2" one corner other than [0,1];
            // "3.1" [1,0] missing; "3.2" [0,1] missing; "3.3" [1,1] missing; "4" all present.
            if (count == 1)
            {
                typology = "1";
            }
            else if (count == 2)
            {
                if (SF[0, 1] != null)
                {
                    typology = "2.1";
                }
                else
                {
                    typology = "2.2";
                }
            }
            else if (count == 3)
            {
                if (SF[1, 0] == null)
                {
                    typology = "3.1";
                }
                else if (SF[0, 1] == null)
                {
                    typology = "3.2";
                }
                else
                {
                    typology = "3.3";
                }
            }
            else
            {
                typology = "4";
            }

            switch (typology)
            {
                #region Tipologia 1
                case "1":
                    // With only the master, the outline is the triangle of the master and its two
                    // contiguous nodes; if either is missing, the code becomes empty and no points
                    // are returned.
                    SubFacet_adj_H = SF[0, 0].TryGetContiguousGSMasterNode("H", dirH);
                    SubFacet_adj_V = SF[0, 0].TryGetContiguousGSMasterNode("V", dirV);
                    if (SubFacet_adj_H != null & SubFacet_adj_V != null)
                    {
                        subfacet_pts.Add(SF[0, 0].Point);
                        subfacet_pts.Add(SubFacet_adj_H.Point);
                        subfacet_pts.Add(SubFacet_adj_V.Point);
                        break;
                    }
                    else
                    {
                        typology = "";
                        break;
                    }
                #endregion
                #region Tipologia 2.1
                case "2.1":
                    // Outline is master, midpoint to [0,1], midpoint of the two V-contiguous
                    // nodes, and the master's V-contiguous node; with one of them missing it
                    // shrinks to a triangle ending at the one found, and with neither it is empty.
                    SubFacet_adj_V = SF[0, 1].TryGetContiguousGSMasterNode("V", dirV);
                    SubFacet_adj_V_2 = SF[0, 0].TryGetContiguousGSMasterNode("V", dirV);
                    if (SubFacet_adj_V != null & SubFacet_adj_V_2 != null)
                    {
                        subfacet_pts.Add(SF[0, 0].Point);
                        subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                        SubFacet_Centroid = (new List<Point3d>() { SubFacet_adj_V.Point, SubFacet_adj_V_2.Point }).Centroid();
                        subfacet_pts.Add(SubFacet_Centroid);
                        subfacet_pts.Add(SubFacet_adj_V_2.Point);
                        break;
                    }
                    else
                    {
                        if (SubFacet_adj_V != null)
                        {
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_adj_V.Point);
                            break;
                        }
                        else if (SubFacet_adj_V_2 != null)
                        {
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_adj_V_2.Point);
                            break;
                        }
                        else
                        {
                            typology = "";
                            break;
                        }
                    }
                #endregion
                #region Tipologia 2.2
                case "2.2":
                    // Outline is master, its H-contiguous node, midpoint of the two H-contiguous
                    // nodes, and midpoint to [1,0]; if one is missing it becomes a triangle or
                    // keeps a quad using [1,0] instead, and with neither it is empty.
                    SubFacet_adj_H = SF[0, 0].TryGetContiguousGSMasterNode("H", dirH);
                    SubFacet_adj_H_2 = SF[1, 0].TryGetContiguousGSMasterNode("H", dirH);
                    if (SubFacet_adj_H != null & SubFacet_adj_H_2 != null)
                    {
                        subfacet_pts.Add(SF[0, 0].Point);
                        subfacet_pts.Add(SubFacet_adj_H.Point);
                        subfacet_pts.Add((new List<Point3d>() { SubFacet_adj_H.Point, SubFacet_adj_H_2.Point }).Centroid());
                        subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                        break;
                    }
                    else
                    {
                        if (SubFacet_adj_H_2 != null)
                        {
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SubFacet_adj_H_2.Point }).Centroid());
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else if (SubFacet_adj_H != null)
                        {
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add(SubFacet_adj_H.Point);
                            subfacet_pts.Add((new List<Point3d>() { SubFacet_adj_H.Point, SF[1, 0].Point }).Centroid());
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else
                        {
                            typology = "";
                            break;
                        }
                    }
                #endregion
                #region Tipologia 3.1
                case "3.1":
                    // The H-contiguous node is looked up from the diagonal [1,1] with the
                    // direction flipped. The inner corner is the centroid of the present nodes:
                    // five with both contiguous nodes, four with one, three with none. The outline
                    // has 5, 4, 5 or 4 points in the four branches.
                    SubFacet_adj_H = SF[1, 1].TryGetContiguousGSMasterNode("H", -1 * dirH);
                    SubFacet_adj_V = SF[0, 0].TryGetContiguousGSMasterNode("V", dirV);
                    if (SubFacet_adj_H != null & SubFacet_adj_V != null)
                    {
                        SubFacet_MC_Adj = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SF[1, 1].Point, SubFacet_adj_H.Point, SubFacet_adj_V.Point }).Centroid();
                        subfacet_pts.Add(SF[0, 0].Point);
                        subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                        subfacet_pts.Add(SubFacet_MC_Adj);
                        subfacet_pts.Add((new List<Point3d>() { SubFacet_adj_H.Point, SubFacet_adj_V.Point }).Centroid());
                        subfacet_pts.Add(SubFacet_adj_V.Point);
                        break;
                    }
                    else
                    {
                        if (SubFacet_adj_H != null)
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SF[1, 1].Point, SubFacet_adj_H.Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SubFacet_adj_H.Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else if (SubFacet_adj_V != null)
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SF[1, 1].Point, SubFacet_adj_V.Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 1].Point, SubFacet_adj_V.Point }).Centroid());
                            subfacet_pts.Add(SubFacet_adj_V.Point);
                            break;
                        }
                        else
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SF[1, 1].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 1].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                    }
                #endregion
                #region Tipologia 3.2
                case "3.2":
                    SubFacet_adj_H = SF[0, 0].TryGetContiguousGSMasterNode("H", dirH);
                    // Mirror of 3.1 with the roles swapped: the V-contiguous node is looked up
                    // from [1,1] with dirV flipped and H from the master. The outline has 5, 4, 5
                    // or 4 points in the four branches.
                    SubFacet_adj_V = SF[1, 1].TryGetContiguousGSMasterNode("V", -1 * dirV);
                    if (SubFacet_adj_H != null & SubFacet_adj_V != null)
                    {
                        SubFacet_MC_Adj = (new List<Point3d>() { SF[0, 0].Point, SubFacet_adj_H.Point, SubFacet_adj_V.Point, SF[1, 1].Point, SF[1, 0].Point }).Centroid();
                        subfacet_pts.Add(SF[0, 0].Point);
                        subfacet_pts.Add(SubFacet_adj_H.Point);
                        subfacet_pts.Add((new List<Point3d>() { SubFacet_adj_H.Point, SubFacet_adj_V.Point }).Centroid());
                        subfacet_pts.Add(SubFacet_MC_Adj);
                        subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                        break;
                    }
                    else
                    {
                        if (SubFacet_adj_V != null)
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SubFacet_adj_V.Point, SF[1, 1].Point, SF[1, 0].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SubFacet_adj_V.Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else if (SubFacet_adj_H != null)
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SubFacet_adj_H.Point, SF[1, 1].Point, SF[1, 0].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add(SubFacet_adj_H.Point);
                            subfacet_pts.Add((new List<Point3d>() { SubFacet_adj_H.Point, SF[1, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[1, 1].Point, SF[1, 0].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[1, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                    }
                #endregion
                #region Tipologia 3.3
                case "3.3":
                    // Here the contiguous nodes only move the centroid, so every branch gives the
                    // same four points: master, midpoint to [0,1], centroid, midpoint to [1,0].
                    SubFacet_adj_V = SF[0, 1].TryGetContiguousGSMasterNode("V", dirV);
                    SubFacet_adj_H = SF[1, 0].TryGetContiguousGSMasterNode("H", dirH);
                    if (SubFacet_adj_V != null & SubFacet_adj_H != null)
                    {
                        SubFacet_MC_Adj = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SubFacet_adj_V.Point, SubFacet_adj_H.Point, SF[1, 0].Point }).Centroid();
                        subfacet_pts.Add(SF[0, 0].Point);
                        subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                        subfacet_pts.Add(SubFacet_MC_Adj);
                        subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                        break;
                    }
                    else
                    {
                        if (SubFacet_adj_H != null)
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SubFacet_adj_H.Point, SF[1, 0].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else if (SubFacet_adj_V != null)
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SubFacet_adj_V.Point, SF[1, 0].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                        else
                        {
                            SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SF[1, 0].Point }).Centroid();
                            subfacet_pts.Add(SF[0, 0].Point);
                            subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                            subfacet_pts.Add(SubFacet_Centroid);
                            subfacet_pts.Add((new List<Point3d>() { SF[1, 0].Point, SF[0, 0].Point }).Centroid());
                            break;
                        }
                    }
                #endregion
                #region Tipologia 4
                case "4":
                    // Quad of master, midpoint to [0,1], centroid of the four corners, midpoint to
                    // [1,0]. Example: corners (0,0,0), (2,0,0), (2,2,0), (0,2,0) give (0,0,0),
                    // (1,0,0), (1,1,0), (0,1,0).
                    SubFacet_Centroid = (new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point, SF[1, 1].Point, SF[1, 0].Point }).Centroid();
                    subfacet_pts.Add(SF[0, 0].Point);
                    subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[0, 1].Point }).Centroid());
                    subfacet_pts.Add(SubFacet_Centroid);
                    subfacet_pts.Add((new List<Point3d>() { SF[0, 0].Point, SF[1, 0].Point }).Centroid());
                    break;
                #endregion
            }

            // For the quarters whose dirH and dirV share a sign (quarters 1 and 3), the points
            // after the master are reversed while the master stays first. These quarters mirror
            // quarters 0 and 2 in the grid, so this gives all four outlines the same turning
            // sense, which the constructor needs to chain them. Example: [m, a, b, c] becomes [m,
            // c, b, a].
            if (subfacet_pts.Count > 0 & dirH * dirV > 0)
            {
                subfacet_pts.RemoveAt(0);
                subfacet_pts.Reverse();
                subfacet_pts.Insert(0, SF[0, 0].Point);
            }
            
            return typology;
        }
        /// <summary>
        /// Only 3, 4 or 5 points give a surface; any other count, including an empty quarter,
        /// returns null, which GetFacetSrf leaves out.
        /// </summary>
        private Brep GetSubFacetSrf(List<Point3d> subfacet_pts, double tolerance)
        {
            Brep srfBrep = null;
            switch (subfacet_pts.Count)
            {
                case 3:
                    srfBrep = Brep.CreateFromCornerPoints(subfacet_pts[0], subfacet_pts[1], subfacet_pts[2], tolerance);                 
                    break;
                case 4:
                    srfBrep = Brep.CreateFromCornerPoints(subfacet_pts[0], subfacet_pts[1], subfacet_pts[2], subfacet_pts[3], tolerance);              
                    break;
                case 5:
                    // Five points are split into the quad 0-1-2-3 and the triangle 0-3-4, which
                    // share edge 0-3, and the first joined piece is kept.
                    Brep[] single_breps = new Brep[]
                    {
                        Brep.CreateFromCornerPoints(subfacet_pts[0], subfacet_pts[1], subfacet_pts[2], subfacet_pts[3], tolerance),
                        Brep.CreateFromCornerPoints(subfacet_pts[0], subfacet_pts[3], subfacet_pts[4], tolerance)
                    };
                    Brep[] joined_breps = Brep.JoinBreps(single_breps, tolerance);
                    srfBrep = joined_breps[0];
                    break;
            }
            return srfBrep;
        }
        public void SetFacetAreaVector()
        {      
            // The length of the contour's area vector, taken relative to the master point, becomes
            // the area, and its direction, made unit length and reversed, becomes the normal.
            Vector3d norm = RHFunctions.AreaVectorOfClosedContour(facet_pts, masterNode.Point);

            this.facet_area = norm.Length;
            norm.Unitize();
            norm.Reverse();
            this.facet_normal = norm;
        }
        public void SetFacetArea()
        {
            // Recomputes only the area, through a separate routine; the Area getter calls this
            // when the stored area is zero.
            this.facet_area = RHFunctions.AreaOfClosedContour(facet_pts, masterNode.Point);
        }
        public void SetFacetNormal(Brep srf, double maximumDistance)
        { 
            Point3d closestPoint;
            ComponentIndex ci;
            double u, v;
            Vector3d normal;
            // Projects the master point onto srf within maximumDistance and keeps the surface
            // normal at the closest point; when no point is found, facet_normal keeps its previous
            // value.
            bool OK = srf.ClosestPoint(masterNode.Point, out closestPoint, out ci, out u, out v, maximumDistance, out normal);
            if (OK)
            {
                this.facet_normal = normal;
            }
        }
    }
}
