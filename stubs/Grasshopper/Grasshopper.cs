// Stand-in for Grasshopper: the host, inside a CAD system, is not rebuilt. Plain types with the members that the
// plug-in calls, plus the few that a host needs to drive a component the way Grasshopper does, under the real API's
// names: Params.Input[i].AddVolatileData, ComputeData, Params.Output[i].VolatileData, RuntimeMessages, ExpireSolution.
// No canvas, no UI: geometry goo bakes into a RhinoDoc and draws into a recording display pipeline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace Grasshopper
{
    public static class CentralSettings
    {
        public static bool PreviewMeshEdges { get; set; } = true;
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16 }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public abstract class GH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        /// <summary>Constructing a component registers its inputs and outputs.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public GH_ComponentAttributes Attributes { get; } = new GH_ComponentAttributes();
        public bool Hidden { get; set; }
        public bool Locked { get; set; }
        public int RunCount { get; private set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        /// <summary>
        /// This stub gives an empty clipping box and no bake support, and its draw methods do
        /// nothing. Grasshopper's GH_Component instead takes its clipping box from the geometry in
        /// its outputs, draws that geometry in both preview passes, and can bake it.
        /// </summary>
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;
        public virtual bool IsBakeCapable => false;
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids) { }
        public virtual void ExpirePreview(bool redraw) { }

        /// <summary>Expires the outputs; with recompute, solves the component again.</summary>
        public void ExpireSolution(bool recompute)
        {
            // When recompute is false this stub does nothing. Grasshopper clears the component's
            // data and expires the objects downstream. When recompute is true, this stub solves at
            // once instead of scheduling a new solution of the document.
            if (recompute) ComputeData();
        }

        /// <summary>
        /// Solves the component: BeforeSolveInstance, then SolveInstance once per iteration. Item inputs holding several
        /// items give one run each (the longest list; a shorter one repeats its last item), list inputs one per branch.
        /// </summary>
        public virtual void ComputeData()
        {
            _messages.Clear();
            foreach (GH_Param output in Params.Output) output.ClearData();
            RunCount = 0;
            var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.DataCount == 0);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
                return;
            }
            // This stub has no AfterSolveInstance, so nothing runs after the last iteration,
            // unlike Grasshopper.
            BeforeSolveInstance();
            int runs = Params.Input.Select(p => p.Access == GH_ParamAccess.item ? p.VolatileData.DataCount
                : p.Access == GH_ParamAccess.list ? p.VolatileData.PathCount : 1).DefaultIfEmpty(1).Max();
            for (int i = 0; i < Math.Max(1, runs); i++)
            {
                RunCount = i + 1;
                try { SolveInstance(new GH_DataAccess(this, i)); }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
            }
        }
    }

    public class GH_ComponentAttributes
    {
        public bool Selected { get; set; }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        bool Optional { get; set; }
        IGH_Structure VolatileData { get; }
        void AddVolatileData(GH_Path path, int index, object data);
    }

    public class GH_Param : IGH_Param
    {
        internal readonly GH_Structure<IGH_Goo> Data = new GH_Structure<IGH_Goo>();
        public GH_Param(string name, string nickname, string description, GH_ParamAccess access)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Access = access;
        }
        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public GH_ParamAccess Access { get; }
        public bool Optional { get; set; }
        public IGH_Structure VolatileData => Data;

        /// <summary>Puts the value, as goo, at that index of that branch.</summary>
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var branch = Data.EnsurePath(path);
            while (branch.Count <= index) branch.Add(null);
            branch[index] = ToGoo(data);
        }
        public void ClearData() => Data.Clear();

        internal static IGH_Goo ToGoo(object value) => value switch
        {
            null => null,
            IGH_Goo goo => goo,
            string s => new GH_String(s),
            bool b => new GH_Boolean(b),
            int i => new GH_Integer(i),
            double d => new GH_Number(d),
            Color c => new GH_Colour(c),
            _ => new GH_ObjectWrapper(value),
        };
    }

    public abstract class GH_ParamManager
    {
        private readonly List<IGH_Param> _params;
        internal GH_ParamManager(List<IGH_Param> parameters) { _params = parameters; }
        public IGH_Param this[int index] => _params[index];

        /// <summary>A default is the parameter's data until the host gives other data.</summary>
        protected int Add(GH_Param param, object @default)
        {
            // This stub stores a default as volatile data at {0}, index 0, where the host's first
            // item overwrites it. Grasshopper keeps defaults as persistent data, which a source's
            // data replaces as a whole.
            if (@default != null) param.AddVolatileData(new GH_Path(0), 0, @default);
            _params.Add(param);
            return _params.Count - 1;
        }
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default = null)
            => Add(new GH_Param(name, nickname, description, access), @default);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(List<IGH_Param> parameters) : base(parameters) { }
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
            => Add(new GH_Param(name, nickname, description, access), @default);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
            => Add(new Parameters.Param_Integer(name, nickname, description, access), @default);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            => Add(new GH_Param(name, nickname, description, access), null);
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color? @default = null)
            => Add(new GH_Param(name, nickname, description, access), @default);
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(List<IGH_Param> parameters) : base(parameters) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        private readonly int _iteration;
        internal GH_DataAccess(GH_Component component, int iteration) { _component = component; _iteration = iteration; }

        private GH_Structure<IGH_Goo> In(int index) => ((GH_Param)_component.Params.Input[index]).Data;

        /// <summary>Hands over the stored value as the type asked for: the goo itself, its value, or that converted.</summary>
        private bool Cast<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (goo is T same) { value = same; return true; }
            object raw = goo.ScriptVariable();
            if (raw is T inner) { value = inner; return true; }
            try
            {
                value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                return raw != null;
            }
            catch (Exception)
            {
                _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
                return false;
            }
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = In(index).AllData(false).ToList();
            if (items.Count == 0 || !Cast(items[Math.Min(_iteration, items.Count - 1)], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var branches = In(index).Branches;
            if (branches.Count == 0) return false;
            foreach (var goo in branches[Math.Min(_iteration, branches.Count - 1)])
                if (Cast(goo, out T value)) list.Add(value);
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var data = In(index);
            foreach (var path in data.Paths)
                foreach (var goo in data.get_Branch(path))
                    if (Cast((IGH_Goo)goo, out T value)) tree.Append(value, path);
            return true;
        }

        public bool SetData(int index, object data)
        {
            ((GH_Param)_component.Params.Output[index]).Data.Append(GH_Param.ToGoo(data), new GH_Path(0));
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var output = ((GH_Param)_component.Params.Output[index]).Data;
            foreach (var path in tree.Paths)
                foreach (var item in tree.get_Branch(path)) output.Append(GH_Param.ToGoo(item), path);
            return true;
        }
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public class GH_Document
    {
        /// <summary>The stand-in display pipeline is never a render-mesh pipeline.</summary>
        public bool IsRenderMeshPipelineViewport(DisplayPipeline display) => false;
    }

    public interface IGH_PreviewArgs
    {
        GH_Document Document { get; }
        RhinoViewport Viewport { get; }
        DisplayPipeline Display { get; }
        Color WireColour_Selected { get; }
        int DefaultCurveThickness { get; }
        DisplayMaterial ShadeMaterial_Selected { get; }
        MeshingParameters MeshingParameters { get; }
    }

    /// <summary>What the canvas hands a component to draw with.</summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_Document Document { get; set; } = new GH_Document();
        public RhinoViewport Viewport { get; set; } = new RhinoViewport();
        public DisplayPipeline Display { get; set; } = new DisplayPipeline();
        public Color WireColour_Selected { get; set; } = Color.FromArgb(20, 200, 20);
        public int DefaultCurveThickness { get; set; } = 2;
        public DisplayMaterial ShadeMaterial_Selected { get; set; } = new DisplayMaterial(Color.FromArgb(20, 200, 20));
        public MeshingParameters MeshingParameters { get; set; } = MeshingParameters.Default;
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color color, int thickness)
        {
            Viewport = viewport;
            Pipeline = pipeline;
            Color = color;
            Thickness = thickness;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshing)
        {
            Viewport = viewport;
            Pipeline = pipeline;
            Material = material;
            MeshingParameters = meshing;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }

    /// <summary>What the renderer collects from components.</summary>
    public class GH_RenderArgs
    {
        public List<GH_CustomPreviewItem> Items { get; } = new List<GH_CustomPreviewItem>();
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Integer : GH_Param
    {
        private readonly List<(string Name, int Value)> _namedValues = new List<(string, int)>();
        public Param_Integer(string name, string nickname, string description, GH_ParamAccess access) : base(name, nickname, description, access) { }
        public void AddNamedValue(string name, int value) => _namedValues.Add((name, value));
    }
}

