/*
 * Grasshopper component that takes two crossing curves and uses Compass.PrepareDirectrix to split
 * and orient them into four directrices. PrepareDirectrix returns the directrices and fills the
 * intersection point, the four start tangents and a status flag through ref parameters. The flag
 * decides the outcome: the component either reports an error and stops, or warns and still
 * outputs, or outputs without a message.
 */
using System;
using Grasshopper.Kernel;
using Gridshell.Tools;
using Rhino.Geometry;

namespace Gridshell.GHComponents
{
  public class GHComponent_Directrix : GH_Component
  {

    #region fields
    Curve  D1;
    Curve  D2;
    double overlap_tolerance;
    /// <summary>
    /// These starting values become the defaults of inputs 2 and 3: 0.001 for the intersection
    /// tolerance and 0 for the overlap tolerance.
    /// </summary>
    double intersection_tolerance = 0.001;
    #endregion

    public GHComponent_Directrix()
      : base("Directrix", "Directrix", "Subdivide and orient 2 secant curves in 4 compass-like directrices", "Gridshell", "Compass")
    {
      GridshellInfo infos = new GridshellInfo();
      // Construction throws once the current time is past GridshellInfo's expiration date, as in
      // the other components.
      if (System.DateTime.Now > infos.expirationDate) throw new Exception("Enable to launch the gridshell library. Please contact the author."); 
    }
    public override Guid ComponentGuid
    {
      get { return new Guid("{67ccf2eb-c5dc-4beb-a5dd-4a468170c7d4}"); }
    }
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.primary; }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      //0
      pManager.AddCurveParameter("Directrix 1", "D1", "The first curved directrix", GH_ParamAccess.item);
      //1
      pManager.AddCurveParameter("Directrix 2", "D2", "The second curved directrix", GH_ParamAccess.item);
      ///2
      pManager.AddNumberParameter("intersection_tolerance","INTERSECTION","The intersection tolerance", GH_ParamAccess.item, intersection_tolerance);
      ///3
      pManager.AddNumberParameter("overlap_tolerance","OVERLAP","The overlap tolerance", GH_ParamAccess.item, overlap_tolerance);

      pManager[0].Optional = false;
      pManager[1].Optional = false;
      pManager[2].Optional = false;
      pManager[3].Optional = false;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_CurveParam("Directrix 1", "dx1", "The first grid directrix");
      pManager.Register_CurveParam("Directrix 2", "dx2", "The second grid directrix");
      pManager.Register_CurveParam("Directrix 3", "dx3", "The third grid directrix");
      pManager.Register_CurveParam("Directrix 4", "dx4", "The forth grid directrix");
      pManager.Register_PointParam("Intersection point", "pt", "The intersection point");
      pManager.Register_VectorParam("Tangent 1", "t1", "The tangent of the first directrix at start-point");
      pManager.Register_VectorParam("Tangent 2", "t2", "The tangent of the second directrix at start-point");
      pManager.Register_VectorParam("Tangent 3", "t3", "The tangent of the third directrix at start-point");
      pManager.Register_VectorParam("Tagent 4", "t4", "The tangent of the forth directrix at start-point");
    }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // The & reads both curves before testing, so a missing curve on either input ends the solve.
      if (!(DA.GetData(0, ref D1) & DA.GetData(1, ref D2))) return;
      if (!DA.GetData(2, ref intersection_tolerance))return;
      if (!DA.GetData(3, ref overlap_tolerance))return;

      Compass cp = new Compass(intersection_tolerance, overlap_tolerance);
      // This initial array is discarded, because directrices is reassigned from PrepareDirectrix's
      // return value.
      Curve[] directrices = new Curve[4];
      Point3d pt = new Point3d();
      Vector3d[] tgs = new Vector3d[4];
      // flag starts at -1, so if PrepareDirectrix leaves it unchanged, the switch reports a
      // generic execution error.
      int flag = -1;

      directrices = cp.PrepareDirectrix(D1,D2,ref pt, ref tgs, ref flag);
      // Flag 1 (the curves do not cross) and flag 2 (they cross more than once) stop with a
      // warning and no outputs. Flag 3 (overlapping intersection) warns but still sets the
      // outputs. Any other value, such as 0, sets the outputs without a message.
      switch(flag){
        case -1:
        {AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ERROR de l'exécution du composant");return;}
        case 1:
        {AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "ERROR : D1 et D2 ne sont pas sécantes");return;}
        case 2:
        {AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "ERROR : D1 et D2 sont sécantes en plus d'un point");return;}
        case 3:
        {AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "WARNING : intersection overlap");break;}
      }


      
      // Outputs 0–3 take the directrices in array order.
      DA.SetData(0, directrices[0]);
      DA.SetData(1, directrices[1]);
      DA.SetData(2, directrices[2]);
      DA.SetData(3, directrices[3]);
      // pt and tgs come only from PrepareDirectrix through ref. tgs[i] is the tangent of directrices[i]
      // at its start point.
      DA.SetData(4, pt);
      DA.SetData(5, tgs[0]);
      DA.SetData(6, tgs[1]);
      DA.SetData(7, tgs[2]);
      DA.SetData(8, tgs[3]);
    }
  }
}
