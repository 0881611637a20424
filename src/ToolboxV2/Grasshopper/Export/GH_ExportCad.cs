/*
 * Exports geometry with optional attributes to a DWG or DXF file. It compiles them into a
 * temporary RhinoDoc, sets its units and calls Export with a path whose extension follows the
 * Extension input. Inputs are read and the path built on every solve. The document is created,
 * exported and disposed, and the path output, only when Save is true. AddTextObjects pairs planes
 * with text strings and sizes to add text objects to a given document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
namespace CORE.Grasshopper.ToolboxV2
{
  public class GH_ExportCad : COREcomponent<GH_ExportCad>
  {
    public GH_ExportCad() : base("Export CAD", "CAD Out", "Export Geometry and Attributes to an Autocad Drawing DXF or DWG file", Constants.ProjectName, "Files") { }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
      pManager.AddGenericParameter("Geometries", "G", $"The geometry to export{Environment.NewLine}(Brep, Curve, Mesh, Point, PointCloud, SubD, Surface)", GH_ParamAccess.list);
      pManager.AddGenericParameter("Attributes", "A", "The attributes to apply", GH_ParamAccess.list);
      pManager[1].Optional = true;
      pManager.AddTextParameter("Directory Path", "D", "The directory path to save the file", GH_ParamAccess.item);
      pManager[2].Optional = true;
      pManager.AddTextParameter("File Name", "N", "The new file name", GH_ParamAccess.item);
      pManager[3].Optional = true;
      pManager.AddIntegerParameter("Extension", "E", "The cad extension", GH_ParamAccess.item, 0);
      pManager[4].Optional = true;
      pManager.AddIntegerParameter("Units", "U", "The Document Units", GH_ParamAccess.item, 4);
      pManager[5].Optional = true;
      pManager.AddBooleanParameter("Save", "S", "If true, the new file will be written or overwritten", GH_ParamAccess.item, false);
      pManager[6].Optional = true;

      // Index 4 is Extension and index 5 is Units; both are integer parameters, so the casts hold.
      Param_Integer parameter = (Param_Integer)pManager[4];
      parameter.AddNamedValue("DWG", 0);
      parameter.AddNamedValue("DXF", 1);

      parameter = (Param_Integer)pManager[5];
      // The numbers follow Rhino's UnitSystem values, so SolveInstance casts the integer to that
      // enum directly.
      parameter.AddNamedValue("0:None", 0);
      parameter.AddNamedValue("1:Microns", 1);
      parameter.AddNamedValue("2:Millimeters", 2);
      parameter.AddNamedValue("3:Centimeters", 3);
      parameter.AddNamedValue("4:Meters", 4);
      parameter.AddNamedValue("5:Kilometers", 5);
      parameter.AddNamedValue("6:Microinches", 6);
      parameter.AddNamedValue("7:Mils", 7);
      parameter.AddNamedValue("8:Inches", 8);
      parameter.AddNamedValue("9:Feet", 9);
      parameter.AddNamedValue("10:Miles", 10);
      parameter.AddNamedValue("19:Yards", 19);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("File path", "P", "The new file path location", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA) {
      List<IGH_Goo> geometries = new List<IGH_Goo>();
      if (!DA.GetDataList(0, geometries))
        return;
      List<Attribute> attributes = new List<Attribute>();
      DA.GetDataList(1, attributes);
      string dir = string.Empty;
      bool useDir = DA.GetData(2, ref dir);
      dir = dir.Trim().Trim('"');
      string name = DateTime.UtcNow.ToString("yyyy-dd-M_HH-mm-ss");
      bool useName = DA.GetData(3, ref name);
      int ext = 0;
      DA.GetData(4, ref ext);
      string extension = ".dwg";
      // Only 0 gives .dwg; 1 and every other value give .dxf.
      if (ext != 0) extension = ".dxf";
      int unit = 4;
      DA.GetData(5, ref unit);
      bool write = false;
      if (!DA.GetData(6, ref write))
        return;

      GhExtensions.VerifyPath(this, dir);

      // A name of "plan" with Extension 1 gives "plan.dxf" under dir, or just "plan.dxf" when dir
      // is empty.
      var path = System.IO.Path.Combine(dir, $"{name}{extension}");

      if (write) {
        RhinoDoc doc = GhExtensions.CompileRhDoc(geometries, attributes);
        doc.ModelUnitSystem = (UnitSystem)unit;
        // Export receives the full path, extension included, and writes the compiled document.
        doc.Export(path);

        doc.Dispose();
        DA.SetData(0, path);
      }
    }
    /// <summary>
    /// Each plane takes the string and size at its own index, clamped to the last one. For example,
    /// 3 planes with 1 string and 2 sizes use string 0 for all three and sizes 0, 1, 1. A remark is
    /// added for each plane that reuses the last string.
    /// </summary>
    private void AddTextObjects(RhinoDoc doc, List<GH_Plane> planes, List<GH_String> strings, List<GH_Number> sizes)
    {
      for (int i = 0; i < planes.Count; i++)
      {
        // Each plane is handled on its own. A failure for one plane skips only that plane: an
        // empty strings or sizes list makes the index -1, so indexing throws.
        try
        {
          var plane = planes[i].Value;
          int stringIndex = Math.Min(i, strings.Count - 1);
          var text = strings[stringIndex].Value;
          if (stringIndex < i)
            AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Fewer text strings than locations — reusing last.");
          int sizeIndex = Math.Min(i, sizes.Count - 1);
          double size = sizes[sizeIndex].Value;
          doc.Objects.AddText(new Rhino.Display.Text3d(text, plane, size));
        }
        catch
        {
        }
      }
    }

    protected override Bitmap Icon => Properties.Resources.LORVELOR_Files_DWG_01;
    public override Guid ComponentGuid => new Guid("a1027ec2-f8c1-4f61-bcae-39d050f3258c");
  }
}
