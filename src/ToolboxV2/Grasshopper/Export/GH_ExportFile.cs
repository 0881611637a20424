/*
 * Exports geometry with optional attributes to a file whose format comes from the
 * Constants.Extensions enum. It builds a temporary RhinoDoc through GhExtensions.CompileRhDoc and
 * calls Export on it. Inputs are read and the path formed on every solve. The document is created,
 * exported and disposed, and the path output, only when Save is true. No unit system is set on the
 * document here.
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
  public class GH_ExportFile : COREcomponent<GH_ExportFile>
  {
    public GH_ExportFile() : base("Export File", "File Out", "Description", Constants.ProjectName, "Files") { }

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
      pManager.AddGenericParameter("Geometry", "G", "The geometry to export", GH_ParamAccess.list);
      pManager.AddGenericParameter("Attributes", "A", "The attributes to apply", GH_ParamAccess.list);
      pManager[1].Optional = true;
      pManager.AddTextParameter("Directory Path", "D", "The directory path to save the file", GH_ParamAccess.item);
      pManager[2].Optional = true;
      pManager.AddTextParameter("File Name", "N", "The new file name", GH_ParamAccess.item);
      pManager[3].Optional = true;
      pManager.AddIntegerParameter("Extension", "E", "The extension", GH_ParamAccess.item, 0);
      pManager[4].Optional = true;
      pManager.AddBooleanParameter("Save", "S", "If true, the new file will be written or overwritten", GH_ParamAccess.item, false);
      pManager[5].Optional = true;

      Param_Integer parameter = (Param_Integer)pManager[4];

      // The named values come straight from the enum, so each enum member appears in the picker
      // under its own name and number.
      foreach (Constants.Extensions extension in Enum.GetValues(typeof(Constants.Extensions))) {
        parameter.AddNamedValue(extension.ToString(), (int)extension);
      }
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
      string name = DateTime.UtcNow.ToString("yyyy-dd-M_HH-mm-ss");
      bool useName = DA.GetData(3, ref name);
      int ext = 0;
      // Extension has a default of 0, so this returns only when no value can be had.
      if (!DA.GetData(4, ref ext)) return;
      bool write = false;
      if (!DA.GetData(5, ref write))
        return;

      GhExtensions.VerifyPath(this, dir);

      // Create outputpath
      Constants.Extensions extension = (Constants.Extensions)ext;
      // The enum member's name is used as the extension as written, case included. An integer that
      // matches no member formats as its number, so 99 gives "name.99".
      string path = System.IO.Path.Combine(dir, $"{name}.{extension}");

      if (write) {
        RhinoDoc doc = GhExtensions.CompileRhDoc(geometries, attributes);
        doc.Export(path);

        doc.Dispose();
        DA.SetData(0, path);
      }
    }

    protected override Bitmap Icon => Properties.Resources.LORVELOR_Files_EXP_01;
    public override Guid ComponentGuid => new Guid("398865cc-3621-4e2a-9b98-17363ec3200f");
  }
}
