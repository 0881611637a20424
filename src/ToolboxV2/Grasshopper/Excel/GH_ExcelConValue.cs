/*
 * Applies a single value-based conditional format to a worksheet range when Stream is true.
 * RegisterInputParams fills the Type input's menu from the Excel.Conditions enum. SolveInstance
 * casts the chosen integer back to that enum and passes it, with the comparison value and colour,
 * to SetConditionalValue after ClearConditions on the same range. The workbook is saved and closed
 * before the returned address is output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System;
using System.Linq;
using System.Drawing;
using System.IO;

namespace CORE.Grasshopper.ToolboxV2
{
    public class GH_ExcelConValue : COREcomponent<GH_ExcelConValue>
    {

        public GH_ExcelConValue() : base("Excel Conditional Value", "XL Value",
              "Applies Value based Conditional Formatting to an Excel Range",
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

            // Type takes an integer whose default of 0 is cast to Excel.Conditions at solve time.
            // It must therefore match one of that enum's underlying values.
            pManager.AddIntegerParameter("Type", "T", "The conditional formatting type",GH_ParamAccess.item,0);
            pManager[3].Optional = true;
            // Value is the only input not marked optional, and it has no default; SolveInstance
            // returns before opening Excel when it is missing.
            pManager.AddTextParameter("Value", "V", "The value to check against", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "The conditional formatting color", GH_ParamAccess.item, Color.CornflowerBlue);
            pManager[5].Optional = true;
            pManager.AddTextParameter("Settings", "O", "Excel Workbook options", GH_ParamAccess.item);
            pManager[6].Optional = true;
            pManager.AddBooleanParameter("Stream", "_S", "Write data to excel", GH_ParamAccess.item, false);
            pManager[7].Optional = true;


            // Index 3 must stay the Type parameter for this cast to Param_Integer to hold. Each
            // enum member becomes a named menu entry with its integer value, so the menu and the
            // cast at solve time always agree.
            Param_Integer parameter = (Param_Integer)pManager[3];
            foreach (Excel.Conditions condition in Enum.GetValues(typeof(Excel.Conditions)))
            {
                parameter.AddNamedValue(condition.ToString(), (int)condition);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Range Address", "R", "The range address", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {


            bool _S = false; if (!DA.GetData(7, ref _S)) return;
            if (_S) //Validate Input ======================================
            {
                string filePath = ""; DA.GetData(0, ref filePath);
                string range = ""; DA.GetData(2, ref range);
                string sheetName = ""; DA.GetData(1, ref sheetName);

                // Type and Color carry defaults, so their GetData calls normally succeed. A
                // missing Value stops the solve with no output and no workbook opened.
                string value = ""; if (!DA.GetData(4, ref value)) return;
                int type = 0; if (!DA.GetData(3, ref type)) return;
                Color color = Color.CornflowerBlue; if (!DA.GetData(5, ref color)) return;
                string settings = ""; bool hasSettings = DA.GetData(6, ref settings);
                //===============================================================

                Excel excel = new Excel(filePath, sheetName); if (hasSettings) excel.SetSettings(settings);
                excel.ClearConditions(range);
                // The integer is cast directly to the enum, so any number wired in passes through
                // unchecked.
                string wbAddress = excel.SetConditionalValue(range, (Excel.Conditions)type, value, color);

                // The address is captured before SaveAndClose and written to the output only after
                // the workbook is closed.
                excel.SaveAndClose();

                DA.SetData(0, wbAddress);
            }

        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.TTT_Excel_ConditionalV_01;
        public override Guid ComponentGuid => new Guid("673997b0-f2dc-4f4c-a7c9-ca4bc2e6f939");
    }
}
