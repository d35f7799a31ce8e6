/*
 * Grasshopper component that meshes a Brep surface with the compass method from four directrix
 * curves and returns the bars as four lists of polylines. SolveInstance reads the inputs into
 * instance fields, builds a Compass from the two tolerances, and calls CompassMethod.
 * CompassMethod returns a grid of optional node points together with per-step counts and timings.
 * The grid size, the number of placed nodes and the timings are reported as warning messages.
 * RHFunctions then turns the same grid into the H, V, D1 and D2 polylines.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Gridshell.Tools;
using Gridshell.GHData;
using Gridshell.GSModel;
using System.Windows.Forms;

namespace Gridshell.GHComponents
{
  public class GHComponent_CompassMeshBrep : GH_Component
  {

    #region fields
    double overlap_tolerance;
    Curve  dx1;
    Curve  dx2;
    Curve  dx3;
    Curve  dx4;
    Brep domainSrf;
    Compass compass;
    /// <summary>
    /// w, rf and intersection_tolerance start at the values registered as defaults for inputs 5, 6
    /// and 7, and overlap_tolerance is left at 0, which becomes the default of input 8.
    /// </summary>
    double w = 1;
    double intersection_tolerance = 0.001;
    int rf = 1;

    #endregion
    #region constructor
    /// <summary>
    /// Each component must have a public constructor without any arguments.
    /// </summary>
    /// 
    public GHComponent_CompassMeshBrep()
      : base("Compass", "Compass", "Mesh a surface with the compass method", "Gridshell", "Compass")
    {
      GridshellInfo infos = new GridshellInfo();
      // Construction throws once the current time is past the expiration date held by
      // GridshellInfo, so the component can no longer be created after it.
      if (System.DateTime.Now > infos.expirationDate) throw new Exception("Enable to launch the gridshell library. Please contact the author."); 
    }
    #endregion

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid
    {
      get { return new Guid("{AD0ABB97-343E-4F18-9BF8-10890A907449}"); }
    }

    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.secondary; }
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      //0
      pManager.AddCurveParameter("Directrix 1", "dx1", "The first mesh directrix", GH_ParamAccess.item);
      //1
      pManager.AddCurveParameter("Directrix 2", "dx2", "The second mesh directrix", GH_ParamAccess.item);
      //2
      pManager.AddCurveParameter("Directrix 1", "dx3", "The third mesh directrix", GH_ParamAccess.item);
      //3
      pManager.AddCurveParameter("Directrix 2", "dx4", "The forth mesh directrix", GH_ParamAccess.item);
      //4
      pManager.AddBrepParameter("Domain Surface", "srf", "The domain surface to mesh", GH_ParamAccess.item);
      //5
      pManager.AddNumberParameter("w", "w", "The mesh size", GH_ParamAccess.item, w);
      //6
      pManager.AddIntegerParameter("Refine factor", "rf", "The number of bars to delete", GH_ParamAccess.item, rf);
      ///7
      pManager.AddNumberParameter("intersection_tolerance","INTERSECTION","The intersection tolerance", GH_ParamAccess.item, intersection_tolerance);
      ///8
      pManager.AddNumberParameter("overlap_tolerance","OVERLAP","The overlap tolerance", GH_ParamAccess.item, overlap_tolerance);

      // Only the two tolerances are marked optional, and each of them has a default registered
      // above.
      pManager[0].Optional = false;
      pManager[1].Optional = false;
      pManager[2].Optional = false;
      pManager[3].Optional = false;
      pManager[4].Optional = false;
      pManager[5].Optional = false;
      pManager[6].Optional = false;
      pManager[7].Optional = true;
      pManager[8].Optional = true;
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
      // Each input is written straight into its field through ref. The method stops at the first
      // input that cannot be read and leaves the outputs unset.
      if (!DA.GetData(4, ref domainSrf)) return;
      if (!DA.GetData(5, ref w)) return;
      if (!DA.GetData(6, ref rf)) return;
      if (!DA.GetData(7, ref intersection_tolerance)) return;
      if (!DA.GetData(8, ref overlap_tolerance)) return;

      // The non-short-circuit & calls GetData on all four directrices even when an earlier one
      // fails, and meshing runs only if all four were read.
      if (DA.GetData(0, ref dx1) & DA.GetData(1, ref dx2) & DA.GetData(2, ref dx3) & DA.GetData(3, ref dx4)) {
        compass = new Compass(intersection_tolerance,overlap_tolerance);

        int[] run_count;
        TimeSpan[] run_time;

        // nodes_table is indexed [column, line], and a null entry marks a grid position where no
        // node was placed. As read below, run_time entries 0–3 are the Di steps, 4–7 the Qi steps
        // and 8 the whole method, and run_count's first eight entries pair with those first eight
        // timings.
        Point3d?[,] nodes_table = compass.CompassMethod(domainSrf, new Curve[4] { dx1, dx2, dx3, dx4 }, w, rf,out run_count, out run_time);


        // For a table of 10 by 12, column is 10 and line is 12, and the first message reads "T :
        // 10X12 (120)". The node count then counts only non-null entries, so it can be smaller
        // than 120.
        int line = nodes_table.GetLength(1);
        int column = nodes_table.GetLength(0);
        int nodes = 0;
        double total_run_time = 0;
				foreach (Point3d? pt in nodes_table)
					if (pt != null)
						nodes++;

        //Write the runtimes
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "T : " + column + "X" + line + " (" + column*line + ")");
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "T : " + nodes + " noeuds");

        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "------------------------------------");
        for (int i = 0; i < 4; i++) {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "D" + (i + 1) + " exécuté en " + (int)run_time[i].TotalMilliseconds + "ms //" + run_count[i]);
          total_run_time += run_time[i].TotalMilliseconds;
        }
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Temps d'exécution Di : " + (int)total_run_time + " ms");
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "------------------------------------");
        // After this reset, total_run_time sums only the Qi timings, and the per-node figure
        // divides that sum by nodes: 500 ms over 200 nodes gives 2.5 ms.
        total_run_time = 0;
        for (int i = 0; i < 4; i++) {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Q" + (i + 1) + " exécuté en " + (int)run_time[4 + i].TotalMilliseconds + "ms //" + run_count[4 + i]);
          total_run_time += run_time[4 + i].TotalMilliseconds;
        }
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Temps d'exécution Qi : " + (int)total_run_time + " ms");
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "------------------------------------");
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Temps d'exécution par noeud : " + (Math.Round(total_run_time/nodes,2)) + " ms");
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Temps méthode du compas : " + (int)run_time[8].TotalMilliseconds + " ms");
        
        //Output
        DA.SetDataList(0, RHFunctions.GetPolylinesH(nodes_table));
        // All four outputs come from the same nodes_table, one polyline list per direction, in the
        // order H, V, D1, D2.
        DA.SetDataList(1, RHFunctions.GetPolylinesV(nodes_table));
        DA.SetDataList(2, RHFunctions.GetPolylinesD1(nodes_table));
        DA.SetDataList(3, RHFunctions.GetPolylinesD2(nodes_table));
      }
    }
  }
}
