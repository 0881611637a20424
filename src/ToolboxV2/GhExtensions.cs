using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;

namespace CORE.Grasshopper.ToolboxV2
{
    public static class GhExtensions
    {
        // Warns on the component when the directory is empty or does not exist.
        public static void VerifyPath(this GH_Component component, string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The directory path is empty or does not exist: " + dir);
        }

        // A headless document holding each geometry with the attribute at its index (the last one repeating).
        public static RhinoDoc CompileRhDoc(List<IGH_Goo> geometries, List<Attribute> attributes)
        {
            RhinoDoc doc = RhinoDoc.CreateHeadless(null);
            for (int i = 0; i < geometries.Count; i++)
            {
                ObjectAttributes att = attributes.Count > 0 ? attributes[Math.Min(i, attributes.Count - 1)] : doc.CreateDefaultAttributes();
                if (geometries[i] is IGH_BakeAwareData geometry)
                    geometry.BakeGeometry(doc, att, out Guid _);
            }
            return doc;
        }
    }
}
