/*
 * Applies a two- or three-colour conditional scale to a worksheet range, but only while the Stream
 * input is true. The colour list is normalised to at least two entries. The component then opens
 * the workbook through Excel, applies any settings, and calls ClearConditions before
 * SetConditionalScale on the same range. It writes the returned address to the output and calls
 * SaveAndClose whether or not a scale was set.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.IO;

namespace CORE.Grasshopper.ToolboxV2
{
    public class GH_ExcelConScale : COREcomponent<GH_ExcelConScale>
    {

        public GH_ExcelConScale() : base("Excel Conditional Scale", "XL Scale",
              "Applies Scalar Conditional Formatting to an Excel Range",
              Constants.ProjectName, "Excel")
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Workbook Filepath", "Wb", "Path to the excel file to open. If none is provided, the open workbook will be read or a new one will be created.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager.AddTextParameter("Worksheet Name", "Ws", "Worksheet name or index (starting from 1). If none is provided, the frontmost worksheet will be used", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddTextParameter("Range", "R", "An optional Range to select", GH_ParamAccess.item);
            pManager[2].Optional = true;
            pManager.AddColourParameter("Colors", "C", "The conditional formatting colors", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddTextParameter("Settings", "O", "Excel Workbook options", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddBooleanParameter("Stream", "_S", "Write data to excel", GH_ParamAccess.item, false);
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Range Address", "R", "The range address", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {


            // Stream has a default of false, so GetData normally succeeds; a false value skips all
            // Excel work and leaves the output empty.
            bool _S = false; if (!DA.GetData(5, ref _S)) return;
            if (_S) //Validate Input ======================================
            {
                string filePath = ""; DA.GetData(0, ref filePath);
                string range = ""; DA.GetData(2, ref range);
                string sheetName = ""; DA.GetData(1, ref sheetName);
                List<Color> colors = new List<Color>();
                // With no colours wired the scale runs White to CornflowerBlue. With a single
                // colour, White is inserted before it, so one Red gives [White, Red], with White
                // as the first colour.
                if (!DA.GetDataList(3, colors)) { colors = new List<Color> { Color.White, Color.CornflowerBlue }; }
                else { if (colors.Count < 2) colors.Insert(0, Color.White); }

                string settings = ""; bool hasSettings = DA.GetData(4, ref settings);
                //===============================================================

                Excel excel = new Excel(filePath, sheetName); if (hasSettings)excel.SetSettings(settings);
                excel.ClearConditions(range);
                // Exactly two colours choose the two-colour overload. Three or more use only the
                // first three entries, so a fourth colour is ignored.
                if (colors.Count == 2)
                {
                    // The output is set inside each branch, so the address comes from whichever
                    // overload ran.
                    string wbAddress = excel.SetConditionalScale(range, colors[0], colors[1]);
                    DA.SetData(0, wbAddress);

                }
                else if (colors.Count > 2)
                {
                    string wbAddress = excel.SetConditionalScale(range, colors[0], colors[1], colors[2]);
                    DA.SetData(0, wbAddress);

                }

                // Runs after either branch, so the workbook is saved and closed even if no branch
                // set the output.
                excel.SaveAndClose();

            }

        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.TTT_Excel_Conditional_01;
        public override Guid ComponentGuid => new Guid("68e4d67f-56e0-48cd-a4f9-6634946e28ae");
    }
}
