// Stand-in for Rhino (RhinoCommon): the host CAD program can't be had here.
using System;
using System.Collections.Generic;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>The Rhino document: here, only an in-memory object table.</summary>
    public class RhinoDoc
    {
        private static readonly RhinoDoc active = new RhinoDoc();
        private readonly ObjectTable objects = new ObjectTable();

        public static RhinoDoc ActiveDoc
        {
            get { return active; }
        }

        public ObjectTable Objects
        {
            get { return objects; }
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's objects: polylines kept in memory, keyed by a new Guid.</summary>
    public sealed class ObjectTable
    {
        private readonly Dictionary<Guid, Polyline> polylines = new Dictionary<Guid, Polyline>();

        public Guid AddPolyline(IEnumerable<Point3d> points)
        {
            Guid id = Guid.NewGuid();
            lock (polylines) polylines.Add(id, new Polyline(points));
            return id;
        }

        /// <summary>Removes the object; false when there is none with that id.</summary>
        public bool Delete(Guid objectId, bool quiet)
        {
            lock (polylines) return polylines.Remove(objectId);
        }

        /// <summary>Number of objects in the table.</summary>
        public int Count
        {
            get { lock (polylines) return polylines.Count; }
        }
    }
}
