/*
 * Runs the three export components on a line, a circle and an arc, writing into the shared test
 * folder, and reads each written file back as plain lines through Listing. Each test checks the
 * returned path and the listing after its first line: units, file version, then one line per
 * object with its Name user string when attributes are given.
 */
using System.IO;
using System.Linq;
using CORE.Grasshopper.ToolboxV2;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Attribute = CORE.Grasshopper.ToolboxV2.Attribute;
using static CORE.Toolbox.Tests.Host;

namespace CORE.Toolbox.Tests
{
    public class ExportTests
    {
        static readonly object[] Geometry =
        {
            new GH_Line(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0))),
            new GH_Circle(new Circle(Plane.WorldXY, 1)),
            new GH_Arc(new Arc(new Circle(Plane.WorldXY, 1), 1)),
        };

        // Fewer attributes than geometries: the last one repeats.
        static object[] Attributes() => new[] { "Wall", "Slab" }.Select(name =>
        {
            var attribute = new Attribute();
            attribute.SetUserString("Name", name);
            return (object)attribute;
        }).ToArray();

        /// <summary>
        /// The output is the written file's path, so it is read straight back from that path.
        /// </summary>
        static string[] Listing(GH_Component export) => File.ReadAllLines(export.Out());

        [Theory]
        [InlineData(6, 6)]
        [InlineData(3, 5)]
        [InlineData(9, 7)]
        public void Export3dmWritesTheDocumentWithItsUnitsAndAClampedVersion(int version, int written)
        {
            // Input 4 set to 2 gives Millimeters. Version 3 is raised to 5 and 9 lowered to 7,
            // while 6 passes through.
            var export = Run(new GH_Export3dm(), (0, Geometry), (1, Attributes()), (2, Folder), (3, "model" + version), (4, 2), (5, version), (6, true));

            Assert.Equal(Path.Combine(Folder, $"model{version}.3dm"), export.Out());
            // Two attributes for three objects: the arc takes Slab, the last one.
            Assert.Equal(new[] { "units: Millimeters", $"file version: {written}", "Line Name=Wall", "Circle Name=Slab", "Arc Name=Slab" }, Listing(export)[1..]);
        }

        [Theory]
        [InlineData(0, ".dwg")]
        [InlineData(1, ".dxf")]
        public void ExportCadWritesADwgOrDxf(int extension, string expected)
        {
            // No attribute input, so objects are listed by type only; a request for version 9 is
            // written as 8, in Feet.
            var export = Run(new GH_ExportCad(), (0, Geometry), (2, Folder), (3, "drawing"), (4, extension), (5, 9), (6, true));

            Assert.Equal(Path.Combine(Folder, "drawing" + expected), export.Out());
            Assert.Equal(new[] { "units: Feet", "file version: 8", "Line", "Circle", "Arc" }, Listing(export)[1..]);
        }

        [Fact]
        public void ExportFileTakesTheExtensionFromConstants()
        {
            // stl is 1 in Constants.Extensions, and its name becomes the file's extension.
            var export = Run(new GH_ExportFile(), (0, Geometry), (1, Attributes()), (2, Folder), (3, "mesh"), (4, (int)Constants.Extensions.stl), (5, true));
            Assert.Equal(Path.Combine(Folder, "mesh.stl"), export.Out());
            Assert.Equal(6, Listing(export).Length);
        }

        [Fact]
        public void AMissingDirectoryIsAWarning()
        {
            // The trigger input is false, and the warning text matches VerifyPath's message for a
            // folder that doesn't exist.
            var export = Run(new GH_Export3dm(), (0, Geometry), (2, Path.Combine(Folder, "missing")), (6, false));
            Assert.Contains("does not exist", export.Message(GH_RuntimeMessageLevel.Warning));
            Assert.Equal("", export.Out());
        }
    }
}
