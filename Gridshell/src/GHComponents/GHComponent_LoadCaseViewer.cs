/*
 * Unpacks a load case into parallel display lists for the nodes that carry a load. SolveInstance
 * takes the GSMesh stored inside the case and walks its two-dimensional node table row by row. For
 * each loaded node it collects the facet type, facet surface, node point, facet area vector and
 * load vector. All five lists grow in the same step, so item k of every list describes the same
 * node.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using Gridshell.GHData;
using Gridshell.GSModel;

namespace Gridshell.GHComponents
{
    public class GHComponent_LoadCaseViewer : GH_Component
    {
        #region "Constructor"

        /// <summary>
        /// Initializes a new instance of the GHComponent_LoadCaseViewer class.
        /// </summary>
        public GHComponent_LoadCaseViewer() : base("LC Viewer", "LC Viewer", "Display of a Load Case.", "Gridshell", "Load Case") 
        {
            // Construction throws once the current time is past GridshellInfo.expirationDate, so
            // the component cannot be created after that moment.
            GridshellInfo infos = new GridshellInfo();
            if (DateTime.Now > infos.expirationDate)
            {
                throw new Exception("Enable to launch the gridshell library. Please contact the author.");
            }
        }
        #endregion

        public override System.Guid ComponentGuid
        {
            get { return new Guid("{720C9783-42F8-4CC9-83C4-2775E29454D8}"); }
        }

         public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        #region "Methods"
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GHParam_GSLoadCase(), "GSLoadCase", "GSLoadCase", "", GH_ParamAccess.item);

            pManager[0].Optional = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The order of these five outputs must match the SetDataList indices 0 to 4 in
            // SolveInstance.
            pManager.Register_BooleanParam("Type", "type", "Facet type (allow sorting)");
            pManager.Register_BRepParam("Brep surface", "srf", "Brep representation of facets");
            pManager.Register_PointParam("Center point", "pt", "Facet masterNode point");
            pManager.Register_VectorParam("Area vector", "a", "Facet area vector");
            pManager.Register_VectorParam("Load vector", "F", "Load vector");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {   // declare variable
            GHType_GSLoadCase gILCase_GS = null;

            if (DA.GetData<GHType_GSLoadCase>(0, ref gILCase_GS))
            {
                GSLoadCase lCase = gILCase_GS.Value;
                // The mesh is taken from the case itself, so the nodes and loads read below belong
                // to the same model.
                GSMesh gsm = lCase.GSMesh;

                // GetLength(1) is the extent of the second index j and GetLength(0) that of the
                // first index i; NodeLoads is read with the same (i, j) pairs.
                Int32 dim1 = gsm.GSNodeTable.GetLength(1);
                Int32 dim0 = gsm.GSNodeTable.GetLength(0);

                List<Boolean> type = new List<Boolean>();
                List<Brep> srf = new List<Brep>();
                List<Point3d> nodalPt = new List<Point3d>();
                List<Vector3d> a = new List<Vector3d>();
                List<Vector3d> n = new List<Vector3d>();
                
                // Rows i are walked in the outer loop and columns j in the inner one, which sets
                // the order of all output lists.
                for (Int32 i = 0; i < dim0; i++)
                {
                    for (Int32 j = 0; j < dim1; j++)
                    {
                        // Null slots in the node table and nodes whose NodeLoads entry has no
                        // value are both skipped; a case with no loads therefore outputs five
                        // empty lists.
                        if (gsm.GSNodeTable[i, j] != null && lCase.NodeLoads[i, j].HasValue)
                        {
                            type.Add(gsm.GSNodeTable[i, j].Facet.Type);
                            srf.Add(gsm.GSNodeTable[i, j].Facet.Surface);
                            nodalPt.Add(gsm.GSNodeTable[i, j].Point);
                            // The area vector is the facet area scaled along its normal. Example:
                            // area 2.0 with normal (0, 0, 1) gives (0, 0, 2).
                            a.Add(gsm.GSNodeTable[i, j].Facet.Area * gsm.GSNodeTable[i, j].Facet.Normal);
                            n.Add(lCase.NodeLoads[i,j].Value);
                        }
                    }
                }

                // Each list is set on its own output index, and all five have equal length.
                DA.SetDataList(0, type);
                DA.SetDataList(1, srf);
                DA.SetDataList(2, nodalPt);
                DA.SetDataList(3, a);
                DA.SetDataList(4, n);
            }

        }
        #endregion
    }
}
