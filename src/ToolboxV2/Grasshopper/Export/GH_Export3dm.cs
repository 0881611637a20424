/*
 * Saves geometry with optional attributes to a .3dm file. It builds a temporary RhinoDoc through
 * GhExtensions.CompileRhDoc, sets its unit system and writes it with FileWriteOptions. Inputs are
 * read and the target path formed on every solve. The document is built, written and disposed, and
 * the path output, only when Save is true. Units and Version are integer inputs whose named values
 * are attached after all inputs are registered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.FileIO;
namespace CORE.Grasshopper.ToolboxV2
{
  public class GH_Export3dm : COREcomponent<GH_Export3dm>
  {
    public GH_Export3dm() : base("Export 3DM", "3DM Out", "Export Geometry and Attributes to a Rhino 3D Model file", Constants.ProjectName, "Files") { }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
      pManager.AddGenericParameter("Geometries", "G", $"The geometry to export{Environment.NewLine}(Brep, Curve, Mesh, Point, PointCloud, SubD, Surface)", GH_ParamAccess.list);
      pManager.AddGenericParameter("Attributes", "A", "The attributes to apply", GH_ParamAccess.list);
      pManager[1].Optional = true;
      pManager.AddTextParameter("Directory Path", "D", "The directory path to save the file", GH_ParamAccess.item);
      pManager[2].Optional = true;
      pManager.AddTextParameter("File Name", "N", "The new file name", GH_ParamAccess.item);
      pManager[3].Optional = true;
      pManager.AddIntegerParameter("Units", "U", "The Document Units", GH_ParamAccess.item, 4);
      pManager[4].Optional = true;
      pManager.AddIntegerParameter("Version", "V", "The version of Rhino", GH_ParamAccess.item, 7);
      pManager[5].Optional = true;
      pManager.AddBooleanParameter("Save", "S", "If true, the new file will be written or overwritten", GH_ParamAccess.item, false);
      pManager[6].Optional = true;
      // Index 5 is Version and index 4 is Units; both were registered as integers, so the casts
      // hold.
      Param_Integer parameter = (Param_Integer)pManager[5];
      parameter.AddNamedValue("Rhino 5", 5);
      parameter.AddNamedValue("Rhino 6", 6);
      parameter.AddNamedValue("Rhino 7", 7);

      parameter = (Param_Integer)pManager[4];
      // The numbers match Rhino's UnitSystem values, which lets SolveInstance cast the integer
      // straight to that enum. The jump from 10 to 19 follows those values.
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
      parameter.AddNamedValue("20:PrinterPoints", 20);
      parameter.AddNamedValue("21:PrinterPicas", 21);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("File path", "P", "The new file path location", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA) {
      List<IGH_Goo> geometries = new List<IGH_Goo>();
      // Geometries is the only required input; without it nothing is written.
      if (!DA.GetDataList(0, geometries))
        return;
      List<Attribute> attributes = new List<Attribute>();
      DA.GetDataList(1, attributes);
      string dir = string.Empty;
      bool useDir = DA.GetData(2, ref dir);
      dir = dir.Trim().Trim('"');
      // A UTC timestamp is the default file name and stays in use when File Name has no data.
      string name = DateTime.UtcNow.ToString("yyyy-dd-M_HH-mm-ss");
      bool useName = DA.GetData(3, ref name);
      int unit = 4;
      DA.GetData(4, ref unit);
      int fileVersion = 7;
      DA.GetData(5, ref fileVersion);
      // The version is clamped to the range the picker offers: 4 becomes 5 and 8 becomes 7.
      if (fileVersion < 5) fileVersion = 5;
      if (fileVersion > 7) fileVersion = 7;
      bool write = false;
      if (!DA.GetData(6, ref write))
        return;

      // This is called on every solve with the trimmed directory, before the Save check.
      GhExtensions.VerifyPath(this, dir);

      // Combine with an empty directory yields only the file name, such as "name.3dm".
      var path = System.IO.Path.Combine(dir, $"{name}.3dm");

      if (write) {
        RhinoDoc doc = GhExtensions.CompileRhDoc(geometries, attributes);
        FileWriteOptions opt = new FileWriteOptions();
        // Render meshes, the preview image, bitmaps and user data are all written into the file.
        opt.IncludeRenderMeshes = true;
        opt.IncludePreviewImage = true;
        opt.IncludeBitmapTable = true;
        opt.WriteUserData = true;
        opt.FileVersion = fileVersion;

        // The model units are set on the compiled document before writing; a Units value of 2
        // gives Millimeters.
        doc.ModelUnitSystem = (UnitSystem)unit;
        doc.Write3dmFile(path, opt);

        // The compiled document is disposed once written, so each save builds a fresh one.
        doc.Dispose();
        DA.SetData(0, path);
      }
    }

    protected override Bitmap Icon => Properties.Resources.LORVELOR_Files_3DM_01;
    public override Guid ComponentGuid => new Guid("de2313e9-b6dd-405e-b538-31983d32307d");
  }
}
