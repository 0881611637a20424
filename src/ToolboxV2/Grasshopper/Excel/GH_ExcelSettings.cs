/*
 * Builds one comma-separated text of four key:value flags from optional boolean inputs, for the
 * Settings input of the Excel write components, which pass it to Excel.SetSettings. Each flag
 * defaults to false and is read in a fixed order. Every flag always appears in the output, so the
 * text has the same four keys on every run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using CORE.Operations;
namespace CORE.Grasshopper.ToolboxV2
{
  public class GH_ExcelSettings : COREcomponent<GH_ExcelSettings>
  {
    public GH_ExcelSettings() : base("Excel Settings", "XL Settings", "Sets optional settings for workbooks and worksheets.", Constants.ProjectName, "Excel") { }

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
      pManager.AddBooleanParameter("Clear Values", "V", "Clear the content of a Worksheet", GH_ParamAccess.item, false);
      pManager[0].Optional = true;
      pManager.AddBooleanParameter("Clear Formatting", "F", "Clear the formatting of a Worksheet", GH_ParamAccess.item, false);
      pManager[1].Optional = true;
      pManager.AddBooleanParameter("Save", "S", "Save the Worksheet", GH_ParamAccess.item, false);
      pManager[2].Optional = true;
      pManager.AddBooleanParameter("Close", "C", "Close the Worksheet", GH_ParamAccess.item, false);
      pManager[3].Optional = true;
    }
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Excel Settings", "O", "Text based settings", GH_ParamAccess.item);
    }
    protected override void SolveInstance(IGH_DataAccess DA) {
      // Entries are collected in input order and joined once at the end.
      List<string> settings = new List<string>();

      bool clearValues = false;
      DA.GetData(0, ref clearValues);
      // A bool's ToString gives "True" or "False"; lowering it yields "clearValues:true" or
      // "clearValues:false".
      settings.Add("clearValues:" + clearValues.ToString().ToLower());

      bool clearFormatting = false;
      DA.GetData(1, ref clearFormatting);
      settings.Add("clearFormatting:" + clearFormatting.ToString().ToLower());

      bool save = false;
      DA.GetData(2, ref save);
      settings.Add("save:" + save.ToString().ToLower());

      bool close = false;
      DA.GetData(3, ref close);
      settings.Add("close:" + close.ToString().ToLower());

      // With only Clear Values set, the result is
      // "clearValues:true,clearFormatting:false,save:false,close:false".
      DA.SetData(0, string.Join(",", settings));
    }

    protected override Bitmap Icon => Properties.Resources.LORVELOR_Excel_Settings_01;
    public override Guid ComponentGuid => new Guid("2a28aed9-336f-43a3-aa4e-50c2747f3623");
  }
}
