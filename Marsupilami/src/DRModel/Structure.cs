using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

#pragma warning disable 1591 

namespace Marsupilami.DRModel
{
	/// <summary>
	/// Callback shapes over per-element jagged arrays, passed by reference so the callee can
	/// replace them.
	/// </summary>
	public delegate void DEL_X(ref Vector3d[][] Xt);
	public delegate void DEL_R(ref Vector3d[][] Xt, ref Vector3d[][] Rt);
	public delegate void DEL_LM(ref double[][] lmt);

	/// <summary>
	/// Dynamic relaxation with kinetic damping over an [element][node] state: element k of the
	/// array owns row k, and constraints name nodes by (element, node). Each Run() is one
	/// explicit step: V += dt·R/M, X += dt·V, then the joints and the kinematic constraints
	/// are imposed and Ect = Σ ½·M·V² is measured (a joint counted once). When Ect falls (a
	/// kinetic-energy peak has been passed) the positions go back to the estimated peak and the
	/// motion restarts from rest. The residual R (external loads + internal forces + springs,
	/// summed over each joint) and the lumped masses M (dt²/2 times the nodal stiffness, summed
	/// over each joint) are then evaluated at the new positions, so every output describes the
	/// same state. The step dt is the first element's (the callers give every element 1.0).
	/// </summary>
	public class DRRelax
	{
		private DRElement[] elements;
		private List<DRConstraint> constraints;
		private List<Joint> joints = new List<Joint>();
		private double dt;

		private Vector3d[][] xt, xprev, vt, vprev, rt;
		private double[][] lmt;
		private double[][] weight;

		private double ect;
		private double ectPrev = 0.0;
		private double ectPrev2 = 0.0;
		private double ectPeak = 0.0;
		private int sinceRestart = 0;
		private bool restart = true;
		private int steps = 0;

		// Per-step hooks, called in the order they were added: elements, then mechanical
		// constraints, then joints (which sum what the others wrote).
		private DEL_R residual;
		private DEL_LM lumpedMass;
		private DEL_X imposePositions;
		private DEL_R projectVelocities;

		/// <summary>
		/// Kinetic energy below which the callers take the model as relaxed.
		/// </summary>
		public double Eclim { get; set; } = 1e-15;

		/// <summary>
		/// Builds the state from the elements' initial positions. Until the first Run(), Ect is the
		/// kinetic energy that first step will give (from rest, half a step), so it exceeds Eclim
		/// unless the model already stands in equilibrium.
		/// </summary>
		public DRRelax(DRElement[] elements, List<DRConstraint> constraints)
		{
			this.elements = elements;
			this.constraints = constraints;
			this.dt = elements[0].dt;

			int ne = elements.Length;
			xt = new Vector3d[ne][];
			xprev = new Vector3d[ne][];
			vprev = new Vector3d[ne][];
			vt = new Vector3d[ne][];
			rt = new Vector3d[ne][];
			lmt = new double[ne][];
			weight = new double[ne][];
			for (int k = 0; k < ne; k++)
			{
				int n = elements[k].CountNodes;
				xt[k] = (Vector3d[])elements[k].Xi.Clone();
				xprev[k] = new Vector3d[n];
				vprev[k] = new Vector3d[n];
				vt[k] = new Vector3d[n];
				rt[k] = new Vector3d[n];
				lmt[k] = new double[n];
				weight[k] = new double[n];
				for (int i = 0; i < n; i++)
					weight[k][i] = 1.0;

				residual += elements[k].Residual;
				lumpedMass += elements[k].LumpedMass;
			}

			foreach (DRConstraint c in constraints)
			{
				DRMechanicalConstraint mc = c as DRMechanicalConstraint;
				if (mc == null)
					continue;
				mc.dt = elements[mc.ElementIndex].dt;
				residual += mc.Residual;
				lumpedMass += mc.LumpedMass;
			}

			Dictionary<long, Joint> jointOf = BuildJoints();
			foreach (Joint j in joints)
			{
				residual += j.SumForces;
				lumpedMass += j.SumMasses;
				imposePositions += j.ImposePositions;
				foreach (int[] m in j.Members)
					weight[m[0]][m[1]] = 1.0 / j.Members.Count;
			}

			foreach (DRConstraint c in constraints)
			{
				DRKinematicConstraint kc = c as DRKinematicConstraint;
				if (kc == null)
					continue;
				Joint j;
				if (jointOf.TryGetValue(Key(kc.ElementIndex, kc.NodeIndex), out j))
					kc.Group = j.Members;
				else
					kc.Group = new List<int[]> { new int[] { kc.ElementIndex, kc.NodeIndex } };
				kc.X0 = elements[kc.ElementIndex].Xi[kc.NodeIndex];
				imposePositions += kc.ImposePosition;
				projectVelocities += kc.ProjectVelocity;
			}

			if (imposePositions != null)
				imposePositions(ref xt);
			Update();

			// The energy of the first step, which starts from rest with half a step.
			Accelerate(0.5);
			if (projectVelocities != null)
				projectVelocities(ref xt, ref vt);
			ect = KineticEnergy();
			for (int k = 0; k < ne; k++)
				for (int i = 0; i < vt[k].Length; i++)
					vt[k][i] = Vector3d.Zero;
		}

