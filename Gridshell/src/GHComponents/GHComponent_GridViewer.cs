/*
 * Grasshopper component that draws the bars of a GSMesh as a flat grid in a chosen plane.
 * SolveInstance builds two direction vectors in that plane: the plane's X axis, and that axis
 * rotated by teta degrees about the plane normal. It passes both vectors with the plane origin to
 * GSMesh.GetX0, which returns four polyline lists that go to the H, V, D1 and D2 outputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Gridshell.Tools;
using Gridshell.GHData;
using Gridshell.GSModel;
using Rhino.Geometry;

namespace Gridshell.GHComponents
{
  public class GHComponent_GridViewer : GH_Component
  {
    public GHComponent_GridViewer()
      : base("GridViewer", "GridViewer", "Display of mesh bars.", "Gridshell", "Model")
    {
      GridshellInfo infos = new GridshellInfo();
      if (System.DateTime.Now > infos.expirationDate) throw new Exception("Enable to launch the gridshell library. Please contact the author."); 
    }
    public override Guid ComponentGuid
    {
      get { return new Guid("{15BB0982-4ADD-42EA-A588-C420DA29D3CA}"); }
    }
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.secondary; }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new GHParam_GSMesh(), "GSMesh", "GSMesh", "input gsmesh", GH_ParamAccess.item);
      pManager.AddPlaneParameter("Grid Plane","gridplane","The plane for grid projection",GH_ParamAccess.item,new Plane(new Point3d(0,0,0),new Vector3d(0,0,1)));
      pManager.AddNumberParameter("Teta","teta","angle of the flat grid",GH_ParamAccess.item,90.0);
      pManager.AddBooleanParameter("True Length","TL","Show true length for triagulation",GH_ParamAccess.item, false);

      pManager[0].Optional = false;
      pManager[1].Optional = false;
      pManager[2].Optional = false;
      pManager[3].Optional = false;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_CurveParam("Polylines H","H","The polylines of the H direction");
      pManager.Register_CurveParam("Polylines V","V","The polylines of the V direction");
      pManager.Register_CurveParam("Polylines D1","D1","The polylines of the D1 direction");
      pManager.Register_CurveParam("Polylines D2","D2","The polylines of the D2 direction");
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      GHType_GSMesh gsmesh=null;
      // These starting values are overwritten by the inputs, whose registered defaults are the
      // same plane at the origin with normal (0,0,1) and an angle of 90.
      Plane p=new Plane(new Point3d(0,0,0),new Vector3d(0,0,1));
      double teta=90.0;
      bool true_length=false;
      // The mesh is read last, after the plane and the angle, and any failed read ends the solve
      // with no output.
      if (!DA.GetData(1, ref p)) return;
      if (!DA.GetData(2, ref teta)) return;
      if (!DA.GetData(3, ref true_length)) return;

      if (!DA.GetData(0, ref gsmesh)) return;

      Vector3d V1 = p.XAxis;
      Vector3d V2 = p.XAxis;
      // Degrees are converted to radians, so teta 90 gives π/2 and turns V2 from the plane's X
      // axis onto its Y axis. With teta 60, V1 and V2 are 60 degrees apart.
      V2.Rotate(teta*Math.PI/180, p.Normal);

      // The four lists in grid are sent to outputs 0–3 in order.
      List<List<Polyline>> grid = gsmesh.Value.GetX0(p.Origin, V1, V2);
      DA.SetDataList(0, grid[0]);
      DA.SetDataList(1, grid[1]);
      DA.SetDataList(2, grid[2]);
      DA.SetDataList(3, grid[3]);
    }
  }
}
