/*
 * Runs a component without a canvas: Run adds volatile data to inputs by index and calls
 * ComputeData once, while Out and Message flatten outputs and runtime messages into bar-joined
 * strings for one-line asserts. NewBook and Cells make and read back workbooks with ClosedXML. All
 * files share one temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace CORE.Toolbox.Tests
{
    // Drives a component as Grasshopper does: fill inputs, solve, read outputs.
    static class Host
    {
        /// <summary>
        /// Made once per process, when Host is first used, under a unique name with this prefix.
        /// </summary>
        public static readonly string Folder = Directory.CreateTempSubdirectory("core-toolbox-").FullName;

        // Each input as (index, value); an array fills the input's {0} branch item by item, string[][] a branch {0;r} per row.
        public static T Run<T>(T component, params (int Input, object Value)[] inputs) where T : GH_Component
        {
            foreach (var (input, value) in inputs)
            {
                if (value is string[][] rows)
                {
                    for (int r = 0; r < rows.Length; r++)
                        for (int c = 0; c < rows[r].Length; c++) component.Params.Input[input].AddVolatileData(new GH_Path(0, r), c, rows[r][c]);
                    continue;
                }
                // A lone value, null included, is wrapped so it fills item 0 of {0}.
                var values = value as object[] ?? new[] { value };
                for (int i = 0; i < values.Length; i++) component.Params.Input[input].AddVolatileData(new GH_Path(0), i, values[i]);
            }
            // Solves with everything added, including data a test put on an input before calling
            // Run.
            component.ComputeData();
            return component;
        }

        public static string Out(this GH_Component component, int output = 0)
            => string.Join("|", component.Params.Output[output].VolatileData.AllData(true));

        public static string Message(this GH_Component component, GH_RuntimeMessageLevel level)
            => string.Join("|", component.RuntimeMessages(level));

        // A workbook file made with ClosedXML, with the rows given on Sheet1.
        public static string NewBook(params object[][] rows)
        {
            string path = Path.Combine(Folder, Guid.NewGuid() + ".xlsx");
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
            workbook.SaveAs(path);
            return path;
        }

        public static string[][] Cells(string path, string sheet = "Sheet1")
        {
            using var workbook = new XLWorkbook(path);
            var used = workbook.Worksheet(sheet).RangeUsed();
            // RangeUsed is null on an empty sheet; formula cells give = plus their formula, so a
            // written formula reads back as typed.
            return used == null ? new string[0][] : used.Rows().Select(r => r.Cells().Select(c => c.HasFormula ? "=" + c.FormulaA1 : c.Value.ToString()).ToArray()).ToArray();
        }
    }
}
