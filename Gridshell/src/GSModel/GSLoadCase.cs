/*
 * Holds one numbered, titled load case and turns it into a grid of nodal load vectors that lines
 * up cell by cell with a master-node grid T. Each LC_ method except the single-argument
 * LC_NodalUniform replaces nodeLoads with a fresh array the size of T. It then fills every cell
 * whose master node exists, leaving cells with no node null. The face-based methods scale each
 * node's load by the area and normal of that node's Facet, so Facet must be set on every non-null
 * node before they are called. The last method called decides the contents of nodeLoads, IsUniform
 * and the private type tag.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Gridshell.GSModel
{
    public class GSLoadCase
    {
        #region Field

        private int number;
        private string title;
        private string description;
        /// <summary>
        /// Set to "Node" by the nodal method and to "Face" by the area-based methods.
        /// </summary>
        private string type;

        private bool isUniform;
        /// <summary>
        /// Set only by LC_NodalUniform, LC_Snow(T, uniformLoad) and LC_SurfaciqueDeadLoad; the
        /// other methods leave whatever value was there before.
        /// </summary>
        private Vector3d uniformLoad;

        /// <summary>
        /// Indexed [row, column] exactly like the grid T passed to the LC_ methods; a null cell
        /// means either no node there or, for projection-based loads, no hit on the load surface.
        /// </summary>
        public Vector3d?[,] nodeLoads;

        private GSMesh mesh;

        #endregion

        #region Constructor

        public GSLoadCase(int number, string title, string description)
        {
            this.number = number;
            this.title = title;
            this.description = description;
        }

        /// <summary>
        /// Only this constructor sets mesh, so GSMesh returns null for cases built with the
        /// three-argument form.
        /// </summary>
        public GSLoadCase(int number, string title, string description, GSMesh mesh)
        {
            this.number = number;
            this.title = title;
            this.description = description;
            this.mesh = mesh;
        }

        #endregion

        #region Properties

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        public String Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool IsUniform
        {
            get { return isUniform; }
        }

        public Vector3d UniformLoad
        {
            get { return uniformLoad; }
        }

        public Vector3d?[,] NodeLoads
        {
            get { return nodeLoads; }
        }

        public GSMesh GSMesh
        {
            get { return mesh; }
        }




        #endregion

        #region Methods

        #region LC with NodalUniform

        /// <summary>
        /// Records the load without building nodeLoads, so any array left by an earlier call stays
        /// in place.
        /// </summary>
        public void LC_NodalUniform(Vector3d uniformLoad)
        {
            isUniform = true;
            type = "Node";
            this.uniformLoad = uniformLoad;
        }

        public void LC_NodalUniform(GSMasterNode[,] T, Vector3d uniformLoad)
        {
            isUniform = true;
            type = "Node";
            this.uniformLoad = uniformLoad;

            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);
            // A new array starts with every cell null, so cells where T has no node stay null
            // after the loop.
            nodeLoads = new Vector3d?[totalRow, totalColumn];

            for (int rowIndex = 0; rowIndex < totalRow; rowIndex++)
            {
                for (int colIndex = 0; colIndex < totalColumn; colIndex++)
                {
                    if (T[rowIndex, colIndex] != null)
                    {
                        // Every existing node gets the same vector, whatever its facet size.
                        nodeLoads[rowIndex, colIndex] = new Vector3d(this.uniformLoad);
                    }
                }
            }
        }

        /// <summary>
        /// Each node's load is p times its facet area, directed against the facet normal: with area
        /// 2, p 3 and normal (0,0,1) the node gets (0,0,-6).
        /// </summary>
        public void LC_Pressure(GSMasterNode[,] T, double p)
        {
            isUniform = true;
            type = "Face";

            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);
            nodeLoads = new Vector3d?[totalRow, totalColumn];

            Vector3d pressure;
            Vector3d normalFacet;
            double area;

            for (int rowIndex = 0; rowIndex < totalRow; rowIndex++)
            {
                for (int colIndex = 0; colIndex < totalColumn; colIndex++)
                {
                    if (T[rowIndex, colIndex] != null)
                    {
                        area = T[rowIndex, colIndex].Facet.Area;
                        normalFacet = T[rowIndex, colIndex].Facet.Normal;
                        pressure = -area * p * normalFacet;
                        nodeLoads[rowIndex, colIndex] = new Vector3d(pressure);
                    }
                }
            }
        }


        /// <summary>
        /// Weights the given load by the facet's area projected onto the plane perpendicular to the
        /// load direction. With area 2, a facet normal whose dot product with the unit load
        /// direction is 0.5, and uniformLoad (0,0,-1), the node gets 1 × (0,0,-1).
        /// </summary>
        public void LC_Snow(GSMasterNode[,] T, Vector3d uniformLoad)
        {
            isUniform = true;
            type = "Face";

            this.uniformLoad = uniformLoad;

            Vector3d uload = new Vector3d(uniformLoad);
            // A unit direction is needed so that the dot product below measures only the facet's
            // tilt and not the load's magnitude.
            uload.Unitize();

            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);
            nodeLoads = new Vector3d?[totalRow, totalColumn];

            Vector3d load;
            Vector3d normalFacet;
            double area;

            for (int rowIndex = 0; rowIndex < totalRow; rowIndex++)
            {
                for (int colIndex = 0; colIndex < totalColumn; colIndex++)
                {
                    if (T[rowIndex, colIndex] != null)
                    {
                        area = T[rowIndex, colIndex].Facet.Area;
                        normalFacet = T[rowIndex, colIndex].Facet.Normal;
                        // Math.Abs makes the result the same whichever way the facet normal
                        // points.
                        load = Math.Abs(area * Vector3d.Multiply(normalFacet, uload)) * uniformLoad;
                        nodeLoads[rowIndex, colIndex] = new Vector3d(load);
                    }
                }
            }
        }

        /// <summary>
        /// Like the uniform snow case, but each node's magnitude also scales with where the node
        /// lands when projected along proj onto loadsrf. loadDirection and proj are value-type
        /// copies, so unitizing them does not change the caller's vectors.
        /// </summary>
        public void LC_Snow(GSMasterNode[,] T, Vector3d loadDirection, Brep loadsrf, Vector3d proj, double tolerance)
        {
            isUniform = true;
            type = "Face";

            loadDirection.Unitize();
            proj.Unitize();

            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);
            nodeLoads = new Vector3d?[totalRow, totalColumn];

            Vector3d load;
            Vector3d normalFacet;
            double area, proj_length;

            Brep[] loadworkplaneArray = { loadsrf };

            for (int rowIndex = 0; rowIndex < totalRow; rowIndex++)
            {
                for (int colIndex = 0; colIndex < totalColumn; colIndex++)
                {
                    if (T[rowIndex, colIndex] != null)
                    {
                        Point3d[] projpts = Rhino.Geometry.Intersect.Intersection.ProjectPointsToBreps(loadworkplaneArray, new Point3d[1] { T[rowIndex, colIndex].Point }, proj, tolerance);

                        if (projpts.Length > 0)
                        {
                            // The dot product of the hit point's position with the unit proj
                            // vector gives its coordinate along proj from the origin. With proj
                            // (0,0,1) and a hit at height 0.4, the load is multiplied by 0.4.
                            proj_length = Vector3d.Multiply(projpts[0], proj);
                            area = T[rowIndex, colIndex].Facet.Area;
                            normalFacet = T[rowIndex, colIndex].Facet.Normal;

                            load = proj_length *
                                   Math.Abs(area * Vector3d.Multiply(normalFacet, loadDirection)) *
                                   loadDirection;
                            nodeLoads[rowIndex, colIndex] = new Vector3d(load);
                        }
                        else
                        {
                            // A node with no projection onto loadsrf gets no load rather than a
                            // zero vector.
                            nodeLoads[rowIndex, colIndex] = null;
                        }
                    }
                }
            }

            // Echoes the unitized direction vectors to the Rhino command line.
            RhinoApp.WriteLine("loaddir=" + loadDirection);
            RhinoApp.WriteLine("proj=" + proj);
        }

        /// <summary>
        /// The load is the facet area times uniformLoad, independent of facet orientation: area 2
        /// and (0,0,-0.5) give (0,0,-1).
        /// </summary>
        public void LC_SurfaciqueDeadLoad(GSMasterNode[,] T, Vector3d uniformLoad)
        {
            isUniform = true;
            type = "Face";

            this.uniformLoad = uniformLoad;

            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);
            nodeLoads = new Vector3d?[totalRow, totalColumn];

            Vector3d load;
            Vector3d normalFacet;
            double area;

            for (int rowIndex = 0; rowIndex < totalRow; rowIndex++)
            {
                for (int colIndex = 0; colIndex < totalColumn; colIndex++)
                {
                    if (T[rowIndex, colIndex] != null)
                    {
                        area = T[rowIndex, colIndex].Facet.Area;
                        normalFacet = T[rowIndex, colIndex].Facet.Normal;
                        load = area * uniformLoad;
                        nodeLoads[rowIndex, colIndex] = new Vector3d(load);
                    }
                }
            }
        }

        /// <summary>
        /// Marked non-uniform because the magnitude varies per node with the projected height on
        /// loadsrf.
        /// </summary>
        public void LC_Wind(GSMasterNode[,] T, Brep loadsrf, Vector3d proj, double tolerance)
        {
            isUniform = false;
            type = "Face";

            proj.Unitize();

            int totalColumn = T.GetLength(1);
            int totalRow = T.GetLength(0);
            nodeLoads = new Vector3d?[totalRow, totalColumn];

            Vector3d load;
            Vector3d normalFacet;
            double area, proj_length;

            Brep[] loadworkplaneArray = { loadsrf };

            for (int rowIndex = 0; rowIndex < totalRow; rowIndex++)
            {
                for (int colIndex = 0; colIndex < totalColumn; colIndex++)
                {
                    if (T[rowIndex, colIndex] != null)
                    {
                        Point3d[] projpts = Rhino.Geometry.Intersect.Intersection.ProjectPointsToBreps(loadworkplaneArray, new Point3d[1] { T[rowIndex, colIndex].Point }, proj, tolerance);

                        if (projpts.Length > 0)
                        {
                            proj_length = Vector3d.Multiply(projpts[0], proj);
                            area = T[rowIndex, colIndex].Facet.Area;
                            normalFacet = T[rowIndex, colIndex].Facet.Normal;
                            // Pressure acts against the facet normal with magnitude area ×
                            // proj_length, for example area 2 and proj_length 0.4 with normal
                            // (1,0,0) give (-0.8,0,0).
                            load = -area * proj_length * normalFacet;
                            nodeLoads[rowIndex, colIndex] = new Vector3d(load);
                        }
                        else
                        {
                            nodeLoads[rowIndex, colIndex] = null;
                        }
                    }
                }
            }
        }







        #endregion

        #endregion
    }
}
