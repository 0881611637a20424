/*
 * Drives Excel over COM for Grasshopper components. The constructor attaches to a running Excel or
 * to a cached instance it started, then fixes the workbook and worksheet that every other method
 * uses. Reads turn a range into a GH_Structure of strings with one branch per row. Writes push a
 * 2D object array into a range in a single assignment, and the style methods add conditional
 * formats. Range text such as "B2:D5" is parsed into 1-based column/row numbers by GetCellLocation
 * and rebuilt by GetCellAddress, which takes 0-based indices. Clearing, saving and closing stay
 * off until SetSettings turns their flags on.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic;
using Microsoft.Office.Interop.Excel;
using CORE.Operations;
using Rhino;
using Rhino.Geometry;

using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace CORE.Grasshopper.ToolboxV2
{
    /// <summary>
    /// Each instance holds one app/workbook/worksheet set chosen by the constructor. Instances
    /// share only the static persistent application.
    /// </summary>
    public class Excel
    {
        // Keeps the Excel instance started by this class across constructor calls so that a new
        // EXCEL.EXE isn't started for every component run. Cleared when Close() or SaveAndClose() quits it.
        private static Application _persistentApp;
        // True when no running Excel instance was found and the persistent instance is used.
        // Close() only quits Excel when this is set, so connecting to an existing Excel won't tear it down there.
        private bool _ownedApp = false;
        /// <summary>
        /// Either the running Excel found in the constructor or the shared _persistentApp; all
        /// workbook lookups go through it.
        /// </summary>
        protected Application app = null;
        protected Workbook workbook = null;
        protected Worksheet worksheet = null;
        /// <summary>
        /// Text set only by the constructor to describe how the file path was handled; this class
        /// never reads it back.
        /// </summary>
        protected string wbStatus = "";
        protected string wsStatus = "";
        /// <summary>
        /// All four permission flags start false, so Save, Close, Clear and ClearConditions do
        /// nothing until SetSettings enables them.
        /// </summary>
        protected bool canSave = false;
        protected bool canClose = false;
        protected bool canClearValues = false;
        protected bool canClearFormatting = false;
        #region Constructors

        public Excel(string filePath = "", string sheetName = "")
        {
            // Connect to a running Excel instance, or reuse our persistent one.
            try
            {
                // Any exception here, such as when no Excel is running, falls through to the catch
                // and to the cached instance.
                app = (Application)Marshal2.GetActiveObject("Excel.Application");
            }
            catch (Exception)
            {
                // No running instance. Reuse a cached persistent instance instead of
                // starting a new EXCEL.EXE on every run.
                if (_persistentApp == null) _persistentApp = new Application();
                app = _persistentApp;
                _ownedApp = true;
            }

            // A hidden instance, such as a freshly created one, is first minimized and then shown,
            // so it appears without taking over the screen.
            if (!app.Visible)
            {
                app.WindowState = XlWindowState.xlMinimized;
                app.Visible = true;
            }

            // Only an existing file with an accepted extension is opened; every other case falls
            // back to the active workbook, or a new one if none is open.
            if (filePath != "")
            {
                // wasn't empty string
                if (File.Exists(filePath))
                {
                    // makes sure it's an excel file
                    if (CheckExtension(filePath))
                    {
                        // is a valid filepath to excel file
                        wbStatus = Path.GetExtension(filePath) + " is a valid filepath";
                        // Opens the file in whichever instance was chosen above; the opened
                        // workbook becomes the target of all later calls.
                        workbook = app.Workbooks.Open(filePath);
                    }
                    else
                    {
                        // is not an excel file, so execute like an empty string
                        wbStatus = Path.GetExtension(filePath) + " is not a valid extension";
                        GetActiveWorkBook();
                    }
                }
                else
                {
                    // is not a path to a file, but is a path intended for an excel file
                    wbStatus = filePath + " is valid path to an excel file";
                    // A path to a file that does not exist creates nothing on disk; the active
                    // workbook is used instead.
                    GetActiveWorkBook();
                }
            }
            else
            {
                // filepath is empty string, get open excel wb
                GetActiveWorkBook();
            }
            // if worksheet name is specified, get or make that worksheet
            if (sheetName != "")
            {
                // The sheet name is matched by exact string comparison, so a sheet literally named
                // "2" wins over the numeric-index handling below.
                foreach (Worksheet sheet in workbook.Worksheets)
                {
                    if (sheet.Name == sheetName)
                    {
                        worksheet = sheet;
                    }
                }
                if (worksheet == null)
                {
                    // A numeric name that matches no sheet is read as a 1-based sheet index rather
                    // than becoming a new sheet's name.
                    if (int.TryParse(sheetName, out int index))
                    {
                        int sheetCount = workbook.Worksheets.Count;
                        if (sheetCount < index)
                        {
                            // Adds sheets until the count reaches the index. For example, "5" with
                            // 3 sheets adds 2, and Worksheets[5] is then read below.
                            for (int i = sheetCount; i < index; i++)
                            {
                                worksheet = workbook.Worksheets.Add();
                            }
                        }
                        // Worksheets is indexed from 1 in Excel, so "1" selects the first sheet.
                        worksheet = workbook.Worksheets[index];
                    }
                    else
                    {
                        // if the worksheet named doesn't exist, make it and name it
                        worksheet = workbook.Worksheets.Add();
                        // A non-numeric name that matches no sheet gets a new sheet carrying that
                        // name.
                        worksheet.Name = sheetName;
                    }
                }
                // Activating matters because the SetData overloads resolve their addresses through
                // app.Range, which refers to the active sheet.
                worksheet.Activate();
            }
            else
            {
                // if a worksheet isn't specified, use the active worksheet.
                GetActiveWorksheet();
            }
        }
        #endregion
        #region Get Objects
        /// <summary>
        /// Requires workbook to be set already; the constructor calls GetActiveWorkBook first for
        /// that reason.
        /// </summary>
        public void GetActiveWorksheet()
        {
            if (workbook.Worksheets.Count < 1)
            {
                worksheet = workbook.Worksheets.Add(); // return a new sheet if there is no open sheet.
            }
            else
            {
                worksheet = workbook.ActiveSheet;
            }
        }
        /// <summary>
        /// With no workbook open, an empty one is added so that later calls always have a workbook.
        /// </summary>
        public void GetActiveWorkBook()
        {
            if (app.Workbooks.Count < 1)
            {
                workbook = app.Workbooks.Add();
            }
            else
            {
                workbook = app.ActiveWorkbook;
            }
        }
        // Converts an Excel Index to a character code (e.g. 0 = A, 5 = F, 27 = AB)
        public static string GetCellAddress(int column, int row, bool absoluteColumn = false, bool absoluteRow = false)
        {
            // Converts to bijective base 26. For column 27, iCol is 28; (28-1)%26=1 gives B, and
            // iCol becomes 1; then 0 gives A, so the result is "AB".
            int iCol = column + 1;
            string sCharacters = string.Empty;
            while (iCol > 0)
            {
                int iChar = ((iCol - 1) % 26);
                sCharacters = Convert.ToChar(65 + iChar) + sCharacters;
                iCol = ((iCol - iChar) / 26);
            }
            string colSymbol = "";
            string rowSymbol = "";
            if (absoluteColumn) colSymbol = "$";
            if (absoluteRow) rowSymbol = "$";
            // The row is shifted to 1-based, and each flag prefixes "$". For example, (2, 4, true,
            // false) gives "$C5".
            return colSymbol + sCharacters + rowSymbol + (row + 1).ToString();
        }
        /// <summary>
        /// Returns {startCol, startRow, endCol, endRow}, all 1-based. The range must contain a
        /// colon, which GetRange guarantees for the text it rewrites.
        /// </summary>
        protected static int[] GetRangeArrays(string range)
        {
            Tuple<int, int> st = GetCellLocation(GetStartCell(range));
            Tuple<int, int> ed = GetCellLocation(GetEndCell(range));
            return new int[4] { st.Item1, st.Item2, ed.Item1, ed.Item2 };
        }
        protected static string GetStartCell(string range)
        {
            // Only the text before the first colon is used; surrounding spaces are trimmed.
            string[] cells = range.Split(':');
            return cells[0].Trim();
        }
        protected static string GetEndCell(string range)
        {
            // Index 1 needs a colon in the input, or the array access throws.
            string[] cells = range.Split(':');
            return cells[1].Trim();
        }
        public static Tuple<int, int> GetCellLocation(string address)
        {
            // Removes "$", then splits digits from letters wherever they occur. For example,
            // "$ab$12" becomes letters "AB" and number 12, and the column is 1*26 + 2 = 28.
            address = address.Replace("$", "");
            char[] chars = address.ToCharArray();
            string numText = "";
            string charText = "";
            int num = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsNumber(chars[i]))
                {
                    numText += chars[i].ToString();
                }
                else
                {
                    charText += chars[i].ToString();
                }
            }
            charText = charText.ToUpper();
            int len = charText.Length - 1;
            for (int i = 0; i < len + 1; i++)
            {
                char c = charText[i];
                int n = c;
                // Uses the ASCII code after upper-casing, so 'A' (65) maps to 1 and 'Z' maps to
                // 26.
                int x = (n - 64); // minus 64 to match excel, so A = 1
                num += x * (int)Math.Pow(26, charText.Length - (i + 1));
            }

            // Returns (column, row), both 1-based. An address with no digits makes Convert.ToInt32
            // throw.
            return new Tuple<int, int>(num, Convert.ToInt32(numText));
        }
        protected Range GetRange(ref string range)
        {
            // get range corners
            int startCol = 1;
            int startRow = 1;
            int endCol = 1;
            int endRow = 1;
            Range inRange;
            // An explicit "start:end" address sets the corners directly. Any text without a colon,
            // including "", selects the sheet's used area.
            if (range.Contains(":"))
            {
                string[] cornersString = range.Split(':');
                Tuple<int, int> start = GetCellLocation(cornersString[0].Trim());
                Tuple<int, int> end = GetCellLocation(cornersString[1].Trim());
                startCol = start.Item1;
                startRow = start.Item2;
                endCol = end.Item1;
                endRow = end.Item2;
            }
            else
            {
                // The used range gives the top-left corner, and the last-cell lookup gives the
                // bottom-right corner.
                Range endCell = worksheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);
                startCol = worksheet.UsedRange.Column;
                startRow = worksheet.UsedRange.Row;
                endCol = endCell.Column;
                endRow = endCell.Row;
            }
            // Cells takes row first, then column. The ref string is then rewritten to plain A1
            // text, such as "b2:d5" becoming "B2:D5", which GetData re-parses and the setters
            // return.
            inRange = worksheet.Range[worksheet.Cells[startRow, startCol], worksheet.Cells[endRow, endCol]];
            //get comprehensive range address
            range = GetCellAddress(startCol - 1, startRow - 1) + ":" + GetCellAddress(endCol - 1, endRow - 1);
            return inRange;
        }
        #endregion
        #region Style Setting
        public string SetConditionalScale(string range, Color colorStart, Color colorMid, Color colorEnd)
        {
            Range inRange = GetRange(ref range);
            // AddColorScale appends a new condition, and FormatConditions is 1-based, so Count
            // indexes the one just added.
            inRange.FormatConditions.AddColorScale(3);
            int cond = inRange.FormatConditions.Count;
            inRange.FormatConditions[cond].ColorScaleCriteria[1].Type = XlConditionValueTypes.xlConditionValueLowestValue;
            inRange.FormatConditions[cond].ColorScaleCriteria[1].FormatColor.Color = colorStart;
            inRange.FormatConditions[cond].ColorScaleCriteria[2].Type = XlConditionValueTypes.xlConditionValuePercentile;
            // The middle colour is pinned to the 50th percentile, so half of the values fall on
            // each side of colorMid.
            inRange.FormatConditions[cond].ColorScaleCriteria[2].Value = 50;
            inRange.FormatConditions[cond].ColorScaleCriteria[2].FormatColor.Color = colorMid;
            inRange.FormatConditions[cond].ColorScaleCriteria[3].Type = XlConditionValueTypes.xlConditionValueHighestValue;
            inRange.FormatConditions[cond].ColorScaleCriteria[3].FormatColor.Color = colorEnd;
            return range;
        }
        public string SetConditionalScale(string range, Color colorStart, Color colorEnd)
        {
            Range inRange = GetRange(ref range);
            // This two-colour variant maps the lowest value to colorStart and the highest to
            // colorEnd, with no midpoint.
            inRange.FormatConditions.AddColorScale(2);
            int cond = inRange.FormatConditions.Count;
            inRange.FormatConditions[cond].ColorScaleCriteria[1].Type = XlConditionValueTypes.xlConditionValueLowestValue;
            inRange.FormatConditions[cond].ColorScaleCriteria[1].FormatColor.Color = colorStart;
            inRange.FormatConditions[cond].ColorScaleCriteria[2].Type = XlConditionValueTypes.xlConditionValueHighestValue;
            inRange.FormatConditions[cond].ColorScaleCriteria[2].FormatColor.Color = colorEnd;
            return range;
        }
        public string SetConditionalValue(string range, Conditions condition, string value, Color color)
        {
            Range inRange = GetRange(ref range);
            bool condValid = true;
            // Each comparison passes value as Formula1, so it can be a number or formula text,
            // which Excel then evaluates.
            switch (condition)
            {
                case Conditions.Greater:
                    inRange.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlGreater, Formula1: value);
                    break;
                case Conditions.GreaterEqual:
                    inRange.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlGreaterEqual, Formula1: value);
                    break;
                case Conditions.Less:
                    inRange.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlLess, Formula1: value);
                    break;
                case Conditions.LessEqual:
                    inRange.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlLessEqual, Formula1: value);
                    break;
                case Conditions.Equal:
                    inRange.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlEqual, Formula1: value);
                    break;
                case Conditions.NotEqual:
                    inRange.FormatConditions.Add(XlFormatConditionType.xlCellValue, XlFormatConditionOperator.xlNotEqual, Formula1: value);
                    break;
                case Conditions.Unique:
                    // Unique uses xlUniqueValues and ignores value, highlighting entries that
                    // appear only once in the range.
                    inRange.FormatConditions.Add(XlFormatConditionType.xlUniqueValues, XlDupeUnique.xlUnique);
                    break;
                default:
                    // An enum value outside the listed cases adds no condition; the colour step
                    // below is then skipped.
                    condValid = false;
                    break;
            }
            if (condValid)
            {
                // The colour is applied to the newest condition, which sits at the last index.
                inRange.FormatConditions[inRange.FormatConditions.Count].Interior.Color = color;
            }
            return range;
        }
        #endregion
        #region Getters
        private static GH_String CellValueToGHString(object cellValue)
        {
            // Empty cells come back as null and become a GH_String with a null value rather than
            // an empty string.
            if (cellValue == null)
                return new GH_String(null);
            return new GH_String(cellValue.ToString());
        }

        public GH_Structure<GH_String> GetData(string range = "", bool formula = false)
        {
            GH_Structure<GH_String> outData = new GH_Structure<GH_String>();
            Range rg = GetRange(ref range);
            // Relies on GetRange having rewritten range to "start:end" form, even when it was
            // passed in empty.
            int[] dim = GetRangeArrays(range);

            Array vals;
            if (!formula)
            {
                // Value2 gives raw values without currency or date conversion; Formula returns
                // formula text, or the constant for cells without a formula.
                vals = (Array)rg.Value2;
            }
            else
            {
                vals = (Array)rg.Formula;
            }
            if (vals != null)
            {
                // The array is 1-based, and the bound gives one pass per row. For rows 2 to 5, the
                // bound is 5-2+2=5, so i runs 1 to 4.
                for (int i = 1; i < dim[3] - dim[1] + 2; i++)
                {
                    // Each sheet row becomes branch {i}, and its cells are appended in column
                    // order.
                    var p = new GH_Path(i);
                    for (int j = 1; j < dim[2] - dim[0] + 2; j++)
                    {
                        outData.Append(CellValueToGHString(vals.GetValue(i, j)), p);
                    }
                }
            }
            return outData;
        }
        public GH_Structure<GH_String> GetData(GH_Path path, string range = "", bool formula = false)
        {
            GH_Structure<GH_String> outData = new GH_Structure<GH_String>();
            Range rg = GetRange(ref range);
            int[] dim = GetRangeArrays(range);

            Array vals;
            if (!formula)
            {
                vals = (Array)rg.Value2;
            }
            else
            {
                vals = (Array)rg.Formula;
            }
            if (vals != null)
            {
                for (int i = 1; i < dim[3] - dim[1] + 2; i++)
                {
                    for (int j = 1; j < dim[2] - dim[0] + 2; j++)
                    {
                        // Rows become sub-branches of the caller's path, so {3} with row 2 gives
                        // {3;2}.
                        outData.Append(CellValueToGHString(vals.GetValue(i, j)), path.AppendElement(i));
                    }
                }
            }
            return outData;
        }
        #endregion
        #region Setters
        public string SetData(List<List<GH_String>> data, string address, bool clear = false)
        {
            // address is a single top-left cell. Each inner list is one sheet row, and data[i][j]
            // goes to row i, column j.
            Tuple<int, int> add = GetCellLocation(address);
            int maxStringSize = 0;
            foreach (var arr in data)
                if (arr.Count > maxStringSize)
                    maxStringSize = arr.Count;
            int dataCount = data.Count;

            // The array is sized to the longest row, so shorter rows leave null cells, which Excel
            // writes as blanks.
            var vals = new object[dataCount, maxStringSize];
            for (int i = 0; i < dataCount; i++)
            {
                for (int j = 0; j < data[i].Count; j++)
                {
                    vals[i, j] = data[i][j].Value;
                }
            }
            // get end address
            string endAdd = GetCellAddress(add.Item1 + maxStringSize - 2, add.Item2 + dataCount - 2);
            // GetCellAddress is 0-based while add is 1-based, hence the -2. For "B2" with 2 rows
            // of 3, the end is GetCellAddress(3,2), which is "D3".
            Range rg = app.Range[address, endAdd];
            // Clearing goes through Clear, which still depends on the canClearValues and
            // canClearFormatting flags.
            if (clear)
                Clear(rg.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1]);
            // The whole block is written in a single COM assignment rather than cell by cell.
            rg.Value = vals;
            // Returns the bottom-right cell so a caller can chain further writes below or beside
            // the block.
            return endAdd;
        }

        public string SetData(List<Attribute> data, string address, bool clear = false)
        {
            // Builds a table whose header row is the union of all user-string keys, in first-seen
            // order, with one row per item below it.
            int dataC = data.Count; // number of items in data

            List<string> keys = new List<string>(); // the keys to parametrize all dictionaries
            List<Dictionary<string, string>> param = new List<Dictionary<string, string>>(); // the key/value pairs of each item
            foreach (var attr in data)
            {
                var userStrings = new Dictionary<string, string>();
                foreach (string k in attr.GetUserStrings().Keys)
                {
                    userStrings.Add(k, attr.GetUserString(k));
                    if (!keys.Contains(k)) keys.Add(k);
                }
                param.Add(userStrings);
            }
            int keysCount = keys.Count; // number of keys
            // The extra row holds the headers. The extra column is never filled and stays null.
            var vals = new object[dataC + 1, keysCount + 1];

            var add = GetCellLocation(address);
            // For "A1" with 2 keys and 3 items, this gives GetCellAddress(2,3), which is "C4":
            // rows 1 to 4 and columns A to C, matching the 4x3 array.
            string endAdd = GetCellAddress(add.Item1 + keysCount - 1, add.Item2 + dataC - 1);

            for (int j = 0; j < keys.Count; j++)
            {
                vals[0, j] = keys[j];
            } // write the keys as headers 0-n 

            for (var j = 0; j < dataC; j++)
            {

                for (var o = 0; o < keysCount; o++)
                {
                    if (param[j].ContainsKey(keys[o]))
                    {
                        vals[j + 1, o] = param[j][keys[o]];
                    }
                    else
                    {
                        // Items missing a key get an empty string, so every row fills every header
                        // column.
                        vals[j + 1, o] = "";
                    }

                }
            }
            // Like the list overload, this resolves against the active sheet.
            Range rg = app.Range[address, endAdd];

            if (clear)
                Clear(rg.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1]);

            rg.Value = vals;


            return endAdd;
        }
        #endregion
        #region Sheet Functions
        /// <summary>
        /// Accepts only these extensions, compared without regard to case; ".csv" or a path without
        /// an extension returns false.
        /// </summary>
        public bool CheckExtension(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            if (extension == ".xl") return true;
            else if (extension == ".xls") return true;
            else if (extension == ".xlsm") return true;
            else if (extension == ".xlsx") return true;
            return false;
        }
        /// <summary>
        /// Reads the top-left position and the size of the sheet's used range and returns a pair of
        /// addresses built from them.
        /// </summary>
        public Tuple<string, string> GetExtents()
        {
            int startCol = worksheet.UsedRange.Column;
            int startRow = worksheet.UsedRange.Row;
            int lastColumn = worksheet.UsedRange.Columns.Count;
            int lastRow = worksheet.UsedRange.Rows.Count;
            string first = worksheet.Cells.Address[startCol, startRow, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1];
            string last = first;
            if ((lastColumn > 0) & (lastRow > 0))
                last = worksheet.Cells.Address[startCol, startRow, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1];
            return new Tuple<string, string>(first, last);
        }
        public void ClearConditions(string range)
        {
            // Removes every conditional format in the range, but only when formatting may be
            // cleared.
            if (canClearFormatting)
            {
                Range inRange = GetRange(ref range);
                inRange.FormatConditions.Delete();
            }
        }
        /// <summary>
        /// The range is resolved even when both flags are false, and then nothing is cleared.
        /// </summary>
        public void Clear(string range)
        {
            Range inRange = GetRange(ref range);
            if (canClearValues)
                inRange.ClearContents();
            if (canClearFormatting)
                inRange.ClearFormats();
        }
        /// <summary>
        /// Passing "" to GetRange targets the whole used area of the sheet.
        /// </summary>
        public void Clear()
        {
            string range = "";
            Range inRange = GetRange(ref range);
            if (canClearValues)
                inRange.ClearContents();
            if (canClearFormatting)
                inRange.ClearFormats();
        }
        #endregion
        #region Operators
        /// <summary>
        /// Writes to the workbook's existing file only when canSave is set.
        /// </summary>
        public void Save()
        {
            if (canSave)
                workbook.Save();
        }
        /// <summary>
        /// Does nothing unless canClose is set. The Excel instance is quit only when this object
        /// fell back to the persistent instance.
        /// </summary>
        public void Close()
        {
            if (canClose)
            {
                workbook.Close();
                // Only the owner may Quit; when we connected to someone else's instance we just let go.
                if (_ownedApp)
                {
                    // Clearing the static field makes the next constructor start a fresh instance
                    // rather than reuse a quit one.
                    _persistentApp?.Quit();
                    _persistentApp = null;
                }
            }
        }
        // Re-solves the component whenever the contents of the worksheet change.
        public void GoLive(GH_Component component)
        {
            // Each call adds another handler. Any change to the sheet then expires the component,
            // and the true argument asks Grasshopper to recompute right away.
            worksheet.Change += target => component.ExpireSolution(true);
        }
        /// <summary>
        /// Saves even when canSave is false; closing and quitting still require canClose. Every COM
        /// call is wrapped so that a failure cannot stop the cleanup.
        /// </summary>
        public void SaveAndClose()
        {
            // Suppress modal dialogs BEFORE any COM call that might pop one.
            // Without this, Close()/Save() can trigger:
            //   • "Do you want to save changes to <file>?" (workbook dirty)
            //   • Trust Center / macro security prompt
            //   • "Excel cannot complete this task" dialog (locks, network drives)
            // A modal dialog blocks the Rhino main thread and freezes the UI.
            try { app.DisplayAlerts = false; } catch { }

            // Save pending changes silently rather than have Close() prompt about them.
            try { workbook.Save(); } catch { }

            if (canClose)
            {
                // Do NOT pass SaveChanges:=true — Excel would still try to show the
                // "Save changes?" dialog if the workbook is anything other than perfectly saved.
                // DisplayAlerts=false above means Excel picks "No", we already saved.
                try { workbook.Close(SaveChanges: false); } catch { }

                // Quit the instance if THIS was the last open workbook OR if we owned the
                // instance. Otherwise leave Excel running so it can be reused.
                bool shouldQuit = false;
                // If the count cannot be read, shouldQuit stays false, and quitting then depends
                // only on ownership.
                try { shouldQuit = app.Workbooks.Count == 0; } catch { }
                if (_ownedApp | shouldQuit)
                {
                    try { app.Quit(); } catch { }
                    _persistentApp = null;
                }
            }

            // Restore alerts for any future interactive Excel use
            try { app.DisplayAlerts = true; } catch { }
        }
        /// <summary>
        /// Expects comma-separated key:value pairs such as "clear:true,save:false"; each pair needs
        /// a colon.
        /// </summary>
        public void SetSettings(string settings)
        {
            if (settings.Count() > 0)
            {
                string[] commands = settings.Split(',');
                foreach (var com in commands)
                {
                    string[] keyValue = com.Split(':');
                    // Keys are matched without regard to case, and unknown keys are ignored.
                    switch (keyValue[0].ToLower())
                    {
                        case "clear":
                            // "clear" sets both clearing flags at once. A later "clearvalues" or
                            // "clearformatting" in the same string can override one of them.
                            canClearValues = Convert.ToBoolean(keyValue[1].ToUpper());
                            canClearFormatting = Convert.ToBoolean(keyValue[1].ToUpper());
                            break;
                        case "clearvalues":
                            canClearValues = Convert.ToBoolean(keyValue[1].ToUpper());
                            break;
                        case "clearformatting":
                            canClearFormatting = Convert.ToBoolean(keyValue[1].ToUpper());
                            break;
                        case "save":
                            canSave = Convert.ToBoolean(keyValue[1].ToUpper());
                            break;
                        case "close":
                            canClose = Convert.ToBoolean(keyValue[1].ToUpper());
                            break;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// SetConditionalValue maps each member to an Excel comparison operator. Unique instead
        /// marks values that occur once, and the numbers allow the member to be chosen from an
        /// integer input.
        /// </summary>
        public enum Conditions : int
        {
            Greater = 0,
            GreaterEqual = 1,
            Less = 2,
            LessEqual = 3,
            Equal = 4,
            NotEqual = 5,
            Unique = 6,
        }
    }
}
