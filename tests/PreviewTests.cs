/*
 * Checks the preview base through a small subclass that gives each geometry the material of one
 * attribute, run on a line and a two-point mesh. Drawing goes into GH_PreviewArgs, whose display
 * records each draw as geometry, colour and thickness, so tests compare that record. It also
 * checks the clipping box, baking and render geometry, and that selection, hiding, locking or a
 * viewport filter change what is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CORE.Grasshopper.ToolboxV2;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Attribute = CORE.Grasshopper.ToolboxV2.Attribute;
using static CORE.Toolbox.Tests.Host;

namespace CORE.Toolbox.Tests
{
    public class PreviewTests
    {
        // A component deriving the preview base, as the plug-in's callers do: each geometry with its attribute.
        class AttributePreview : GH__Base_Preview
        {
            protected override void RegisterInputParams(GH_InputParamManager pManager)
            {
                pManager.AddGenericParameter("Geometry", "G", "", GH_ParamAccess.list);
                pManager.AddGenericParameter("Attribute", "A", "", GH_ParamAccess.item);
            }
            protected override void SolveInstance(IGH_DataAccess DA)
            {
                var geometry = new List<IGH_GeometricGoo>();
                Attribute attribute = null;
                DA.GetDataList(0, geometry);
                DA.GetData(1, ref attribute);
                // The attribute input is a single item, so every geometry gets the same attribute.
                geometry.ForEach(goo => SetAttributeMaterial(goo, attribute));
            }
        }

        static readonly GH_Line Line = new GH_Line(new Line(new Point3d(0, 0, 0), new Point3d(4, 0, 0)));

        static AttributePreview Preview()
        {
            var mesh = new Mesh();
            // Two vertices and no faces; it reaches y 1 and z 3, widening the clipping box.
            mesh.Vertices.AddRange(new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 3) });
            // Distinct stroke and fill colours show which one each draw uses.
            var attribute = new Attribute { StrokeColor = Color.Red, StrokeWeight = 5, FillColor = Color.Blue };
            return Run(new AttributePreview(), (0, new object[] { Line, new GH_Mesh(mesh) }), (1, attribute));
        }

        [Fact]
        public void LinesDrawIn2dWithTheStrokeAndOtherGeometryIn3dWithTheMaterial()
        {
            var preview = Preview();
            var args = new GH_PreviewArgs();
            preview.DrawViewportWires(args);
            preview.DrawViewportMeshes(args);

            // The wire pass draws the mesh in the fill colour at thickness 2 and the line in
            // stroke red at weight 5; the mesh pass adds the mesh in blue at thickness 0.
            Assert.Equal(new[] { ("Mesh", Color.Blue, 2), ("Line", Color.Red, 5), ("Mesh", Color.Blue, 0) },
                args.Display.Drawn.Select(d => (d.Geometry.GetType().Name, d.Colour, d.Thickness)));
            // The line reaches x 4 and the mesh y 1 and z 3, so the box's maximum is (4, 1, 3).
            Assert.Equal(new Point3d(4, 1, 3), preview.ClippingBox.Max);

            var doc = RhinoDoc.CreateHeadless(null);
            var ids = new List<Guid>();
            preview.BakeGeometry(doc, null, ids);
            // One new object and one id per geometry.
            Assert.Equal(2, ids.Count);
            Assert.Equal(2, doc.Objects.Count);

            var render = new GH_RenderArgs();
            preview.AppendRenderGeometry(render);
            // Only the mesh becomes render geometry; the line does not.
            Assert.IsType<GH_Mesh>(Assert.Single(render.Items).Geometry);
        }

        [Fact]
        public void SelectedComponentsDrawInTheSelectedColour()
        {
            var preview = Preview();
            preview.Attributes.Selected = true;
            // Selection replaces every stroke and fill colour with the selected wire colour.
            var args = new GH_PreviewArgs { WireColour_Selected = Color.Lime };
            preview.DrawViewportWires(args);
            Assert.All(args.Display.Drawn, d => Assert.Equal(Color.Lime, d.Colour));
        }

        [Theory]
        [InlineData(true, false, null)]
        [InlineData(false, true, null)]
        [InlineData(false, false, "Top")]
        public void HiddenLockedOrFilteredOutComponentsDrawNothing(bool hidden, bool locked, string filter)
        {
            var preview = Preview();
            preview.Hidden = hidden;
            preview.Locked = locked;
            // Top names a viewport filter, which is enough to stop every draw here.
            preview.ViewportFilter = filter;
            var args = new GH_PreviewArgs();
            preview.DrawViewportWires(args);
            preview.DrawViewportMeshes(args);
            Assert.Empty(args.Display.Drawn);
        }
    }
}