		/// <summary>
		/// One dynamic-relaxation step.
		/// </summary>
		public void Run()
		{
			for (int k = 0; k < xt.Length; k++)
				for (int i = 0; i < xt[k].Length; i++)
					vprev[k][i] = vt[k][i];
			Accelerate(restart ? 0.5 : 1.0);
			for (int k = 0; k < xt.Length; k++)
			{
				for (int i = 0; i < xt[k].Length; i++)
				{
					xprev[k][i] = xt[k][i];
					xt[k][i] += dt * vt[k][i];
				}
			}
			if (imposePositions != null)
				imposePositions(ref xt);
			if (projectVelocities != null)
				projectVelocities(ref xt, ref vt);

			ect = KineticEnergy();
			steps++;
			sinceRestart++;

			// Kinetic damping: a falling energy means the peak has been passed, between the
			// last three energies (half steps t-3/2, t-1/2, t+1/2). The parabola through them puts
			// it at t-1/2+q; the positions are set back there, X(t) + (q-1/2)·dt·V(t-1/2), and the
			// motion restarts from rest.
			if (ect < ectPrev)
			{
				double q = 0.0;
				double curv = ectPrev2 - 2.0 * ectPrev + ect;
				if (sinceRestart > 2 && curv < 0.0)
					q = Math.Max(-0.5, Math.Min(0.5, 0.5 * (ectPrev2 - ect) / curv));
				double back = (q - 0.5) * dt;
				for (int k = 0; k < xt.Length; k++)
				{
					for (int i = 0; i < xt[k].Length; i++)
					{
						xt[k][i] = xprev[k][i] + back * vprev[k][i];
						vt[k][i] = Vector3d.Zero;
					}
				}
				if (imposePositions != null)
					imposePositions(ref xt);
				restart = true;
				ectPeak = ectPrev;
				ectPrev = 0.0;
				ectPrev2 = 0.0;
				sinceRestart = 0;
			}
			else
			{
				restart = false;
				ectPrev2 = ectPrev;
				ectPrev = ect;
			}
			Update();
		}

		/// <summary>
		/// Kinetic energy after the last step (before a kinetic-damping reset), or the energy of the
		/// last peak while that is larger: a step just after a reset starts from rest, and its low
		/// energy must not pass for equilibrium.
		/// </summary>
		public double Ect
		{
			get { return Math.Max(ect, ectPeak); }
		}

		/// <summary>
		/// Total number of nodes, counted per element (joined nodes count once per element).
		/// </summary>
		public int CountNodes
		{
			get
			{
				int count = 0;
				foreach (DRElement e in elements)
					count += e.CountNodes;
				return count;
			}
		}

		/// <summary>
		/// Current positions, [element][node].
		/// </summary>
		public Vector3d[][] Xt
		{
			get { return xt; }
		}

		public List<string> Info()
		{
			List<string> elementKinds = new List<string>();
			List<string> loadKinds = new List<string>();
			foreach (DRElement e in elements)
			{
				elementKinds.Add(e.Type + " " + e.Variant);
				loadKinds.Add(e.LoadType.ToString());
			}
			List<string> constraintKinds = new List<string>();
			foreach (DRConstraint c in constraints)
				constraintKinds.Add(c.Type + " " + c.Variant);

			List<string> info = new List<string>();
			info.Add("Elements : " + elements.Length + Tally(elementKinds));
			info.Add("Nodes : " + CountNodes);
			info.Add("Constraints : " + constraints.Count + Tally(constraintKinds));
			info.Add("Joints : " + joints.Count);
			info.Add("Loads : " + Tally(loadKinds).Trim(' ', '(', ')'));
			info.Add("dt : " + dt);
			info.Add("Steps : " + steps);
			info.Add("Ect : " + Ect.ToString("E3"));
			info.Add("Eclim : " + Eclim.ToString("E3"));
			return info;
		}

