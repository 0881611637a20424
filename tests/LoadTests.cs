/*
 * Finds every public, non-abstract GH_Component in the toolbox assembly by reflection, builds each
 * with its parameterless constructor, and checks the set as a whole: count, tab, Excel
 * subcategory, unique ids, at least one input with exactly one output, and a hidden file export.
 */
using System;
using System.Linq;
using CORE.Grasshopper.ToolboxV2;
using Grasshopper.Kernel;

namespace CORE.Toolbox.Tests
{
    public class LoadTests
    {
        [Fact]
        public void EveryComponentIsFoundAndRegistersItsParameters()
        {
            var components = typeof(Excel).Assembly.GetTypes()
                .Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();

            Assert.Equal(9, components.Count);
            Assert.All(components, c => Assert.Equal("CORE", c.Category));
            Assert.Equal(6, components.Count(c => c.SubCategory == "Excel"));
            Assert.Equal(9, components.Select(c => c.ComponentGuid).Distinct().Count());
            Assert.All(components, c => Assert.True(c.Params.Input.Count > 0 && c.Params.Output.Count == 1));
            Assert.Equal(GH_Exposure.hidden, components.OfType<GH_ExportFile>().Single().Exposure);
        }
    }
}
