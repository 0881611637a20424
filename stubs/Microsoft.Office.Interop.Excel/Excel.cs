// Replacement for Microsoft.Office.Interop.Excel, which no registry serves: the members that src/Excel.cs calls,
// with Excel's behaviour, handing the workbook work (real .xlsx files, values, formulas, conditional formats) to ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }
    public enum XlCellType { xlCellTypeLastCell = 11 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlConditionValueTypes { xlConditionValueLowestValue = 1, xlConditionValueHighestValue = 2, xlConditionValuePercentile = 5 }
    public enum XlFormatConditionType { xlCellValue = 1, xlUniqueValues = 8 }
    public enum XlFormatConditionOperator { xlEqual = 3, xlNotEqual = 4, xlGreater = 5, xlLess = 6, xlGreaterEqual = 7, xlLessEqual = 8 }
    public enum XlDupeUnique { xlUnique = 0, xlDuplicate = 1 }

    public delegate void DocEvents_ChangeEventHandler(Range Target);

    /// <summary>A running Excel: its open workbooks, the active one, and the window state.</summary>
    public class Application
    {
        private int _untitled;
        internal readonly List<Workbook> Open = new List<Workbook>();
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;
        public Workbooks Workbooks => new Workbooks(this);
        public Workbook ActiveWorkbook { get; internal set; }
        /// <summary>Range[Cell1, Cell2] on the active sheet of the active workbook.</summary>
        public Range Range => ActiveWorkbook.ActiveSheet.Cells;

        internal Workbook Activate(Workbook workbook)
        {
            if (!Open.Contains(workbook)) Open.Add(workbook);
            return ActiveWorkbook = workbook;
        }
        internal string NextBookName() => "Book" + ++_untitled;

        public void Quit()
        {
            // Closes every workbook without saving and with no prompt, whatever DisplayAlerts
            // holds; Excel instead asks about unsaved workbooks when alerts are on.
            foreach (var workbook in Open.ToList()) workbook.Close(false);
        }
    }

    public class Workbooks
    {
        private readonly Application _app;
        internal Workbooks(Application app) { _app = app; }
        public int Count => _app.Open.Count;

        /// <summary>Opens the .xlsx, or hands back the workbook already open from that path, as Excel does.</summary>
        public Workbook Open(string Filename)
        {
            string full = Path.GetFullPath(Filename);
            var workbook = _app.Open.FirstOrDefault(w => w.FullName == full) ?? new Workbook(_app, new XLWorkbook(full), full);
            return _app.Activate(workbook);
        }

        public Workbook Add()
        {
            var xl = new XLWorkbook();
            xl.AddWorksheet("Sheet1");
            return _app.Activate(new Workbook(_app, xl, null));
        }
    }

    public class Workbook
    {
        internal readonly Application App;
        private readonly string _untitledName;
        internal readonly XLWorkbook X;
        internal readonly List<Worksheet> Sheets;
        internal Worksheet Active;

        internal Workbook(Application app, XLWorkbook xl, string fullName)
        {
            App = app;
            X = xl;
            FullName = fullName;
            if (fullName == null) _untitledName = app.NextBookName();
            Sheets = xl.Worksheets.Select(s => new Worksheet(this, s)).ToList();
            Active = Sheets.FirstOrDefault();
        }

        public string FullName { get; private set; }
        public string Name => FullName == null ? _untitledName : Path.GetFileName(FullName);
        public Sheets Worksheets => new Sheets(this);
        public Worksheet ActiveSheet => Active;

        /// <summary>Saves to its path; an untitled workbook goes to "&lt;Name&gt;.xlsx" in the current directory.</summary>
        public void Save()
        {
            FullName ??= Path.Combine(Directory.GetCurrentDirectory(), _untitledName + ".xlsx");
            X.SaveAs(FullName);
        }

        /// <summary>Takes the workbook out of Workbooks; what was not saved is dropped.</summary>
        public void Close(object SaveChanges = null)
        {
            // Only a SaveChanges of true saves; leaving it out closes without saving and without
            // the prompt Excel shows for unsaved changes.
            if (SaveChanges is true) Save();
            App.Open.Remove(this);
            if (App.ActiveWorkbook == this) App.ActiveWorkbook = App.Open.LastOrDefault();
        }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        internal Sheets(Workbook workbook) { _workbook = workbook; }
        public int Count => _workbook.Sheets.Count;
        public Worksheet this[int index] => _workbook.Sheets[index - 1];

        /// <summary>Adds a sheet named SheetN and makes it the active one.</summary>
        public Worksheet Add()
        {
            int n = Count + 1;
            while (_workbook.X.Worksheets.Contains("Sheet" + n)) n++;
            var sheet = new Worksheet(_workbook, _workbook.X.AddWorksheet("Sheet" + n));
            // The new sheet goes last in the tab order, while Excel's Sheets.Add with no arguments
            // puts it before the active sheet.
            _workbook.Sheets.Add(sheet);
            sheet.Activate();
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => _workbook.Sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly Workbook Book;
        internal readonly IXLWorksheet X;
        internal Worksheet(Workbook book, IXLWorksheet xl) { Book = book; X = xl; }

        /// <summary>Raised with the changed range whenever cell contents are set or cleared.</summary>
        public event DocEvents_ChangeEventHandler Change;
        internal void Changed(Range target) => Change?.Invoke(target);

        public string Name { get => X.Name; set => X.Name = value; }
        public Range Cells => new Range(this, X.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
        /// <summary>Range[Cell1, Cell2] on this sheet.</summary>
        public Range Range => Cells;
        /// <summary>From the first to the last used cell; A1 on an empty sheet.</summary>
        public Range UsedRange => new Range(this, X.RangeUsed() ?? X.Range("A1"));

        public void Activate()
        {
            Book.Active = this;
            Book.App.Activate(Book);
        }
    }

    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int? _count;
        internal readonly IXLRange X;
        internal Range(Worksheet sheet, IXLRange xl, int? count = null) { _sheet = sheet; X = xl; _count = count; }

        public int Row => X.RangeAddress.FirstAddress.RowNumber;
        public int Column => X.RangeAddress.FirstAddress.ColumnNumber;
        public int Count => _count ?? X.RowCount() * X.ColumnCount();
        public Range Rows => new Range(_sheet, X, X.RowCount());
        public Range Columns => new Range(_sheet, X, X.ColumnCount());

        /// <summary>[row, column] from 1 within this range; [Cell1, Cell2] (addresses or ranges) spans the two.</summary>
        public Range this[object cell1, object cell2] => cell1 is int row && cell2 is int column
            ? new Range(_sheet, X.Cell(row, column).AsRange())
            : new Range(_sheet, _sheet.X.Range(Corner(cell1, true), Corner(cell2, false)));

        private static string Corner(object cell, bool first) => cell is Range range
            ? (first ? range.X.FirstCell() : range.X.LastCell()).Address.ToString()
            : cell.ToString().Replace("$", "");

        public Range SpecialCells(XlCellType Type)
        {
            // Type is ignored: any value gives the lower-right cell of the used range, which is
            // what only xlCellTypeLastCell asks for.
            var used = _sheet.UsedRange.X;
            return new Range(_sheet, used.LastCell().AsRange());
        }

        public RangeAddress Address => new RangeAddress(X);

        /// <summary>Evaluated values as object[rows, cols] from 1: double, string, bool or null.</summary>
        public object Value2 => Grid(cell =>
        {
            var value = cell.Value;
            if (value.IsBlank) return null;
            if (value.IsBoolean) return value.GetBoolean();
            if (value.IsText) return value.GetText();
            if (value.IsUnifiedNumber) return value.GetUnifiedNumber();
            // Error values come back as their text here, where Excel's Value2 gives them as Int32
            // error codes.
            return value.ToString();
        });

        /// <summary>"=..." for a formula cell, the constant as text otherwise, as object[rows, cols] from 1.</summary>
        public object Formula => Grid(cell => cell.HasFormula ? "=" + cell.FormulaA1 : cell.Value.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// A one-cell range still yields a 1-by-1 array here, where Excel returns the bare value
        /// for a single cell.
        /// </summary>
        private Array Grid(Func<IXLCell, object> read)
        {
            int rows = X.RowCount(), cols = X.ColumnCount();
            var grid = Array.CreateInstance(typeof(object), new[] { rows, cols }, new[] { 1, 1 });
            for (int r = 1; r <= rows; r++)
                for (int c = 1; c <= cols; c++)
                    grid.SetValue(read(X.Cell(r, c)), r, c);
            return grid;
        }

        /// <summary>Takes object[,] as Excel does: numeric text becomes a number, text starting with "=" a formula.</summary>
        public object Value
        {
            set
            {
                // Only an object[,] is taken: a single value throws an InvalidCastException here,
                // where Excel writes it into every cell. Cells the array does not reach keep their
                // contents, where Excel fills them with #N/A.
                var values = (object[,])value;
                for (int r = 0; r < Math.Min(values.GetLength(0), X.RowCount()); r++)
                    for (int c = 0; c < Math.Min(values.GetLength(1), X.ColumnCount()); c++)
                    {
                        var cell = X.Cell(r + 1, c + 1);
                        object v = values[r, c];
                        if (v is string s && s.StartsWith("=")) cell.FormulaA1 = s.Substring(1);
                        else if (v is string t && double.TryParse(t, NumberStyles.Float, CultureInfo.CurrentCulture, out double d)) cell.Value = d;
                        else cell.Value = XLCellValue.FromObject(v, CultureInfo.CurrentCulture);
                    }
                _sheet.Changed(this);
            }
        }

        public void ClearContents()
        {
            X.Clear(XLClearOptions.Contents);
            _sheet.Changed(this);
        }

        public void ClearFormats() => X.Clear(XLClearOptions.AllFormats);

        public FormatConditions FormatConditions => new FormatConditions(this);
    }

    /// <summary>Address[RowAbsolute, ColumnAbsolute, ReferenceStyle], e.g. "$A$1:$C$3".</summary>
    public class RangeAddress
    {
        private readonly IXLRange _range;
        internal RangeAddress(IXLRange range) { _range = range; }
        public string this[object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle]
        {
            get
            {
                // ReferenceStyle is ignored: xlR1C1 still gives an A1-style address such as
                // "$A$1:$C$3".
                string Cell(IXLAddress a) => (ColumnAbsolute is false ? "" : "$") + a.ColumnLetter + (RowAbsolute is false ? "" : "$") + a.RowNumber;
                var first = _range.RangeAddress.FirstAddress;
                var last = _range.RangeAddress.LastAddress;
                return first.Equals(last) ? Cell(first) : Cell(first) + ":" + Cell(last);
            }
        }
    }

    /// <summary>The conditional formats over the cells of a range; [i] from 1.</summary>
    public class FormatConditions
    {
        private readonly Range _range;
        internal FormatConditions(Range range) { _range = range; }

        private IXLWorksheet Sheet => _range.X.Worksheet;
        private bool Covers(IXLConditionalFormat cf) => cf.Ranges.Any(r => r.Intersects(_range.X));
        private List<IXLConditionalFormat> All => Sheet.ConditionalFormats.Where(Covers).ToList();

        public int Count => All.Count;
        public FormatCondition this[int index] => new FormatCondition(All[index - 1]);

        public FormatCondition AddColorScale(int ColorScaleType)
        {
            var cf = _range.X.AddConditionalFormat();
            cf.ColorScale();
            for (int i = 1; i <= ColorScaleType; i++)
            {
                cf.ContentTypes[i] = i == 1 ? XLCFContentType.Minimum : i == ColorScaleType ? XLCFContentType.Maximum : XLCFContentType.Percentile;
                // Every point starts white, where Excel gives a new colour scale its default
                // colours.
                cf.Colors[i] = XLColor.White;
            }
            return new FormatCondition(cf);
        }

        public FormatCondition Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null)
        {
            var cf = _range.X.AddConditionalFormat();
            string value = Convert.ToString(Formula1, CultureInfo.InvariantCulture)?.TrimStart('=');
            if (Type == XlFormatConditionType.xlUniqueValues)
            {
                if (Operator is XlDupeUnique.xlDuplicate) cf.WhenIsDuplicate(); else cf.WhenIsUnique();
            }
            else switch ((XlFormatConditionOperator)Operator)
            {
                case XlFormatConditionOperator.xlGreater: cf.WhenGreaterThan(value); break;
                case XlFormatConditionOperator.xlGreaterEqual: cf.WhenEqualOrGreaterThan(value); break;
                case XlFormatConditionOperator.xlLess: cf.WhenLessThan(value); break;
                case XlFormatConditionOperator.xlLessEqual: cf.WhenEqualOrLessThan(value); break;
                case XlFormatConditionOperator.xlNotEqual: cf.WhenNotEquals(value); break;
                default: cf.WhenEquals(value); break;
            }
            return new FormatCondition(cf);
        }

        public void Delete()
        {
            Sheet.ConditionalFormats.Remove(Covers);
        }
    }

    public class FormatCondition
    {
        private readonly IXLConditionalFormat _cf;
        internal FormatCondition(IXLConditionalFormat cf) { _cf = cf; }
        public Interior Interior => new Interior(_cf);
        public ColorScaleCriteria ColorScaleCriteria => new ColorScaleCriteria(_cf);
    }

    public class ColorScaleCriteria
    {
        private readonly IXLConditionalFormat _cf;
        internal ColorScaleCriteria(IXLConditionalFormat cf) { _cf = cf; }
        public ColorScaleCriterion this[int index] => new ColorScaleCriterion(_cf, index);
    }

    public class ColorScaleCriterion
    {
        private readonly IXLConditionalFormat _cf;
        private readonly int _index;
        internal ColorScaleCriterion(IXLConditionalFormat cf, int index) { _cf = cf; _index = index; }

        public XlConditionValueTypes Type
        {
            set => _cf.ContentTypes[_index] = value switch
            {
                XlConditionValueTypes.xlConditionValueLowestValue => XLCFContentType.Minimum,
                XlConditionValueTypes.xlConditionValueHighestValue => XLCFContentType.Maximum,
                _ => XLCFContentType.Percentile,
            };
        }
        public object Value { set => _cf.Values[_index] = new XLFormula(Convert.ToString(value, CultureInfo.InvariantCulture)); }
        public FormatColor FormatColor => new FormatColor(c => _cf.Colors[_index] = c);
    }

    /// <summary>A colour slot taking a System.Drawing.Color.</summary>
    public class FormatColor
    {
        private readonly Action<XLColor> _set;
        internal FormatColor(Action<XLColor> set) { _set = set; }
        public object Color { set => _set(XLColor.FromColor((System.Drawing.Color)value)); }
    }

    public class Interior : FormatColor
    {
        internal Interior(IXLConditionalFormat cf) : base(c => cf.Style.Fill.BackgroundColor = c) { }
    }
}