		/// <summary>
		/// Initial positions, one branch per element.
		/// </summary>
		public DataTree<Point3d> GHTree_Xi()
		{
			DataTree<Point3d> tree = new DataTree<Point3d>();
			for (int k = 0; k < elements.Length; k++)
				foreach (Vector3d x in elements[k].Xi)
					tree.Add((Point3d)x, new GH_Path(k));
			return tree;
		}

		public DataTree<Vector3d> GHTree_Xt()
		{
			return Tree(xt);
		}

		public DataTree<Vector3d> GHTree_Vt()
		{
			return Tree(vt);
		}

		/// <summary>
		/// Lumped masses, one per node (a joined node shows the joint's total).
		/// </summary>
		public DataTree<double> GHTree_LMt()
		{
			return Tree(lmt);
		}

		/// <summary>
		/// Residual forces, one per node (a joined node shows the joint's total; at a held node it
		/// is the opposite of the support reaction).
		/// </summary>
		public DataTree<Vector3d> GHTree_Rt()
		{
			return Tree(rt);
		}

		public DataTree<Vector3d> GHTree_Fext()
		{
			Vector3d[][] f = new Vector3d[elements.Length][];
			for (int k = 0; k < elements.Length; k++)
				f[k] = elements[k].Fext;
			return Tree(f);
		}

		/// <summary>
		/// Axial force per segment, tension positive (a sliding cable shows its one tension on
		/// every segment).
		/// </summary>
		public DataTree<double> GHTree_N()
		{
			double[][] n = new double[elements.Length][];
			for (int k = 0; k < elements.Length; k++)
				n[k] = elements[k].N;
			return Tree(n);
		}

		/// <summary>
		/// Torsion per segment: zero, as none of the elements carries torsion.
		/// </summary>
		public DataTree<double> GHTree_T()
		{
			double[][] t = new double[elements.Length][];
			for (int k = 0; k < elements.Length; k++)
				t[k] = new double[elements[k].N.Length];
			return Tree(t);
		}

		/// <summary>
		/// Bending moment E·I·κ per node: zero at the ends of a beam and for cables and bars.
		/// </summary>
		public DataTree<double> GHTree_M()
		{
			double[][] m = new double[elements.Length][];
			for (int k = 0; k < elements.Length; k++)
				m[k] = elements[k].M;
			return Tree(m);
		}

		private void Update()
		{
			for (int k = 0; k < elements.Length; k++)
			{
				for (int i = 0; i < rt[k].Length; i++)
				{
					rt[k][i] = elements[k].Fext[i];
					lmt[k][i] = 0.0;
				}
			}
			residual(ref xt, ref rt);
			lumpedMass(ref lmt);
		}

		private void Accelerate(double factor)
		{
			for (int k = 0; k < vt.Length; k++)
				for (int i = 0; i < vt[k].Length; i++)
					if (lmt[k][i] > 0.0)
						vt[k][i] += (factor * dt / lmt[k][i]) * rt[k][i];
		}

		private double KineticEnergy()
		{
			double e = 0.0;
			for (int k = 0; k < vt.Length; k++)
				for (int i = 0; i < vt[k].Length; i++)
					e += 0.5 * weight[k][i] * lmt[k][i] * vt[k][i].SquareLength;
			return e;
		}

		private static long Key(int element, int node)
		{
			return ((long)element << 32) | (uint)node;
		}

