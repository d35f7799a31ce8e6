/*
 * Builds a regular grid model from four families of polylines (horizontal, vertical and two
 * diagonal), then rebuilds lines, flat layouts and surfaces from that grid. The constructor wraps
 * each input polyline, merges points that are exactly equal across all four families into shared
 * master nodes, and then walks the horizontal and vertical polylines outward from one shared node
 * to give every master node a row and column in the table T. It then sorts each family by where
 * its lines fall in that table, and builds one facet per occupied cell. The later public methods
 * read T and the sorted lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using System.IO;


namespace Gridshell.GSModel
{
    public class GSMesh
    {
        //**************//
        //* ATTRIBUTES *//
        //**************//

        private double w;
        /// <summary>
        /// Grid of master nodes with null for empty cells. Row 0 is the top row and the last row is
        /// the bottom, so every reader walks rows from high index to low to go upward. Each node's
        /// Row and Column match its cell here.
        /// </summary>
        private GSMasterNode[,] T;
        /// <summary>
        /// Wrapped polylines per family. After construction each list is sorted by grid position
        /// and numbered from 1.
        /// </summary>
        private List<GSPolyline> gspolylines_h;
        private List<GSPolyline> gspolylines_v;
        private List<GSPolyline> gspolylines_d1;
        private List<GSPolyline> gspolylines_d2;

        //******************//
        //* CONSTRUCTOR(S) *//
        //******************//

        public GSMesh() { }
        /// <summary>
        /// The order of steps matters. Nodes must be merged before the table is built, and the
        /// table must exist before the lists can be sorted. Sorting must come before facets are
        /// built.
        /// </summary>
        public GSMesh(List<Polyline> polylines_h, List<Polyline> polylines_v, List<Polyline> polylines_d1, List<Polyline> polylines_d2, double w)
        {

            this.w = w;

            gspolylines_h = new List<GSPolyline>();
            gspolylines_v = new List<GSPolyline>();
            gspolylines_d1 = new List<GSPolyline>();
            gspolylines_d2 = new List<GSPolyline>();

            // A single dictionary is shared by all four families, so a point lying on an H line
            // and a D1 line ends up as one master node with two slaves.
            Dictionary<Point3d, GSMasterNode> masterDic = new Dictionary<Point3d, GSMasterNode>();

            this.Init_GSPolylines(polylines_h, "H", ref gspolylines_h, ref masterDic);
            this.Init_GSPolylines(polylines_v, "V", ref gspolylines_v, ref masterDic);
            this.Init_GSPolylines(polylines_d1, "D1", ref gspolylines_d1, ref masterDic);
            this.Init_GSPolylines(polylines_d2, "D2", ref gspolylines_d2, ref masterDic);

            // Sets Row and Column on every reachable master node and fills T. Nodes the walk never
            // reaches keep whatever Row and Column they had.
            this.Init_NodeTable(ref masterDic);
            this.Init_OrderGSPolylines();
            // The facet tolerance is a hundredth of the spacing. For example, w = 50 gives 0.5.
            this.Init_GSFacets(w / 100);

        }

        //***********************//
        //* GETTERS AND SETTERS *//
        //***********************//

        public GSMasterNode[,] GSNodeTable
        {
            // Reads the live array rather than a copy.
            get { return T; }
            // Replacing the table does not update nodes' Row and Column, facets, or the sorted
            // lists.
            set { T = value; }
        }

        public double W
        {
            get { return this.w; }
            // Changing W afterwards affects ProjectNodeTable, GetProjectedNodeTable and GetX0. It
            // does not affect facets already built with the old w / 100 tolerance.
            set { this.w = value; }
        }

        public List<Polyline> H
        {
            get
            {
                // A new list is built on each call, so adding or removing items in it leaves the
                // mesh's own lists unchanged.
                List<Polyline> polylines = new List<Polyline>();
                foreach (GSPolyline gspl in gspolylines_h)
                {
                    polylines.Add(gspl.Polyline);
                }
                return polylines;
            }
        }

        public List<Polyline> V
        {
            get
            {
                List<Polyline> polylines = new List<Polyline>();
                foreach (GSPolyline gspl in gspolylines_v)
                {
                    polylines.Add(gspl.Polyline);
                }
                return polylines;
            }
        }

        public List<Polyline> D1
        {
            get
            {
                List<Polyline> polylines = new List<Polyline>();
                foreach (GSPolyline gspl in gspolylines_d1)
                {
                    polylines.Add(gspl.Polyline);
                }
                return polylines;
            }
        }

        public List<Polyline> D2
        {
            get
            {
                List<Polyline> polylines = new List<Polyline>();
                foreach (GSPolyline gspl in gspolylines_d2)
                {
                    polylines.Add(gspl.Polyline);
                }
                return polylines;
            }
        }

        //***********************//
        //* CONSTITUTIVE METHODS *//
        //***********************//

        private void Init_GSPolylines(List<Polyline> polylines, string layer, ref List<GSPolyline> gspolylines, ref Dictionary<Point3d, GSMasterNode> masterDic)
        {

            GSMasterNode node;
            // Numbers start at 1 in input order. Init_OrderGSPolylines later replaces them with
            // numbers in grid order.
            int n = 1;

            foreach (Polyline pl in polylines)
            {

                GSPolyline gspl = new GSPolyline(pl, layer, n, w);
                gspolylines.Add(gspl);

                for (int i = 0; i < gspl.Count; i++)
                {
                    // Points match only when they are exactly equal as dictionary keys, so points
                    // that differ by rounding produce separate master nodes.
                    if (masterDic.TryGetValue(gspl.Polyline[i], out node) == true)
                    {
                        node.AddSlave(gspl.GSNodes[i]);
                        gspl.GSNodes[i].MasterNode = node;
                    }
                    else
                    {
                        node = new GSMasterNode(gspl.Polyline[i]);
                        node.AddSlave(gspl.GSNodes[i]);
                        gspl.GSNodes[i].MasterNode = node;
                        masterDic.Add(gspl.Polyline[i], node);
                    }

                }

                n++;
            }
        }

        /// <summary>
        /// Flood-fills a list-of-rows grid. Each pass takes one frontier node, lays its H polyline
        /// along its row and its V polyline along its column, and pads the grid with null cells on
        /// whichever side is too short. Newly placed nodes join the frontier, and nodes whose H and
        /// V lines are both laid leave it.
        /// </summary>
        private void Init_NodeTable(ref Dictionary<Point3d, GSMasterNode> masterDic)
        {
            //Initialises an empty T, simulates navigation

            Dictionary<GSMasterNode, bool[]> DIRtable = new Dictionary<GSMasterNode, bool[]>(); // [false,false]: Pi has not already served for expending;[true,false]: Pi's horizontal polyline has been expended;[false,true]: Pi's vertical polyline has been expended;[true,true]: both Pi's polylines have been expended.
            List<GSMasterNode> DIRTableToBeDeleted = new List<GSMasterNode>();
            List<List<GSMasterNode>> tempL = new List<List<GSMasterNode>>();
            // Reused each pass to collect frontier nodes whose lines are both laid. It cannot
            // remove them from DIRtable directly, because removing keys while iterating over them
            // would throw.
            List<GSMasterNode> PListToKeep = new List<GSMasterNode>();
            // Finished nodes leave DIRtable but are still in the grid, so they are kept here to
            // have their Row and Column shifted when padding is added above or to the left.
            List<GSMasterNode> PListToRemove = new List<GSMasterNode>();
            GSPolyline gspl = new GSPolyline();
            List<GSMasterNode> PList;
            GSMasterNode P;

            int lDim,
                cDim,
                dimToAdd_left,
                dimToAdd_right,
                dimToAdd_up,
                dimToAdd_down,
                INT_PointIndex = 0;

            // Caps the number of passes at 1000.
            int loopLimit = 1000;//to control ligh keeper step

            // Detect the first Master Node (in DIRTable) having more than 1 polyline, to initiate the Node Table
            foreach (Point3d key in masterDic.Keys)
            {
                // Seeds the walk with the first master node shared by more than one slave, placed
                // at row 0, column 0. The loop below reads tempL[0], so at least one such node
                // must exist.
                if (masterDic[key].SlaveCount > 1)
                {
                    DIRtable.Add(masterDic[key], new bool[] { false, false });
                    masterDic[key].Row = 0;
                    masterDic[key].Column = 0;
                    tempL.Add(new List<GSMasterNode>());
                    tempL[0].Add(masterDic[key]);

                    break;
                }
            }

            // lDim does two jobs. Inside the loop it holds the grid's row count, and at the end of
            // each pass it holds the frontier size that controls the loop.
            lDim = DIRtable.Count;

            do
            {
                lDim = tempL.Count;
                cDim = tempL[0].Count;

                ///////////////////////////
                // HORIZONTALLY EXPENDING//
                ///////////////////////////

                P = DIRtable.Keys.ToList()[0];
                // DIR is the same array object stored in DIRtable. When the loop below sets
                // DIRtable[P][0] because P appears in its own PList, DIR[0] changes as well.
                bool[] DIR = DIRtable[P];

                if (DIR[0] == false)
                {
                    // The master node is part of a horizontal polyline
                    P.TryGetGSPolyline("H", ref gspl, ref INT_PointIndex);
                    // These are only the master nodes of P's horizontal polyline that the list
                    // method returns, in polyline order. P's position among them fixes where the
                    // rest go.
                    PList = gspl.GetINTMasterNodeList();
                    INT_PointIndex = PList.IndexOf(P); //can be used T order instead

                    // Nodes from P to the end number PList.Count - INT_PointIndex, while free
                    // columns from P rightward number cDim - P.Column. For example, in a 1-column
                    // grid with PList.Count = 5 and P at index 2: right = 3 - 1 = 2, left = 2 - 0
                    // = 2, so the grid becomes 5 wide.
                    dimToAdd_right = Math.Max(0, PList.Count - INT_PointIndex - (cDim - P.Column));
                    dimToAdd_left  = Math.Max(0, INT_PointIndex - P.Column);

                    // Every row is padded, not just P's row, so that all rows keep the same width.
                    for (int l = 0; l < lDim; l++)
                    {
                        for (int i = 0; i < dimToAdd_left; i++)
                        {
                            tempL[l].Insert(0, null);
                        }
                        for (int i = 0; i < dimToAdd_right; i++)
                        {
                            tempL[l].Add(null);
                        }

                    }

                    // Padding on the left moves every placed node right. That includes P itself,
                    // so P.Column is already updated before it is used below.
                    foreach (GSMasterNode pt in DIRtable.Keys)
                    {
                        pt.Column = pt.Column + dimToAdd_left;
                    }

                    foreach (GSMasterNode pt in PListToRemove)
                    {
                        pt.Column = pt.Column + dimToAdd_left;
                    }

                    for (int i = 0; i < PList.Count; i++)
                    {
                        // PList[i] goes INT_PointIndex - i columns left of P. Index order
                        // therefore runs left to right, and a node already in the grid is written
                        // back into the cell it already holds.
                        tempL[P.Row][P.Column - INT_PointIndex + i] = PList[i];
                        if (DIRtable.ContainsKey(PList[i]))
                        {
                            DIRtable[PList[i]][0] = true;
                        }
                        else
                        {
                            // New nodes have their horizontal line marked as laid, because it is
                            // the line just placed. They still need their vertical line laid.
                            DIRtable.Add(PList[i], new bool[] { true, false });
                            PList[i].Row = P.Row;
                            PList[i].Column = P.Column - INT_PointIndex + i;
                        }
                    }

                }

                lDim = tempL.Count;
                // The width must be read again after horizontal padding, so that any new rows
                // added below match the widened rows.
                cDim = tempL[0].Count;

                /////////////////////////
                // VERTICALLY EXPENDING//
                /////////////////////////

                if (DIR[1] == false)
                {
                    // The master node is part of a vertical polyline
                    P.TryGetGSPolyline("V", ref gspl, ref INT_PointIndex);
                    PList = gspl.GetINTMasterNodeList();
                    INT_PointIndex = PList.IndexOf(P);

                    // PList[0] goes lowest. The nodes above P number PList.Count - 1 -
                    // INT_PointIndex, and free rows above P number P.Row. For example, with P at
                    // row 0, PList.Count = 4 and P at index 1: up = 4 - 1 - 1 = 2.
                    dimToAdd_up = Math.Max(0, PList.Count - INT_PointIndex - (P.Row + 1));
                    // The nodes below P number INT_PointIndex, and free rows below P number lDim -
                    // P.Row - 1. The result is the shortfall, or 0.
                    dimToAdd_down = Math.Max(0, INT_PointIndex + 1 - (lDim - P.Row));

                    // Rows are added at index 0, so every existing row index grows by dimToAdd_up.
                    // The two loops below apply that shift.
                    for (int c = 1; c <= dimToAdd_up; c++)
                    {
                        tempL.Insert(0, new List<GSMasterNode>(0));

                        for (int i = 0; i < cDim; i++)
                        {
                            tempL[0].Add(null);
                        }
                    }
                    for (int c = 1; c <= dimToAdd_down; c++)
                    {
                        tempL.Add(new List<GSMasterNode>(0));

                        for (int i = 0; i < cDim; i++)
                        {
                            tempL[tempL.Count - 1].Add(null);
                        }
                    }

                    foreach (GSMasterNode pt in DIRtable.Keys)
                    {
                        pt.Row = pt.Row + dimToAdd_up;
                    }

                    foreach (GSMasterNode pt in PListToRemove)
                    {
                        pt.Row = pt.Row + dimToAdd_up;
                    }

                    for (int i = 0; i < PList.Count; i++)
                    {
                        // Row P.Row + INT_PointIndex - i places increasing polyline index upward.
                        // This matches the bottom-to-top reading in GetPolylinesV.
                        tempL[P.Row + INT_PointIndex - i][P.Column] = PList[i];
                        if (DIRtable.ContainsKey(PList[i]))
                        {
                            DIRtable[PList[i]][1] = true;
                        }
                        else
                        {
                            DIRtable.Add(PList[i], new bool[] { false, true });
                            PList[i].Row = P.Row + INT_PointIndex - i;
                            PList[i].Column = P.Column;
                        }
                    }

                }

                //*** Check Cleaning rule and remove Keep Point no longer
                // Clean While parsing and store the removed points, then remove !!!
                PListToKeep.Clear();
                // P always ends a pass with both flags set, since it lies on both lines it just
                // laid. Each pass therefore removes at least P, provided both lookups found a
                // polyline containing P.
                foreach (GSMasterNode pt in DIRtable.Keys)
                {
                    if ((DIRtable[pt][0] == true) && (DIRtable[pt][1] == true))
                    {
                        PListToKeep.Add(pt);
                    }
                }
                foreach (GSMasterNode pt in PListToKeep)
                {
                    DIRtable.Remove(pt);
                    PListToRemove.Add(pt);
                }

                // The loop ends when no frontier node is left or when loopLimit reaches 0.
                lDim = DIRtable.Count;

                loopLimit--;//to control ligh keeper step

            } while ((lDim > 0) & (loopLimit > 0));

            // All rows have the same length because of the padding, so the width of row 0 is used
            // for the whole array.
            T = new GSMasterNode[tempL.Count, tempL[0].Count];

            for (int l = 0; l < tempL.Count; l++)
            {
                for (int c = 0; c < tempL[l].Count; c++)
                {
                    T[l, c] = tempL[l][c];
                }
            }

            // The exception is thrown only after T has been assigned, whenever 999 or more passes
            // ran.
            if (loopLimit < 2) { throw new Exception("WARNING : loop has reached the maxium iteration allowed"); }
        }

        /// <summary>
        /// Re-sorts each family to follow the order in which GetPolylines(layer, T) reads lines off
        /// the grid. It then replaces the list and renumbers the lines from 1.
        /// </summary>
        private void Init_OrderGSPolylines()
        {

            string[] LAYERS = new string[] { "H", "V", "D1", "D2" };
            int n;
            List<Point3d> Points;
            List<Polyline> L;
            List<GSPolyline> LGSPL;
            Dictionary<int, GSPolyline> dict = new Dictionary<int, GSPolyline>();

            for (int l = 0; l < LAYERS.Length; l++)
            {
                L = GetPolylines(LAYERS[l], T);
                LGSPL = GetGSPolylines(LAYERS[l]);

                dict.Clear();
                Points = new List<Point3d>();

                foreach (Polyline pl in L)
                {
                    // The grid lines are joined end to end, so a point's index in this list gives
                    // its place in grid reading order.
                    Points.AddRange(pl.ToList());
                }

                foreach (GSPolyline gspl in LGSPL)
                {
                    // Each line is keyed by its second point, not its first. If two lines share a
                    // key, including -1 when the point is not found, Dictionary.Add throws.
                    dict.Add(Points.IndexOf(gspl.Polyline[1]), gspl);
                }

                // Sorting by key puts lines in the order their second points appear in the grid
                // reading.
                var entryList = from entry in dict orderby entry.Key ascending select entry;
                var gspolylines = from gspl in entryList select gspl.Value;

                SetGSPolylines(LAYERS[l], gspolylines.ToList());

                // Renumbering after SetGSPolylines works because the query yields the same
                // GSPolyline objects that were just stored.
                n = 1;
                foreach (GSPolyline gspl in gspolylines)
                {
                    gspl.Num = n;
                    n++;
                }

            }

        }

        private void Init_GSFacets(double tolerance) // must be called AFTER Init_OrderGSPolylines
        {
            GSMasterNode P;

            GSMasterNode[,] T = this.T;
            // GetUpperBound is inclusive, which is why the loops use <=.
            int lMax = T.GetUpperBound(0);
            int cMax = T.GetUpperBound(1);

            for (int l = T.GetLowerBound(0); l <= lMax; l++)
            {
                for (int c = T.GetLowerBound(1); c <= cMax; c++)
                {
                    P = T[l, c];
                    // One facet is created per occupied cell and stored on the node. GetFacets
                    // reads them back.
                    if (P != null)
                    {
                        P.Facet = new GSFacet(P, T, tolerance);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new table of new master nodes with the same null pattern as T, laid out as a
        /// flat regular grid. These nodes have no slaves, facets, or Row and Column set here.
        /// </summary>
        public GSMasterNode[,] ProjectNodeTable(Point3d origin, Vector3d vector_h, Vector3d vector_v)
        {

            int columnCount = T.GetLength(1);
            int rowCount = T.GetLength(0);

            // Integer halves pick the centre cell. For example, a 5 x 4 table has j_mid = 2 and
            // i_mid = 2, so cell (0, 4) lands at origin + 2w·vector_h + 2w·vector_v.
            int j_mid = rowCount / 2;
            int i_mid = columnCount / 2;

            GSMasterNode[,] T_temp = new GSMasterNode[rowCount, columnCount];

            for (int j = 0; j < rowCount; j++)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    if (T[j, i] != null)
                    {
                        // vector_v is subtracted because row indices grow downward. Lower rows
                        // therefore go the opposite way to vector_v. The vectors are not unitized,
                        // so spacing is w times their lengths.
                        T_temp[j, i] = new GSMasterNode(origin + w * (i - i_mid) * vector_h - w * (j - j_mid) * vector_v);

                    }
                    else
                    {
                        T_temp[j, i] = null;
                    }
                }
            }

            return T_temp;
        }

        /// <summary>
        /// Same layout as ProjectNodeTable but returns plain points, with null for empty cells, on
        /// the given plane.
        /// </summary>
        public Point3d?[,] GetProjectedNodeTable(Plane projectionPlane)
        {

            int columnCount = T.GetLength(1);
            int rowCount = T.GetLength(0);

            int j_mid = rowCount / 2;
            int i_mid = columnCount / 2;

            Point3d?[,] T_temp = new Point3d?[rowCount, columnCount];

            for (int j = 0; j < rowCount; j++)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    if (T[j, i] != null)
                    {
                        // Here YAxis is added, so row 0 lands on the negative Y side of the
                        // origin. This is the opposite sense to ProjectNodeTable.
                        T_temp[j, i] = projectionPlane.Origin + w * (i - i_mid) * projectionPlane.XAxis + w * (j - j_mid) * projectionPlane.YAxis;
                    }
                    else
                    {
                        T_temp[j, i] = null;
                    }
                }
            }

            return T_temp;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller change the mesh. An
        /// unknown layer gets a new empty list.
        /// </summary>
        public List<GSPolyline> GetGSPolylines(string layer)
        {
            if (layer == "H") { return gspolylines_h; }
            if (layer == "V") { return gspolylines_v; }
            if (layer == "D1") { return gspolylines_d1; }
            if (layer == "D2") { return gspolylines_d2; }
            return new List<GSPolyline>();
        }

        /// <summary>
        /// Uses the H, V, D1 and D2 properties, so the result follows the wrapped lists rather than
        /// T.
        /// </summary>
        public List<Polyline> GetPolylines(string layer)
        {
            if (layer == "H") { return H; }
            if (layer == "V") { return V; }
            if (layer == "D1") { return D1; }
            if (layer == "D2") { return D2; }
            return new List<Polyline>();
        }

        /// <summary>
        /// Reads the lines from the given table rather than from the stored lists. An unknown layer
        /// gives an empty list.
        /// </summary>
        public List<Polyline> GetPolylines(string layer, GSMasterNode[,] T)
        {
            if (layer == "H") { return GetPolylinesH(T); }
            if (layer == "V") { return GetPolylinesV(T); }
            if (layer == "D1") { return GetPolylinesD1(T); }
            if (layer == "D2") { return GetPolylinesD2(T); }
            return new List<Polyline>();
        }

        /// <summary>
        /// Reads each row, from the bottom row to the top, left to right. A null cell breaks the
        /// run of points.
        /// </summary>
        public List<Polyline> GetPolylinesH(GSMasterNode[,] T)  // l from bottom to top and f from left to right
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> Hs = new List<Polyline>();

            for (int l = lDim - 1; l >= 0; l--)
            {
                pl = new Polyline();

                for (int c = 0; c < cDim; c++)
                {
                    if (T[l, c] == null)
                    {
                        // A run is kept only if it has at least 2 points, so lone occupied cells
                        // never become lines.
                        if (pl.Count > 1)
                        {
                            Hs.Add(pl);
                        }
                        pl = new Polyline();
                    }
                    else
                    {
                        pl.Add(T[l, c].Point);
                    }
                }
                if (pl.Count > 1)
                {
                    Hs.Add(pl);
                }
            }

            return Hs;

        }

        /// <summary>
        /// Reads each column left to right, walking upward from the bottom row, and splits at null
        /// cells like GetPolylinesH.
        /// </summary>
        public List<Polyline> GetPolylinesV(GSMasterNode[,] T)  // l from bottom to top and f from left to right
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> Vs = new List<Polyline>();

            for (int c = 0; c < cDim; c++)
            {
                pl = new Polyline();

                for (int l = lDim - 1; l >= 0; l--)
                {
                    if (T[l, c] == null)
                    {
                        if (pl.Count > 1)
                        {
                            Vs.Add(pl);
                        }
                        pl = new Polyline();
                    }
                    else
                    {
                        pl.Add(T[l, c].Point);
                    }
                }

                if (pl.Count > 1)
                {
                    Vs.Add(pl);
                }
            }

            return Vs;
        }

        /// <summary>
        /// Reads diagonals that climb to the right (row down by one, column up by one). Starts are
        /// taken along the bottom row from right to left, then up the left column. Together they
        /// cover each cell exactly once.
        /// </summary>
        public List<Polyline> GetPolylinesD1(GSMasterNode[,] T)
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> D1s = new List<Polyline>();

            int l; //line number
            int c; //column number

            // starter points are along last line
            for (int ind = cDim - 1; ind >= 0; ind--)
            {
                l = lDim - 1;
                c = ind;
                pl = new Polyline();

                // The do-while always reads the start cell, even when it is the single-cell
                // diagonal at the bottom-right corner.
                do
                {
                    if (T[l, c] == null)
                    {
                        if (pl.Count > 1)
                        {
                            D1s.Add(pl);
                        }
                        pl = new Polyline();
                    }
                    else
                    {
                        pl.Add(T[l, c].Point);
                    }
                    l--;
                    c++;

                } while (c < cDim && l >= 0);

                if (pl.Count > 1)
                {
                    D1s.Add(pl);
                }
            }

            // Starts at lDim - 2 because the bottom-left cell already began a diagonal in the
            // first loop.
            for (int ind = lDim - 2; ind >= 0; ind--)
            {
                l = ind;
                c = 0;
                pl = new Polyline();

                do
                {
                    if (T[l, c] == null)
                    {
                        if (pl.Count > 1)
                        {
                            D1s.Add(pl);
                        }
                        pl = new Polyline();
                    }
                    else
                    {
                        pl.Add(T[l, c].Point);
                    }
                    l--;
                    c++;

                } while (c < cDim && l >= 0);

                if (pl.Count > 1)
                {
                    D1s.Add(pl);
                }
            }
            return D1s;
        }

        /// <summary>
        /// Reads diagonals that descend to the right (row and column both up by one). Starts go up
        /// the left column from the bottom, then across the top row. A null cell splits a line, and
        /// only runs of 2 or more points are kept.
        /// </summary>
        public List<Polyline> GetPolylinesD2(GSMasterNode[,] T)
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> D2s = new List<Polyline>();

            int l; //line number
            int c; //column number

            for (int ind = lDim - 1; ind >= 0; ind--)
            {
                l = ind;
                c = 0;
                pl = new Polyline();

                do
                {
                    if (T[l, c] == null)
                    {
                        if (pl.Count > 1)
                        {
                            D2s.Add(pl);
                        }
                        pl = new Polyline();
                    }
                    else
                    {
                        pl.Add(T[l, c].Point);
                    }
                    l++;
                    c++;

                } while (l < lDim && c < cDim);

                if (pl.Count > 1)
                {
                    D2s.Add(pl);
                }
            }

            // Starts at column 1 because the top-left cell was already a start in the first loop.
            for (int ind = 1; ind < cDim; ind++)
            {
                l = 0;
                c = ind;
                pl = new Polyline();

                do
                {
                    if (T[l, c] == null)
                    {
                        if (pl.Count > 1)
                        {
                            D2s.Add(pl);
                        }
                        pl = new Polyline();
                    }
                    else
                    {
                        pl.Add(T[l, c].Point);
                    }
                    l++;
                    c++;

                } while (l < lDim && c < cDim);

                if (pl.Count > 1)
                {
                    D2s.Add(pl);
                }
            }

            return D2s;
        }

        /// <summary>
        /// Same reading as GetPolylinesH, but keeps only rows whose distance from row lDim / 2 is a
        /// multiple of rf. rf must not be 0, since % would throw. For example, lDim = 7 and rf = 2
        /// keeps rows 1, 3 and 5.
        /// </summary>
        public List<Polyline> GetPolylinesH(GSMasterNode[,] T, int rf)  // l from bottom to top and f from left to right
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> Hs = new List<Polyline>();

            for (int l = lDim - 1; l >= 0; l--)
            {
                // Math.Abs accepts the negative remainders that % gives below the middle row.
                if (Math.Abs((l - lDim / 2) % rf) == 0)
                {
                    pl = new Polyline();

                    for (int c = 0; c < cDim; c++)
                    {
                        if (T[l, c] == null)
                        {
                            if (pl.Count > 1)
                            {
                                Hs.Add(pl);
                            }
                            pl = new Polyline();
                        }
                        else
                        {
                            pl.Add(T[l, c].Point);
                        }
                    }
                    if (pl.Count > 1)
                    {
                        Hs.Add(pl);
                    }
                }
            }
            return Hs;

        }

        /// <summary>
        /// Keeps only columns whose distance from column cDim / 2 is a multiple of rf. rf = 1 keeps
        /// every column.
        /// </summary>
        public List<Polyline> GetPolylinesV(GSMasterNode[,] T, int rf)  // l from bottom to top and f from left to right
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> Vs = new List<Polyline>();

            for (int c = 0; c < cDim; c++)
            {
                if (Math.Abs((c - cDim / 2) % rf) == 0)
                {
                    pl = new Polyline();

                    for (int l = lDim - 1; l >= 0; l--)
                    {
                        if (T[l, c] == null)
                        {
                            if (pl.Count > 1)
                            {
                                Vs.Add(pl);
                            }
                            pl = new Polyline();
                        }
                        else
                        {
                            pl.Add(T[l, c].Point);
                        }
                    }

                    if (pl.Count > 1)
                    {
                        Vs.Add(pl);
                    }
                }
            }

            return Vs;
        }

        /// <summary>
        /// The diagonal starts are filtered by rf and offset. Each start is measured from the
        /// middle of its own edge: columns from cDim / 2 along the bottom row, rows from lDim / 2
        /// along the left column.
        /// </summary>
        public List<Polyline> GetPolylinesD1(GSMasterNode[,] T, int rf, int offset)
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> D1s = new List<Polyline>();

            int l; //line number
            int c; //column number

            // starter points are along last line
            for (int ind = cDim - 1; ind >= 0; ind--)
            {
                // offset picks which residue class of start positions is kept, on both sides of
                // the middle alike. An offset of rf or more never matches, which gives an empty
                // list.
                if (((ind - cDim / 2) % rf + rf) % rf == offset)
                {
                    // For example, cDim = 6, rf = 3 and offset = 0 keep starts 3 and 0, since (-3
                    // % 3 + 3) % 3 = 0. Start 2 maps to 2.
                    l = lDim - 1;
                    c = ind;
                    pl = new Polyline();

                    do
                    {
                        if (T[l, c] == null)
                        {
                            if (pl.Count > 1)
                            {
                                D1s.Add(pl);
                            }
                            pl = new Polyline();
                        }
                        else
                        {
                            pl.Add(T[l, c].Point);
                        }
                        l--;
                        c++;

                    } while (c < cDim && l >= 0);

                    if (pl.Count > 1)
                    {
                        D1s.Add(pl);
                    }
                }
            }

            for (int ind = lDim - 2; ind >= 0; ind--)
            {
                // Left-column starts are measured against lDim / 2, so their residues do not
                // continue on from the bottom-row starts.
                if (((ind - lDim / 2) % rf + rf) % rf == offset)
                {
                    l = ind;
                    c = 0;
                    pl = new Polyline();

                    do
                    {
                        if (T[l, c] == null)
                        {
                            if (pl.Count > 1)
                            {
                                D1s.Add(pl);
                            }
                            pl = new Polyline();
                        }
                        else
                        {
                            pl.Add(T[l, c].Point);
                        }
                        l--;
                        c++;

                    } while (c < cDim && l >= 0);

                    if (pl.Count > 1)
                    {
                        D1s.Add(pl);
                    }
                }
            }
            return D1s;
        }

        /// <summary>
        /// Uses the same residue filter as GetPolylinesD1, applied to left-column starts (measured
        /// from lDim / 2) and top-row starts (measured from cDim / 2).
        /// </summary>
        public List<Polyline> GetPolylinesD2(GSMasterNode[,] T, int rf, int offset)
        {

            int cDim = T.GetLength(1); // number of columns, size in x
            int lDim = T.GetLength(0); // number of lines, size in y

            Polyline pl;
            List<Polyline> D2s = new List<Polyline>();

            int l; //line number
            int c; //column number

            for (int ind = lDim - 1; ind >= 0; ind--)
            {
                if (((ind - lDim / 2) % rf + rf) % rf == offset)
                {
                    l = ind;
                    c = 0;
                    pl = new Polyline();

                    do
                    {
                        if (T[l, c] == null)
                        {
                            if (pl.Count > 1)
                            {
                                D2s.Add(pl);
                            }
                            pl = new Polyline();
                        }
                        else
                        {
                            pl.Add(T[l, c].Point);
                        }
                        l++;
                        c++;

                    } while (l < lDim && c < cDim);

                    if (pl.Count > 1)
                    {
                        D2s.Add(pl);
                    }
                }
            }

            for (int ind = 1; ind < cDim; ind++)
            {
                if (((ind - cDim / 2) % rf + rf) % rf == offset)
                {
                    l = 0;
                    c = ind;
                    pl = new Polyline();

                    do
                    {
                        if (T[l, c] == null)
                        {
                            if (pl.Count > 1)
                            {
                                D2s.Add(pl);
                            }
                            pl = new Polyline();
                        }
                        else
                        {
                            pl.Add(T[l, c].Point);
                        }
                        l++;
                        c++;

                    } while (l < lDim && c < cDim);

                    if (pl.Count > 1)
                    {
                        D2s.Add(pl);
                    }
                }
            }

            return D2s;
        }

        /// <summary>
        /// Returns the four families redrawn on the flat grid from ProjectNodeTable, in the order
        /// H, V, D1, D2. Lines that stop short of the grid get end extensions.
        /// </summary>
        public List<List<Polyline>> GetX0(Point3d origin, Vector3d vector_h, Vector3d vector_v)
        {
            List<List<Polyline>> XO = new List<List<Polyline>>();

            // Get the shifted node table
            GSMasterNode[,] T_temp = ProjectNodeTable(origin, vector_h, vector_v);

            // First determine distances in the three directions
            Vector3d v1 = vector_h;
            Vector3d v2 = vector_v;
            // On the flat grid, D1 lines climb to the right, which is along h + v. D2 lines
            // descend, which is along h - v. The sums use the raw vectors, before unitizing.
            Vector3d v3 = v1 + v2;
            Vector3d v4 = v1 - v2;

            // Vector3d is a struct, so unitizing these local copies leaves the caller's vectors
            // unchanged.
            v1.Unitize();
            v2.Unitize();
            v3.Unitize();
            v4.Unitize();

            XO.Add(GetProjectedPolylines(gspolylines_h, T_temp, v1));
            XO.Add(GetProjectedPolylines(gspolylines_v, T_temp, v2));
            XO.Add(GetProjectedPolylines(gspolylines_d1, T_temp, v3));
            XO.Add(GetProjectedPolylines(gspolylines_d2, T_temp, v4));

            return XO;

        }

        /// <summary>
        /// Returns the stored lines in the order H, V, D1, D2.
        /// </summary>
        public List<List<Polyline>> GetXc()
        {
            return new List<List<Polyline>>
            {
                H,V,D1,D2
            };
        }

        /// <summary>
        /// Reads filtered lines from T. offset applies only to the diagonal families.
        /// </summary>
        public List<List<Polyline>> GetXc(int rf, int offset)
        {
            return new List<List<Polyline>>
            {
                GetPolylinesH(T,rf),
                GetPolylinesV(T,rf),
                GetPolylinesD1(T,rf,offset),
                GetPolylinesD2(T,rf,offset)
            };
        }

        /// <summary>
        /// Needs facets set by Init_GSFacets on every occupied cell. An instance from the
        /// parameterless constructor has no table.
        /// </summary>
        public List<Brep> GetFacets()
        {
            List<Brep> FACES = new List<Brep>();
            GSMasterNode P;

            GSMasterNode[,] T = this.T;
            int lMax = T.GetUpperBound(0);
            int cMax = T.GetUpperBound(1);

            for (int l = T.GetLowerBound(0); l <= lMax; l++)
            {
                for (int c = T.GetLowerBound(1); c <= cMax; c++)
                {
                    P = T[l, c];
                    if (P != null)
                    {
                        FACES.Add(P.Facet.Surface);
                    }
                }
            }

            return FACES;
        }


        //***********************//
        //* AUXILIARY FUNCTIONS *//
        //***********************//

        private void ExportToTXT(List<List<GSMasterNode>> L, int index)
        {
            // Writes one text line per grid row to a fixed file path whose name includes index.
            // Each cell becomes its node's Row and Column, or a dash for null, separated by tabs.
            using (System.IO.StreamWriter WR = new System.IO.StreamWriter
           (@"C:\Documents and Settings\Administrateur\Mes documents\T\T_" + index + ".txt"))
            {
                string lineToWrite;

                foreach (List<GSMasterNode> LL in L)
                {
                    lineToWrite = "";

                    foreach (GSMasterNode PP in LL)
                    {
                        if (PP != null)
                        {
                            lineToWrite = lineToWrite + "(" + PP.Row + "//" + PP.Column + ")" + "\t";
                        }
                        else
                        {
                            lineToWrite = lineToWrite + "-" + "\t";
                        }
                    }
                    WR.WriteLine(lineToWrite);
                }
            }
        }

        /// <summary>
        /// Builds each line from the flat positions of its master nodes, found through their Row
        /// and Column in T_projected. An end whose slave node is not INT is extended along dir by
        /// the length of the matching end segment of the original polyline.
        /// </summary>
        private List<Polyline> GetProjectedPolylines(List<GSPolyline> gspolylines, GSMasterNode[,] T_projected, Vector3d dir)
        {
            List<Polyline> polylines = new List<Polyline>();
            Polyline pl;
            List<GSSlaveNode> gsnodes;
            List<GSMasterNode> masterNodes;
            double dist;
            Point3d pt;

            foreach (GSPolyline gspl in gspolylines)
            {
                pl = new Polyline();
                gsnodes = gspl.GSNodes;
                masterNodes = gspl.GetINTMasterNodeList();

                foreach (GSMasterNode pt1 in masterNodes)
                {
                    // Every master node placed in T has a non-null cell in T_projected, because
                    // ProjectNodeTable fills each cell that T fills.
                    pl.Add(T_projected[pt1.Row, pt1.Column].Point);
                }
                if (!(gsnodes[0].isINT()))
                {
                    Point3d pt0 = gspl.Polyline[0];
                    dist = pt0.DistanceTo(gspl.Polyline[1]);

                    // The first segment keeps its original length but is straightened along -dir.
                    // For example, a first segment 3.2 long puts the new point 3.2 units before
                    // pl[0].
                    pt = pl[0] - dir * dist;
                    pl.Insert(0, pt);
                }
                if (!(gsnodes[gsnodes.Count - 1].isINT()))
                {
                    dist = gspl.Polyline[gspl.Count - 1].DistanceTo(gspl.Polyline[gspl.Count - 2]);
                    // pl[gspl.Count - 2] is pl's last point when the line's only non-INT nodes are
                    // its two ends: one prepended point plus Count - 2 grid points.
                    pt = pl[gspl.Count - 2] + dir * dist;
                    pl.Add(pt);
                }

                polylines.Add(pl);
            }

            return polylines;
        }


        /// <summary>
        /// Replaces a family's list. An unrecognised layer name changes nothing.
        /// </summary>
        private void SetGSPolylines(string layer, List<GSPolyline> gspolylines)
        {
            if (layer == "H") { gspolylines_h = gspolylines; }
            if (layer == "V") { gspolylines_v = gspolylines; }
            if (layer == "D1") { gspolylines_d1 = gspolylines; }
            if (layer == "D2") { gspolylines_d2 = gspolylines; }
        }

    }
}
