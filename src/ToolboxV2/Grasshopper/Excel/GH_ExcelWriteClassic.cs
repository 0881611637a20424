/*
 * Writes a tree of text values into an Excel worksheet, passing the branches to Excel.SetData as a
 * list of lists. Branches are grouped by the first index of their path. Each solve picks one group
 * by the component's RunCount in the current solution, and only that group is written. The Clear
 * modes, the Stream gate and the start:end output work as in the attribute-based writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using CORE.Operations;

namespace CORE.Grasshopper.ToolboxV2
{
  public class GH_ExcelWriteClassic : COREcomponent<GH_ExcelWriteClassic>
  {
    public GH_ExcelWriteClassic() : base("Write To Excel Classic", "XL Out*", "Optionally clear the existing contents of the sheet or the range of an Excel Worksheet prior to writing new content.", Constants.ProjectName, "Excel") { }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager pManager) {
      pManager.AddTextParameter("Workbook Filepath", "Wb", "Path to the excel file to open. If none is provided, the open workbook will be read or a new one will be created.", GH_ParamAccess.item);
      pManager[0].Optional = true;
      pManager.AddTextParameter("Worksheet Name", "Ws", "Worksheet name or index (starting from 1). If none is provided, the frontmost worksheet will be used", GH_ParamAccess.item);
      pManager[1].Optional = true;
      pManager.AddTextParameter("Data", "D", "A datatree of text values", GH_ParamAccess.tree);
      pManager[2].Optional = true;
      pManager.AddTextParameter("Location Address", "A", "The starting address", GH_ParamAccess.item, "A1");
      pManager[3].Optional = true;
      pManager.AddTextParameter("Settings", "O", "Excel Workbook options", GH_ParamAccess.item);
      pManager[4].Optional = true;
      pManager.AddIntegerParameter("Clear", "C", "If true, the contents of the range will be cleared prior to writing new data", GH_ParamAccess.item, 0);
      pManager[5].Optional = true;
      pManager.AddBooleanParameter("Stream", "_S", "Write data to excel", GH_ParamAccess.item, false);
      pManager[6].Optional = true;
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
      if (!DA.GetData(6, ref stream))
        return;
      string path = "";
      DA.GetData(0, ref path);
      path = path.Trim().Trim('"');
      string address = "A1";
      DA.GetData(3, ref address);
      string sheet = "";
      DA.GetData(1, ref sheet);
      string settings = "";
      bool useSettings = DA.GetData(4, ref settings);
      GH_Structure<GH_String> data;
      List<List<GH_String>> lists = new List<List<GH_String>>();
      // Tree access hands over the whole structure, so the grouping below is done here rather than
      // by Grasshopper's iteration.
      if (!DA.GetDataTree(2, out data))
        return;
      var clear = 0;
      DA.GetData(5, ref clear);

      // Slice the tree
      Dictionary<int, List<List<GH_String>>> dic = new Dictionary<int, List<List<GH_String>>>();
      // Key 0 is added up front, so single-level paths have a target and the lookup below has at
      // least one group. If every path is deeper and none starts with 0, key 0 stays an empty
      // group.
      dic.Add(0, new List<List<GH_String>>());
      int pathCounter = 0;
      // Paths and Branches share indices, so pathCounter pairs each path with its branch. For
      // example, {0;0}, {0;1} and {1;0} give key 0 two branches and key 1 one branch, while {0}
      // and {1} both land in key 0.
      foreach (GH_Path p in data.Paths) {
        if (p.Length > 1) {
          // Create a new list per Path item
          if (!dic.ContainsKey(p[0])) dic.Add(p[0], new List<List<GH_String>>());
          dic[p[0]].Add(data.Branches[pathCounter]);
        } else {
          dic[0].Add(data.Branches[pathCounter]);
        }
        pathCounter++;
      }

      // Check for last item if the list is empty
      int listCounter = this.RunCount - 1;
      // RunCount is 1 on the first solve, so run 1 takes the first group. Runs past the last group
      // reuse the last one: with three groups, run 5 gives index 2.
      if (listCounter > dic.Keys.Count - 1) listCounter = dic.Keys.Count - 1;

      // Set the structure
      foreach (List<GH_String> branch in dic.Values.ElementAt(listCounter)) {
        lists.Add(branch);
      }

      // The slicing above runs even when Stream is false; only the Excel work and the output wait
      // on this flag.
      if (stream) {
        // Initialize COREexcel
        Excel xl = new Excel(path, sheet);

        if (useSettings) xl.SetSettings(settings);

        if (clear == 2) xl.Clear();

        // Each inner list is one branch of text values. Mode 1 asks SetData to clear the range
        // first, and the returned end address completes the start:end output.
        string endAddress = xl.SetData(lists, address, clear == 1);

        // Save if needed
        xl.SaveAndClose();

        // Output
        DA.SetData(0, address + ":" + endAddress);
      }
    }

    protected override Bitmap Icon => Properties.Resources.LORVELOR_Excel_ToFast_01;
    public override Guid ComponentGuid => new Guid("5fd2ddbd-369f-41b5-a7e2-ce0b55d5c439");
  }
}