		/// <summary>
		/// Merges the link constraints into joints (nodes linked directly or through other nodes)
		/// and keeps, for each, a spanning tree of links from its first node.
		/// </summary>
		private Dictionary<long, Joint> BuildJoints()
		{
			Dictionary<long, List<Link>> adjacency = new Dictionary<long, List<Link>>();
			List<long> order = new List<long>();
			foreach (DRConstraint c in constraints)
			{
				DRLinkConstraint lc = c as DRLinkConstraint;
				if (lc == null)
					continue;
				int[] a = new int[] { lc.ElementIndices[0], lc.NodeIndices[0] };
				for (int m = 1; m < lc.ElementIndices.Length; m++)
				{
					int[] b = new int[] { lc.ElementIndices[m], lc.NodeIndices[m] };
					double e = lc.LinkType == LinkConstraintTypes.ExcentricSingleJoint ? lc.Excentricity : 0.0;
					AddLink(adjacency, order, new Link { From = a, To = b, First = a, Second = b, Excentricity = e });
					AddLink(adjacency, order, new Link { From = b, To = a, First = a, Second = b, Excentricity = e });
				}
			}

			Dictionary<long, Joint> jointOf = new Dictionary<long, Joint>();
			foreach (long start in order)
			{
				if (jointOf.ContainsKey(start))
					continue;
				Joint j = new Joint(elements);
				Queue<int[]> queue = new Queue<int[]>();
				int[] root = new int[] { (int)(start >> 32), (int)(start & 0xffffffff) };
				queue.Enqueue(root);
				j.Members.Add(root);
				jointOf[start] = j;
				while (queue.Count > 0)
				{
					int[] p = queue.Dequeue();
					foreach (Link l in adjacency[Key(p[0], p[1])])
					{
						long key = Key(l.To[0], l.To[1]);
						if (jointOf.ContainsKey(key))
							continue;
						jointOf[key] = j;
						j.Members.Add(l.To);
						j.Tree.Add(l);
						queue.Enqueue(l.To);
					}
				}
				joints.Add(j);
			}
			return jointOf;
		}

		private static void AddLink(Dictionary<long, List<Link>> adjacency, List<long> order, Link l)
		{
			long key = Key(l.From[0], l.From[1]);
			List<Link> links;
			if (!adjacency.TryGetValue(key, out links))
			{
				links = new List<Link>();
				adjacency[key] = links;
				order.Add(key);
			}
			links.Add(l);
		}

		private static string Tally(List<string> kinds)
		{
			SortedDictionary<string, int> count = new SortedDictionary<string, int>();
			foreach (string s in kinds)
			{
				int c;
				count.TryGetValue(s, out c);
				count[s] = c + 1;
			}
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, int> p in count)
				parts.Add(p.Key + " " + p.Value);
			return parts.Count == 0 ? "" : " (" + string.Join(", ", parts) + ")";
		}

		private static DataTree<Vector3d> Tree(Vector3d[][] a)
		{
			DataTree<Vector3d> tree = new DataTree<Vector3d>();
			for (int k = 0; k < a.Length; k++)
				tree.AddRange(a[k], new GH_Path(k));
			return tree;
		}

		private static DataTree<double> Tree(double[][] a)
		{
			DataTree<double> tree = new DataTree<double>();
			for (int k = 0; k < a.Length; k++)
				tree.AddRange(a[k], new GH_Path(k));
			return tree;
		}

		/// <summary>
		/// One link between two nodes, walked from From to To. First and Second are the link's
		/// own node order: with an excentricity e, Second sits at First - e·n.
		/// </summary>
		private class Link
		{
			public int[] From, To, First, Second;
			public double Excentricity;
		}

		/// <summary>
		/// Nodes that act as one point: forces and masses summed (DEL_R, DEL_LM), positions set
		/// from the first node along the spanning tree of links (DEL_X).
		/// </summary>
		private class Joint
		{
			public List<int[]> Members = new List<int[]>();
			public List<Link> Tree = new List<Link>();
			private DRElement[] elements;

			public Joint(DRElement[] elements)
			{
				this.elements = elements;
			}

			public void SumForces(ref Vector3d[][] Xt, ref Vector3d[][] Rt)
			{
				Vector3d sum = Vector3d.Zero;
				foreach (int[] m in Members)
					sum += Rt[m[0]][m[1]];
				foreach (int[] m in Members)
					Rt[m[0]][m[1]] = sum;
			}

			public void SumMasses(ref double[][] lmt)
			{
				double sum = 0.0;
				foreach (int[] m in Members)
					sum += lmt[m[0]][m[1]];
				foreach (int[] m in Members)
					lmt[m[0]][m[1]] = sum;
			}

			public void ImposePositions(ref Vector3d[][] Xt)
			{
				foreach (Link l in Tree)
				{
					Vector3d offset = Vector3d.Zero;
					if (l.Excentricity != 0.0)
					{
						// n = t1 × t2 from the two elements' tangents; Second = First - e·n.
						Vector3d t1 = elements[l.First[0]].Tangent(Xt[l.First[0]], l.First[1]);
						Vector3d t2 = elements[l.Second[0]].Tangent(Xt[l.Second[0]], l.Second[1]);
						Vector3d n = Vector3d.CrossProduct(t1, t2);
						if (n.Unitize())
							offset = (l.From == l.First ? -l.Excentricity : l.Excentricity) * n;
					}
					Xt[l.To[0]][l.To[1]] = Xt[l.From[0]][l.From[1]] + offset;
				}
			}
		}
	}
}
