using Rhino.Geometry;

namespace Gridshell.GSModel
{
    /// <summary>
    /// One vertex of one GSPolyline. The master node merges the slave nodes of all polylines that
    /// share the vertex.
    /// </summary>
    public class GSSlaveNode
    {
        private GSMasterNode masterNode;
        private GSPolyline gsPolyline;
        private string layer;
        private int num;

        public GSSlaveNode(GSPolyline gsPolyline, string layer, int num)
        {
            this.gsPolyline = gsPolyline;
            this.layer = layer;
            this.num = num;
        }

        public GSMasterNode MasterNode
        {
            get { return masterNode; }
            set { masterNode = value; }
        }

        public GSPolyline GSPolyline
        {
            get { return gsPolyline; }
        }

        public string Layer
        {
            get { return layer; }
        }

        /// <summary>
        /// 1-based index of the node along its polyline.
        /// </summary>
        public int Num
        {
            get { return num; }
        }

        /// <summary>
        /// The master node's table row. A master node that is not in the table keeps 0.
        /// </summary>
        public int Row
        {
            get { return masterNode.Row; }
        }

        public int Column
        {
            get { return masterNode.Column; }
        }

        /// <summary>
        /// The master node's position, or null while the node has no master node.
        /// </summary>
        public Point3d? Point
        {
            get
            {
                if (masterNode == null) { return null; }
                return masterNode.Point;
            }
        }

        /// <summary>
        /// True at a crossing, where the master node is shared by more than one polyline.
        /// </summary>
        public bool isINT()
        {
            return masterNode.SlaveCount > 1;
        }
    }
}
