/*
 * Represents one node of a row/column grid that can appear in several polylines, one slave node
 * per polyline, each tagged with a layer. The slave list links the node to its polyline so that
 * callers can find its position and its neighbours along a given layer. Row and Column must match
 * the node's position in the grid passed to GetFacetContour. That method builds the outline of the
 * node's tributary facet from the centres of the surrounding grid cells.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using Gridshell.Tools;

namespace Gridshell.GSModel
{
    public class GSMasterNode
    {
        private Point3d point;
        private int row;
        private int col;
        private List<GSSlaveNode> slaveNodes;
        private GSFacet gsFacet;

        /// <summary>
        /// The slave list starts empty, so SlaveCount is 0 until AddSlave is called.
        /// </summary>
        public GSMasterNode(Point3d node)
        {
            point = new Point3d(node);
            SlaveNodes = new List<GSSlaveNode>();
        }

        public Point3d Point
        {
            get { return point; }
            set { point = value; }
        }

        public int Row
        {
            get { return row; }
            set { row = value; }
        }

        public int Column
        {
            get { return col; }
            set { col = value; }
        }

        public List<GSSlaveNode> SlaveNodes
        {
            get { return slaveNodes; }
            set { slaveNodes = value; }
        }

        public int SlaveCount
        {
            get { return slaveNodes.Count; }
        }


        public GSFacet Facet
        {
            get { return gsFacet; }
            set { gsFacet = value; }
        }



        public void AddSlave(GSSlaveNode slaveNode)
        {
            slaveNodes.Add(slaveNode);
        }


        /// <summary>
        /// Only the first slave on the given layer is used; the ref arguments are left unchanged
        /// when the method returns false.
        /// </summary>
        public bool TryGetGSPolyline(string layer, ref GSPolyline gspolyline, ref int index)
        {
            foreach (var slaveNode in slaveNodes)
            {
                if (slaveNode.Layer == layer)
                {
                    gspolyline = slaveNode.GSPolyline;
                    index = gspolyline.GSNodes.IndexOf(slaveNode);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// dir 1 gives the next node along the layer's polyline and dir -1 the previous one, with
        /// null past either end. Any other dir value, or no slave on that layer, also gives null.
        /// </summary>
        public GSMasterNode TryGetContiguousGSMasterNode(string layer, int dir)
        {
            foreach (var slaveNode in slaveNodes)
            {
                if (slaveNode.Layer == layer)
                {
                    GSPolyline gspolyline = slaveNode.GSPolyline;
                    int index = gspolyline.GSNodes.IndexOf(slaveNode);
                    int count = gspolyline.Count;

                    if (dir == 1)
                    {
                        if (index < count - 1)
                            return gspolyline[index + 1].MasterNode;
                        else
                            return null;
                    }
                    else if (dir == -1)
                    {
                        if (index > 0)
                            return gspolyline[index - 1].MasterNode;
                        else
                            return null;
                    }
                }
            }

            return null;
        }







        #region new methods for constructing facet map


        /// <summary>
        /// Returns an empty list for nodes on the first or last row or column, so only interior
        /// nodes can get a contour. Row and Column default to 0, so a node whose indices were never
        /// set also falls into this case.
        /// </summary>
        public List<Point3d> GetFacetContour(Point3d?[,] T)
        {
            int r = Row;
            int c = Column;
            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);

            List<Point3d> Contour = new List<Point3d>();

            // The interior check keeps every r±1 and c±1 index below inside the array bounds.
            if (r > 0 & r < totalRow - 1 & c > 0 & c < totalColumn - 1)
            {
                // Each of the four blocks tests one grid cell touching the node, taken in turn
                // around it: (+row,+col), (+row,-col), (-row,-col), (-row,+col). A cell adds its
                // centroid only if all four corner points exist, so the contour holds 0 to 4
                // points in that cyclic order.
                if (T[r, c] != null & T[r, c + 1] != null & T[r + 1, c + 1] != null & T[r + 1, c] != null)
                {
                    Contour.Add(RHFunctions.Centroid(new List<Point3d>() { T[r, c].Value, T[r, c + 1].Value, T[r + 1, c + 1].Value, T[r + 1, c].Value }));
                }


                if (T[r, c] != null & T[r + 1, c] != null & T[r + 1, c - 1] != null & T[r, c - 1] != null)
                {
                    Contour.Add(RHFunctions.Centroid(new List<Point3d>() { T[r, c].Value, T[r + 1, c].Value, T[r + 1, c - 1].Value, T[r, c - 1].Value }));
                }


                if (T[r, c] != null & T[r, c - 1] != null & T[r - 1, c - 1] != null & T[r - 1, c] != null)
                {
                    Contour.Add(RHFunctions.Centroid(new List<Point3d>() { T[r, c].Value, T[r, c - 1].Value, T[r - 1, c - 1].Value, T[r - 1, c].Value }));
                }


                if (T[r, c] != null & T[r - 1, c] != null & T[r - 1, c + 1] != null & T[r, c + 1] != null)
                {
                    Contour.Add(RHFunctions.Centroid(new List<Point3d>() { T[r, c].Value, T[r - 1, c].Value, T[r - 1, c + 1].Value, T[r, c + 1].Value }));
                }

            }


            return Contour;
        }






        #endregion
    }
}
