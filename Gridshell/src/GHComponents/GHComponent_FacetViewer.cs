/*
 * Grasshopper component that lists the facets of a GSMesh for display. SolveInstance walks every
 * entry of the mesh's GSNodeTable and skips nulls. For each master node it collects the facet
 * type, the facet surface, the node point and an area vector into four parallel lists, so index i
 * in every output refers to the same facet. The ALL input chooses between every facet and only
 * those whose Type is true.
 */
using System;
using Grasshopper.Kernel;
using Gridshell.Tools;
using Gridshell.GHData;
using Gridshell.GSModel;
using Rhino.Geometry;
using System.Collections.Generic;
using Rhino;

using Rhino.DocObjects;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;




namespace Gridshell.GHComponents
{
  public class GHComponent_FacetViewer : GH_Component
  {

    #region constructor

    public GHComponent_FacetViewer()
      : base("FacetViewer", "FacetViewer", "Visiualization of facets", "Gridshell", "Model")
    {
      GridshellInfo infos = new GridshellInfo();
      if (System.DateTime.Now > infos.expirationDate) throw new Exception("Enable to launch the gridshell library. Please contact the author."); 
    }
    #endregion

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("07bf8af9-fb43-41df-9e35-bdda8c467222"); }
    }

    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.secondary; }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);
      pManager.AddBooleanParameter("ALL", "ALL", "true ALL Facets", GH_ParamAccess.item, false);

      pManager[0].Optional = false;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_BooleanParam("Type", "type", "Facet type (allow sorting)");
      pManager.Register_BRepParam("Brep surface", "srf", "Brep representation of facets");
      pManager.Register_PointParam("Center point", "pt", "Facet masterNode point");
      pManager.Register_VectorParam("Area vector", "a", "Facet area vector");
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      GHType_GSMesh gsmesh = null;
      // The initial true is overwritten by input 1, whose registered default is false. Without a
      // connection, only facets with Type true are listed.
      bool all = true;

      if (!DA.GetData(0, ref gsmesh)) return;
      if (!DA.GetData(1, ref all)) return;

      GSMesh mesh = gsmesh.Value;

      int line = mesh.GSNodeTable.GetLength(1);
      int column = mesh.GSNodeTable.GetLength(0);
      List<bool> type = new List<bool>();
      List<Brep> srf = new List<Brep>();
      List<Point3d> pt = new List<Point3d>();
      List<Vector3d> areavect = new List<Vector3d>();

      if (all) {
        // foreach over the two-dimensional table visits entries with the last index changing
        // fastest, which fixes the order of all four outputs.
        foreach (GSMasterNode f in mesh.GSNodeTable) {
          if (f != null) {
            type.Add(f.Facet.Type);
            srf.Add(f.Facet.Surface);
            pt.Add(f.Point);
            // The area vector is the facet normal scaled by the facet area: area 2 with normal
            // (0,0,1) gives (0,0,2).
            areavect.Add(f.Facet.Area * f.Facet.Normal);
          }
        }
      }
      else {
        foreach (GSMasterNode f in mesh.GSNodeTable) {
          if (f != null) {
            // In this branch every stored type is true, so the type output holds only true values.
            if (f.Facet.Type) {
              type.Add(f.Facet.Type);
              srf.Add(f.Facet.Surface);
              pt.Add(f.Point);
              areavect.Add(f.Facet.Area * f.Facet.Normal);
            }
          }
        }
      }
      DA.SetDataList(0, type);
      DA.SetDataList(1, srf);
      DA.SetDataList(2, pt);
      DA.SetDataList(3, areavect);
    }
  }
}
