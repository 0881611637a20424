/*
 * Writes a list of CORE attributes into an Excel worksheet through the Excel wrapper and reports
 * the range it wrote. SolveInstance reads every input first. Only when Stream is true does it open
 * the workbook and sheet, apply the optional settings text and clear as the Clear mode asks. It
 * then writes from the start address and saves and closes. The Clear input is an integer mode
 * whose named values are attached in RegisterInputParams once all inputs exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using CORE.Operations;
namespace CORE.Grasshopper.ToolboxV2
{
  public class GH_ExcelWrite : COREcomponent<GH_ExcelWrite>
  {
    public GH_ExcelWrite() : base("Write To Excel", "XL Out", "Optionally clear the existing contents of the sheet or the range of an Excel Worksheet prior to writing new content.", Constants.ProjectName, "Excel") { }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
      pManager.AddTextParameter("Workbook Filepath", "Wb", "Path to the excel file to open. If none is provided, the open workbook will be read or a new one will be created.", GH_ParamAccess.item);
      pManager[0].Optional = true;
      pManager.AddTextParameter("Worksheet Name", "Ws", "Worksheet name or index (starting from 1). If none is provided, the frontmost worksheet will be used", GH_ParamAccess.item);
      pManager[1].Optional = true;
      pManager.AddGenericParameter("Attributes", "D", "A list of CORE attributes to write", GH_ParamAccess.list);
      pManager[2].Optional = true;
      pManager.AddTextParameter("Location Address", "A", "The starting address", GH_ParamAccess.item, "A1");
      pManager[3].Optional = true;
      pManager.AddTextParameter("Settings", "O", "Excel Workbook options", GH_ParamAccess.item);
      pManager[4].Optional = true;
      pManager.AddIntegerParameter("Clear", "C", "If true, the contents of the range will be cleared prior to writing new data", GH_ParamAccess.item, 0);
      pManager[5].Optional = true;
      pManager.AddBooleanParameter("Stream", "_S", "Write data to excel", GH_ParamAccess.item, false);
      pManager[6].Optional = true;
      // Index 5 is the Clear input, so the cast holds because it was added as an integer
      // parameter. The named values give the user a 0/1/2 picker.
      Param_Integer parameter = (Param_Integer)pManager[5];
      parameter.AddNamedValue("None", 0);
      parameter.AddNamedValue("Range", 1);
      parameter.AddNamedValue("Sheet", 2);

    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Range Address", "R", "The range address", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA) {
      bool stream = false;
      // Stream has a default of false, so this exits only when no value can be had at all.
      if (!DA.GetData(6, ref stream))
        return;

      string path = "";
      DA.GetData(0, ref path);
      // Surrounding quotation marks are stripped, so a path pasted in quotes is still usable.
      path = path.Trim().Trim('"');
      string address = "A1";
      DA.GetData(3, ref address);
      string sheet = "";
      DA.GetData(1, ref sheet);
      string settings = "";
      // The return value records whether Settings had data, so SetSettings is skipped when that
      // input is empty.
      bool useSettings = DA.GetData(4, ref settings);
      List<Attribute> attributes = new List<Attribute>();
      // With no attribute list there is nothing to write, so the solve ends before Excel is
      // touched.
      if (!DA.GetDataList(2, attributes))
        return;
      int clear = 0;
      DA.GetData(5, ref clear);

      if (stream) {
        // Initialize COREexcel
        Excel xl = new Excel(path, sheet);

        if (useSettings) xl.SetSettings(settings);

        // Mode 2 clears the whole sheet before writing. Mode 1 is passed to SetData as a flag to
        // clear the target range instead. Mode 0 does neither.
        if (clear == 2) xl.Clear();

        // SetData returns the end address, and the output joins it to the start: start "A1" and
        // end "C4" give "A1:C4". Nothing is output while Stream is false.
        string endAddress = xl.SetData(attributes, address, clear == 1);

        // Save if needed
        xl.SaveAndClose();

        // Output
        DA.SetData(0, address + ":" + endAddress);
      }
    }

    protected override Bitmap Icon => Properties.Resources.LORVELOR_Excel_To_01;
    public override Guid ComponentGuid => new Guid("1868ba81-ceca-4520-8eb6-f324e31a40f0");
  }
}
