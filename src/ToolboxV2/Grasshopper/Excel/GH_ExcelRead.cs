/*
 * Reads a worksheet range, or the used range, as a text tree with one branch per row, and only
 * while Stream is true. In Live mode one Excel connection is cached in three fields and reused
 * across solves until the file path or sheet name changes. GoLive is called once on each new
 * connection. Without Live, a fresh Excel is opened for each read and then saved, cleared and
 * closed. A read that throws drops the cache and reports an error instead of output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using System;
using System.Linq;
using Grasshopper.Kernel.Types;
using System.Drawing;

namespace CORE.Grasshopper.ToolboxV2
{
    public class GH_ExcelRead : COREcomponent<GH_ExcelRead>
    {
        // cached live connection — avoids reopening Excel on every recompute
        private Excel _liveExcel = null;
        /// <summary>
        /// Path and sheet name of the cached connection; they are compared against the current
        /// inputs to decide whether it can be reused.
        /// </summary>
        private string _liveFilePath = null;
        private string _liveSheetName = null;

        /// <summary>
        /// Reconnects only when there is no cached connection or the path or sheet differs.
        /// Settings do not affect that test, so changed settings reach Excel only on a reconnect.
        /// </summary>
        private Excel GetLiveConnection(string filePath, string sheetName, string settings, bool hasSettings)
        {
            bool shouldReconnect =
                _liveExcel == null ||
                filePath != _liveFilePath ||
                sheetName != _liveSheetName;

            if (shouldReconnect)
            {
                _liveExcel = new Excel(filePath, sheetName);
                if (hasSettings) _liveExcel.SetSettings(settings);
                _liveFilePath = filePath;
                _liveSheetName = sheetName;
                // Called only for a newly made connection, so a reused connection is registered
                // once.
                _liveExcel.GoLive(this);
            }

            return _liveExcel;
        }

        /// <summary>
        /// References are dropped without calling Close on the connection.
        /// </summary>
        private void ClearLiveConnection()
        {
            _liveExcel = null;
            _liveFilePath = null;
            _liveSheetName = null;
        }

        /// <summary>
        /// Wraps GetData so that any exception clears the cache and the next live solve reconnects
        /// rather than reusing a failed connection. On failure data is null and the method returns
        /// false.
        /// </summary>
        private bool TryReadData(Excel excel, GH_Path path, string range, bool formula, out GH_Structure<GH_String> data)
        {
            try
            {
                data = excel.GetData(path, range, formula);
                return true;
            }
            catch (Exception ex)
            {
                ClearLiveConnection();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Excel read failed: " + ex.Message);
                data = null;
                return false;
            }
        }

        public GH_ExcelRead() : base("Read From Excel", "XL In",
              "Read data from an Excel worksheet",
              Constants.ProjectName, "Excel")
        { }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Workbook Filepath", "Wb", "Path to the excel file to open. If none is provided, the open workbook will be read or a new one will be created.", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager.AddTextParameter("Worksheet Name", "Ws", "Worksheet name or index (starting from 1). If none is provided, the frontmost worksheet will be used", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager.AddTextParameter("Range", "R", "An optional cell range in A1:B2 format (e.g. A1:D10). If not connected, the entire used range is read.", GH_ParamAccess.item);
            pManager[2].Optional = true;
            pManager.AddBooleanParameter("Live", "L", "If true, any changes to the contents of the sheet will update this component", GH_ParamAccess.item, false);
            pManager[3].Optional = true;
            pManager.AddTextParameter("Settings", "O", "Excel Workbook options", GH_ParamAccess.item);
            pManager[4].Optional = true;
            pManager.AddBooleanParameter("Stream", "_S", "Set to true to stream data from Excel. No data is output while this is false.", GH_ParamAccess.item, false);
            pManager[5].Optional = true;
            pManager.AddBooleanParameter("Formulas", "F", "If true, cell formulas are read instead of computed values. Cells without formulas return their value as-is.", GH_ParamAccess.item, false);
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Data", "D", "The data ready by row. Each Row is a branch with columns in a list.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Path path = new GH_Path();
            //if input 0 has 2 or more values, data tree shouldbe o;-1
            if (Params.Input[0].VolatileData.PathCount > 1) path = Params.Input[0].VolatileData.get_Path(RunCount - 1);
                    path = path.AppendElement(RunCount - 1);


            bool _S = false; if (!DA.GetData(5, ref _S)) return;
            //Validate Input ==========================
            string filePath = ""; DA.GetData(0, ref filePath);
            // Strips whitespace and then surrounding quotes, so a pasted " "book.xlsx" " becomes
            // book.xlsx.
            filePath = filePath.Trim().Trim('"');
            string sheetName = ""; DA.GetData(1, ref sheetName);
            string range = ""; DA.GetData(2, ref range);
            // Only the presence of a colon is checked; the range is still passed on unchanged
            // after the warning.
            if (!string.IsNullOrEmpty(range) && !range.Contains(":"))
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Range must be in A1:B2 format — the full sheet will be read instead.");
            string settings = ""; bool hasSettings = DA.GetData(4, ref settings);
            // Live has a default, so this return only triggers if the value cannot be read at all.
            bool live = false; if (!DA.GetData(3, ref live)) return;
            bool formula = false; DA.GetData(6, ref formula);
            //=======================================================

            if (!_S) AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "NOTE: Set Stream (_S) input to True to read data from Excel.");
            else
            {
                Excel excel;

                if (live)
                {
                    excel = GetLiveConnection(filePath, sheetName, settings, hasSettings);
                }
                else
                {
                    // Leaving Live mode forgets the cached connection, so switching Live back on
                    // opens a new one and calls GoLive again.
                    ClearLiveConnection();
                    excel = new Excel(filePath, sheetName);
                    if (hasSettings) excel.SetSettings(settings);
                }

                GH_Structure<GH_String> data;
                // A failed read returns before the save and close below and before any output is
                // set.
                if (!TryReadData(excel, path, range, formula, out data)) return;

                // Only non-live connections are saved, cleared and closed here; a live connection
                // stays open for reuse on the next solve.
                if (!live)
                {
                    excel.Save();
                    excel.Clear();
                    excel.Close();
                }

                DA.SetDataTree(0, data);
            }
        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.TTT_Excel_From_01;
        public override Guid ComponentGuid => new Guid("a803847f-e2eb-4bac-a8f3-bc57e7d55caa");
    }
}
