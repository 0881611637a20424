// Stand-in for RhinoCommon: Rhino, a CAD system, is not rebuilt. Plain types with the members that the plug-in and a
// host call: geometry carries its points and a bounding box (no NURBS maths), a display pipeline records what was
// drawn, and a document writes a plain text listing of its objects in place of a .3dm, .dwg or other file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem : byte
    {
        None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Microinches = 6, Mils = 7,
        Inches = 8, Feet = 9, Miles = 10, Yards = 19, PrinterPoints = 20, PrinterPicas = 21,
    }

    public class RhinoDoc : IDisposable
    {
        /// <summary>
        /// The template path is ignored: every document starts empty in millimetres, where
        /// RhinoCommon takes units and content from the template.
        /// </summary>
        public static RhinoDoc CreateHeadless(string file3dmTemplatePath) => new RhinoDoc();
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public ObjectTable Objects { get; } = new ObjectTable();
        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes();

        /// <summary>
        /// Only FileVersion is read from options; the other settings have no effect on what is
        /// written.
        /// </summary>
        public bool Write3dmFile(string path, FileWriteOptions options) => WriteListing(path, options.FileVersion);
        /// <summary>Exports to the format the extension names; here, the same listing.</summary>
        public bool Export(string filePath) => WriteListing(filePath, 8);

        private bool WriteListing(string path, int version)
        {
            var lines = new List<string>
            {
                $"Rhino stand-in listing of a document (not a real {Path.GetExtension(path).TrimStart('.')} file)",
                $"units: {ModelUnitSystem}",
                $"file version: {version}",
            };
            foreach (var obj in Objects)
            {
                var strings = obj.Attributes.GetUserStrings();
                lines.Add(obj.Geometry.GetType().Name + string.Concat(strings.AllKeys.Select(k => $" {k}={strings[k]}")));
            }
            File.WriteAllLines(path, lines);
            return true;
        }

        public void Dispose() { }
    }

    public class RhinoObject
    {
        public Guid Id { get; } = Guid.NewGuid();
        public object Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();
        public int Count => _objects.Count;

        private Guid Add(object geometry, ObjectAttributes attributes)
        {
            var obj = new RhinoObject { Geometry = geometry, Attributes = attributes ?? new ObjectAttributes() };
            _objects.Add(obj);
            return obj.Id;
        }
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(line, attributes);
        public Guid AddCircle(Circle circle, ObjectAttributes attributes) => Add(circle, attributes);
        public Guid AddArc(Arc arc, ObjectAttributes attributes) => Add(arc, attributes);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public Guid AddText(Text3d text) => Add(text, null);

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool IncludeRenderMeshes { get; set; }
        public bool IncludePreviewImage { get; set; }
        public bool IncludeBitmapTable { get; set; }
        public bool WriteUserData { get; set; }
        public int FileVersion { get; set; } = 8;
    }
}

namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        private readonly NameValueCollection _userStrings = new NameValueCollection();
        public bool SetUserString(string key, string value)
        {
            // A null value is stored under the key, where RhinoCommon removes the key instead.
            _userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => _userStrings[key];
        public NameValueCollection GetUserStrings() => new NameValueCollection(_userStrings);
    }

    public class Material
    {
        public Color DiffuseColor { get; set; } = Color.White;
        public Render.RenderMaterial RenderMaterial => Render.RenderMaterial.CreateBasicMaterial(this);
    }
}

namespace Rhino.Render
{
    public class RenderMaterial
    {
        private Material _material;
        public static RenderMaterial CreateBasicMaterial(Material material) => new RenderMaterial { _material = material };
        public Material ToMaterial() => _material;
    }
}

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public DisplayMaterial(Material material) { Diffuse = material.DiffuseColor; }
        public Color Diffuse { get; set; } = Color.White;
    }

    /// <summary>Draws nothing: records what was drawn, with its colour and thickness (0 for shaded meshes).</summary>
    public class DisplayPipeline
    {
        public List<(object Geometry, Color Colour, int Thickness)> Drawn { get; } = new List<(object, Color, int)>();
        public void DrawLine(Line line, Color color, int thickness) => Drawn.Add((line, color, thickness));
        public void DrawCircle(Circle circle, Color color, int thickness) => Drawn.Add((circle, color, thickness));
        public void DrawArc(Arc arc, Color color, int thickness) => Drawn.Add((arc, color, thickness));
        public void DrawCurve(Curve curve, Color color, int thickness) => Drawn.Add((curve, color, thickness));
        public void DrawMeshWires(Mesh mesh, Color color, int thickness) => Drawn.Add((mesh, color, thickness));
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Drawn.Add((mesh, material.Diffuse, 0));
    }

    public class RhinoViewport
    {
        public string Name { get; set; } = "Perspective";
        /// <summary>A stand-in viewport shows one pixel per world unit everywhere.</summary>
        public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit)
        {
            pixelsPerUnit = 1;
            return true;
        }
    }

    public class Text3d
    {
        public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }
        public string Text { get; }
        public Plane TextPlane { get; }
        public double Height { get; }
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct BoundingBox
    {
        public BoundingBox(IEnumerable<Point3d> points) : this()
        {
            foreach (var p in points) Union(new BoundingBox(p, p));
        }
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; IsValid = true; }
        public static BoundingBox Empty => default;
        public Point3d Min { get; private set; }
        public Point3d Max { get; private set; }
        public bool IsValid { get; private set; }
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }
    }

    /// <summary>A plane parallel to world XY at its origin.</summary>
    public struct Plane
    {
        public Plane(Point3d origin) { Origin = origin; }
        public static Plane WorldXY => default;
        public Point3d Origin { get; }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Point3d From { get; }
        public Point3d To { get; }
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Plane Plane { get; }
        public double Radius { get; }
        public BoundingBox BoundingBox => new BoundingBox(
            new Point3d(Plane.Origin.X - Radius, Plane.Origin.Y - Radius, Plane.Origin.Z),
            new Point3d(Plane.Origin.X + Radius, Plane.Origin.Y + Radius, Plane.Origin.Z));
    }

    public struct Arc
    {
        public Arc(Circle circle, double angleRadians) { Circle = circle; Angle = angleRadians; }
        public Circle Circle { get; }
        public double Angle { get; }
        /// <summary>The bounding box of the whole circle: no arc maths here.</summary>
        public BoundingBox BoundingBox => Circle.BoundingBox;
    }

    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
    }

    public abstract class GeometryBase
    {
        protected abstract IEnumerable<Point3d> Points { get; }
        /// <summary>
        /// The accurate flag is ignored: the box always encloses every stored point, a curve's
        /// control points included, where RhinoCommon with accurate true fits the box to the curve
        /// itself.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
    }

    /// <summary>A curve through its control points.</summary>
    public class Curve : GeometryBase
    {
        private readonly Point3d[] _points;
        public Curve(params Point3d[] points) { _points = points; }
        protected override IEnumerable<Point3d> Points => _points;
    }

    public class Mesh : GeometryBase
    {
        public List<Point3d> Vertices { get; } = new List<Point3d>();
        protected override IEnumerable<Point3d> Points => Vertices;
    }
}
