/*
 * Wraps a GSLoadCase so it can pass between Grasshopper components as goo. Values come in through
 * the constructors or the Value setter, which forwards to GH_Goo's storage. Duplicate builds a new
 * wrapper through the copy constructor.
 */
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using Grasshopper.Kernel;
using Gridshell.GSModel;

namespace Gridshell.GHData
{
    public class GHType_GSLoadCase : GH_Goo<GSLoadCase>
    {
        public GHType_GSLoadCase()
        {
        }

        public GHType_GSLoadCase(GSLoadCase loadcase)
        {
            Value = loadcase;
        }

        /// <summary>
        /// Takes over data.Value as is; data must not be null, since its Value is read.
        /// </summary>
        public GHType_GSLoadCase(GHType_GSLoadCase data)
        {
            Value = data.Value;
        }

        public override IGH_Goo Duplicate()
        {
            return new GHType_GSLoadCase(this);
        }
        
        /// <summary>
        /// Passes straight through to the base storage and adds no checks.
        /// </summary>
        public override GSLoadCase Value
        {
            get { return base.Value; }
            set { base.Value = value; } 
        }
        
        /// <summary>
        /// Returns true for every instance, whatever Value holds, so Grasshopper never flags one as
        /// invalid.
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
                return "GSLoadCase";
            }
        }

        public override string TypeDescription
        {
            get
            {
                return "Represents a GSLoadCase object.";
            }
        }

        public override string ToString()
        {
            return "TODO : Donner une description textuelle du loadcase";
        }
    }
}
