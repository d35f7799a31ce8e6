using Rhino.Geometry;
using System.Collections.Generic;

namespace Gridshell.GSModel
{
    /// <summary>
    /// One input polyline of a layer ("H", "V", "D1" or "D2"), kept exactly and in order, with one
    /// slave node per vertex. Num is 1-based within the layer.
    /// </summary>
    public class GSPolyline
    {
        private Polyline polyline;
        private int num;
        private List<GSSlaveNode> gsNodes;

        /// <summary>
        /// Placeholder only: it has no polyline and no nodes.
        /// </summary>
        public GSPolyline()
        {
        }

        /// <summary>
        /// w, the mesh size, is not used by the polyline.
        /// </summary>
        public GSPolyline(Polyline polyline, string layer, int num, double w)
        {
            this.polyline = polyline;
            this.num = num;
            gsNodes = new List<GSSlaveNode>();
            for (int i = 0; i < polyline.Count; i++)
            {
                gsNodes.Add(new GSSlaveNode(this, layer, i + 1));
            }
        }

        public int Num
        {
            get { return num; }
            set { num = value; }
        }

        public int Count
        {
            get { return gsNodes.Count; }
        }

        public Polyline Polyline
        {
            get { return polyline; }
        }

        /// <summary>
        /// GSNodes[i] is the slave node at Polyline[i]. The same instances are returned every time.
        /// </summary>
        public List<GSSlaveNode> GSNodes
        {
            get { return gsNodes; }
        }

        public GSSlaveNode this[int i]
        {
            get { return gsNodes[i]; }
        }

        /// <summary>
        /// The master nodes of the crossing slave nodes, in vertex order. Free ends that cross
        /// nothing are left out.
        /// </summary>
        public List<GSMasterNode> GetINTMasterNodeList()
        {
            List<GSMasterNode> masterNodes = new List<GSMasterNode>();
            foreach (GSSlaveNode slaveNode in gsNodes)
            {
                if (slaveNode.isINT())
                {
                    masterNodes.Add(slaveNode.MasterNode);
                }
            }
            return masterNodes;
        }
    }
}