namespace Grasshopper.Kernel.Components
{
    public abstract class GH_CustomPreviewComponent : GH_Component
    {
        protected GH_CustomPreviewComponent() : base("Custom Preview", "Preview", "Allows for customized geometry previews", "Display", "Preview") { }
        /// <summary>A viewport name pattern; the component draws only in the viewports it matches.</summary>
        public string ViewportFilter { get; set; }
        public virtual void AppendRenderGeometry(GH_RenderArgs args) { }
    }

    public class GH_CustomPreviewItem
    {
        public IGH_PreviewData Geometry { get; set; }
        public GH_Material Material { get; set; }
        public DisplayMaterial Shader { get; set; }
        public Color Colour { get; set; }

        public Guid PushToRhinoDocument(RhinoDoc doc, ObjectAttributes att)
            => Geometry is IGH_BakeAwareData bake && bake.BakeGeometry(doc, att, out Guid id) ? id : Guid.Empty;
        public void PushToRenderPipeline(GH_RenderArgs args) => args.Items.Add(this);
    }
}

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] _indices;
        public GH_Path(params int[] indices) { _indices = indices; }
        public int Length => _indices.Length;
        public int this[int index] => _indices[index];
        public GH_Path AppendElement(int element) => new GH_Path(_indices.Append(element).ToArray());

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return Length.CompareTo(other.Length);
        }
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    public interface IGH_Structure
    {
        int PathCount { get; }
        int DataCount { get; }
        IList<GH_Path> Paths { get; }
        GH_Path get_Path(int index);
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>A data tree: branches of items, sorted by path.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();
        public IList<GH_Path> Paths => _branches.Keys;
        public IList<List<T>> Branches => _branches.Values;
        public int PathCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public GH_Path get_Path(int index) => _branches.Keys[index];
        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : null;
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => _branches.Values.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch)) _branches.Add(path, branch = new List<T>());
            return branch;
        }
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void Clear() => _branches.Clear();
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        string TypeName { get; }
        object ScriptVariable();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo(T value) { Value = value; }
        public T Value { get; set; }
        public virtual string TypeName => typeof(T).Name;
        public object ScriptVariable() => Value;
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public class GH_String : GH_Goo<string> { public GH_String(string value) : base(value) { } }
    public class GH_Boolean : GH_Goo<bool> { public GH_Boolean(bool value) : base(value) { } }
    public class GH_Integer : GH_Goo<int> { public GH_Integer(int value) : base(value) { } }
    public class GH_Number : GH_Goo<double> { public GH_Number(double value) : base(value) { } }
    public class GH_Colour : GH_Goo<Color> { public GH_Colour(Color value) : base(value) { } }
    public class GH_Plane : GH_Goo<Plane> { public GH_Plane(Plane value) : base(value) { } }
    public class GH_ObjectWrapper : GH_Goo<object> { public GH_ObjectWrapper(object value) : base(value) { } }

    public class GH_Material : GH_Goo<DisplayMaterial>
    {
        public GH_Material(Color colour) : base(new DisplayMaterial(colour)) { }
        public GH_Material(RenderMaterial material) : base(new DisplayMaterial(material.ToMaterial())) { }
    }

    /// <summary>Geometry that previews (wires, meshes) and bakes into a document.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo, IGH_PreviewData, IGH_BakeAwareData
    {
        protected GH_GeometricGoo(T value) : base(value) { }
        public abstract BoundingBox Boundingbox { get; }
        public BoundingBox ClippingBox => Boundingbox;
        public abstract void DrawViewportWires(GH_PreviewWireArgs args);
        public virtual void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        protected abstract Guid Bake(ObjectTable objects, ObjectAttributes att);
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Bake(doc.Objects, att);
            return obj_guid != Guid.Empty;
        }
    }

    public class GH_Line : GH_GeometricGoo<Line>
    {
        public GH_Line(Line line) : base(line) { }
        public override BoundingBox Boundingbox => Value.BoundingBox;
        public override void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawLine(Value, args.Color, args.Thickness);
        protected override Guid Bake(ObjectTable objects, ObjectAttributes att) => objects.AddLine(Value, att);
    }

    public class GH_Circle : GH_GeometricGoo<Circle>
    {
        public GH_Circle(Circle circle) : base(circle) { }
        public override BoundingBox Boundingbox => Value.BoundingBox;
        public override void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawCircle(Value, args.Color, args.Thickness);
        protected override Guid Bake(ObjectTable objects, ObjectAttributes att) => objects.AddCircle(Value, att);
    }

    public class GH_Arc : GH_GeometricGoo<Arc>
    {
        public GH_Arc(Arc arc) : base(arc) { }
        public override BoundingBox Boundingbox => Value.BoundingBox;
        public override void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawArc(Value, args.Color, args.Thickness);
        protected override Guid Bake(ObjectTable objects, ObjectAttributes att) => objects.AddArc(Value, att);
    }

    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve(Curve curve) : base(curve) { }
        public override BoundingBox Boundingbox => Value.GetBoundingBox(true);
        public override void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawCurve(Value, args.Color, args.Thickness);
        protected override Guid Bake(ObjectTable objects, ObjectAttributes att) => objects.AddCurve(Value, att);
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh(Mesh mesh) : base(mesh) { }
        public override BoundingBox Boundingbox => Value.GetBoundingBox(true);
        public override void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawMeshWires(Value, args.Color, args.Thickness);
        public override void DrawViewportMeshes(GH_PreviewMeshArgs args) => args.Pipeline.DrawMeshShaded(Value, args.Material);
        protected override Guid Bake(ObjectTable objects, ObjectAttributes att) => objects.AddMesh(Value, att);
    }
}
