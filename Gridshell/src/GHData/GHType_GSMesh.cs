using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using Grasshopper.Kernel;
using Gridshell.GSModel;

namespace Gridshell.GHData
{
    /// <summary>
    /// Wraps a GSMesh so it can flow through Grasshopper wires and be cast to surface facets.
    /// </summary>
    public class GHType_GSMesh : GH_Goo<GSMesh>
    {
        public GHType_GSMesh()
        {
        }

        public GHType_GSMesh(GSMesh mesh)
        {
            Value = mesh;
        }

        /// <summary>
        /// Copies only the reference, so the duplicate shares the same GSMesh instance.
        /// </summary>
        public GHType_GSMesh(GHType_GSMesh data)
        {
            Value = data.Value;
        }

        public override IGH_Goo Duplicate()
        {
            return new GHType_GSMesh(this);
        }
        
        public override GSMesh Value
        {
            get { return base.Value; }
            set { base.Value = value; } 
        }
        
        /// <summary>
        /// Always reports valid, even when Value is null.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override string TypeName
        {
            get
            {
                return "GSMesh";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Represents a GSMesh object.";
            }
        }

        public override string ToString()
        {
            return "TODO : Donner une description textuelle du maillage";
        }

        /// <summary>
        /// Turns the mesh into a list of GH_Brep, one per facet from GetFacets, for a target type
        /// that can hold that list; any other target type returns false.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            // These checks only print to the Rhino command line and do not affect the result.
            RhinoApp.WriteLine(typeof(Q).IsAssignableFrom(typeof(Brep)).ToString());
            RhinoApp.WriteLine(typeof(Q).IsAssignableFrom(typeof(List<Brep>)).ToString());
            RhinoApp.WriteLine(typeof(Q).IsAssignableFrom(typeof(GH_Brep)).ToString());
            RhinoApp.WriteLine(typeof(Q).IsAssignableFrom(typeof(List<GH_Brep>)).ToString());
            // Passes only for the types that can hold the whole list, such as object; a single
            // GH_Brep cannot hold every facet.
            if (typeof(Q).IsAssignableFrom(typeof(List<GH_Brep>)))
            {
                List<GH_Brep> segmentlist = new List<GH_Brep>();
                foreach (Brep segment in Value.GetFacets())
                {
                    segmentlist.Add(new GH_Brep(segment));
                }
                // Boxing through object lets the list be cast to the generic Q.
                object mylist = segmentlist;
                target = (Q)mylist;
                return true;
            }

            return false;
        }
    }
}
