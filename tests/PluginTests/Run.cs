using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace PluginTests
{
    /// <summary>
    /// Runs a component the way the host does: in a GH_Document, with persistent input data.
    /// </summary>
    static class Run
    {
        /// <summary>
        /// Sets input k to inputs[k] (an IEnumerable that is not a string sets a list; null leaves
        /// the input as registered), then runs one solution.
        /// </summary>
        public static GH_Document Solve(GH_Component component, params object[] inputs)
        {
            GH_Document doc = component.OnPingDocument();
            if (doc == null)
            {
                doc = new GH_Document();
                doc.AddObject(component, false);
            }
            Set(component, inputs);
            doc.NewSolution(false);
            return doc;
        }

        public static void Set(GH_Component component, params object[] inputs)
        {
            for (int k = 0; k < inputs.Length; k++)
            {
                if (inputs[k] == null) continue;
                var list = inputs[k] as IEnumerable;
                var values = new List<object>();
                if (list != null && !(inputs[k] is string)) foreach (object o in list) values.Add(o);
                else values.Add(inputs[k]);
                component.Params.Input[k].SetPersistentData(values.ToArray());
            }
        }

        /// <summary>The items of output i, branch b.</summary>
        public static List<T> Out<T>(GH_Component component, int i, int b = 0)
        {
            var items = new List<T>();
            foreach (object o in component.Params.Output[i].VolatileData.Branch(b)) items.Add((T)o);
            return items;
        }
    }
}
