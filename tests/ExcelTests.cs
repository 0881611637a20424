/*
 * Exercises the Excel components by running each through Host.Run on a workbook that NewBook saves
 * in the temp folder, then checking either the component's output text or the saved file, opened
 * again with ClosedXML. WriteTable and Read fix the input indices of the classic write and the
 * read components, so each test passes only what varies. Several tests chain components on one
 * book, a write and then a read or two writes in a row, so the order of steps inside a test
 * matters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using CORE.Grasshopper.ToolboxV2;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Attribute = CORE.Grasshopper.ToolboxV2.Attribute;
using static CORE.Toolbox.Tests.Host;

namespace CORE.Toolbox.Tests
{
    // Excel is one per process: these run one at a time.
    [Collection("Excel")]
    public class ExcelTests
    {
        /// <summary>
        /// Two rows, the second ending in a formula over the first row: read as values it gives
        /// 1+2=3, read as formulas it gives back the text.
        /// </summary>
        static readonly string[][] Table = { new[] { "1", "2" }, new[] { "3", "=A1+B1" } };

        /// <summary>
        /// Inputs: 0 path, 1 sheet, 2 rows as one branch per row, 4 settings text, 5 clear mode, 6
        /// set true. The address input 3 stays empty, and the tests that use this helper find the
        /// data starting at A1.
        /// </summary>
        static GH_ExcelWriteClassic WriteTable(string book, string[][] rows, string sheet = null, string settings = null, int clear = 0)
            => Run(new GH_ExcelWriteClassic(), (0, book), (1, sheet), (2, rows), (4, settings), (5, clear), (6, true));

        /// <summary>
        /// Inputs: 0 path, 2 range, 3 live, 4 settings, 5 set true, 6 formulas; a null path or
        /// range leaves that input empty.
        /// </summary>
        static GH_ExcelRead Read(string book, string range = null, bool formulas = false, bool live = false, string settings = null)
            => Run(new GH_ExcelRead(), (0, book), (2, range), (3, live), (4, settings), (5, true), (6, formulas));

        [Fact]
        public void SettingsJoinTheFourBooleans()
        {
            // Only inputs 0 and 3 are set and the other two come out false, so clearValues follows
            // input 0 and close follows input 3, in a fixed order of four key:value pairs.
            var settings = Run(new GH_ExcelSettings(), (0, true), (3, true));
            Assert.Equal("clearValues:true,clearFormatting:false,save:false,close:true", settings.Out());
        }

        [Fact]
        public void WriteClassicWritesTheTreeAtTheAddress()
        {
            string book = NewBook();
            // The 2x2 table starts at B2, so it ends at C3, and the output is that written range.
            // Cells starts at the first used cell, which is why it returns the table exactly as
            // given.
            var write = Run(new GH_ExcelWriteClassic(), (0, book), (2, Table), (3, "B2"), (6, true));

            Assert.Equal("B2:C3", write.Out());
            Assert.Equal(new[] { new[] { "1", "2" }, new[] { "3", "=A1+B1" } }, Cells(book));

            // One run per address; run n writes the n-th first index of the tree, whatever its number.
            var groups = new GH_ExcelWriteClassic();
            // Branches {0;0} and {2;0}: the second first index is 2, not 1, yet it still pairs
            // with the second address.
            groups.Params.Input[2].AddVolatileData(new GH_Path(0, 0), 0, "a");
            groups.Params.Input[2].AddVolatileData(new GH_Path(2, 0), 0, "b");
            // Two addresses give two runs and two one-cell ranges, joined by Out with a bar.
            Run(groups, (0, book), (3, new object[] { "D2", "E2" }), (6, true));
            Assert.Equal("D2:D2|E2:E2", groups.Out());
            // Row 0 of the used range is sheet row 2: B2 and C2 from the first write, then a at D2
            // and b at E2.
            Assert.Equal(new[] { "a", "b" }, Cells(book)[0][2..]);
        }

        [Fact]
        public void WriteAttributesWritesAHeaderOfKeysAndARowPerAttribute()
        {
            string book = NewBook();
            var wall = new Attribute();
            wall.SetUserString("Name", "Wall");
            var slab = new Attribute();
            slab.SetUserString("Name", "Slab");
            // Slab adds a key that Wall lacks, so the header takes the keys in the order they are
            // first met.
            slab.SetUserString("Layer", "A-FLOR");

            var write = Run(new GH_ExcelWrite(), (0, book), (2, new object[] { wall, slab }), (6, true));

            Assert.Equal("A1:C3", write.Out());
            // Wall has no Layer, so its cell in that column is empty rather than shifting Wall's
            // values left.
            Assert.Equal(new[] { new[] { "Name", "Layer" }, new[] { "Wall", "" }, new[] { "Slab", "A-FLOR" } }, Cells(book));
        }

        [Fact]
        public void ReadGivesARowPerBranchAsValuesOrFormulas()
        {
            string book = NewBook();
            // This leaves B2 holding the formula =A1+B1 over A1=1 and B1=2.
            WriteTable(book, Table);

            // Cells are listed row by row; as values B2 evaluates to 3, giving 1|2|3|3.
            Assert.Equal("1|2|3|3", Read(book, "A1:B2").Out());
            Assert.Equal("1|2|3|=A1+B1", Read(book, "A1:B2", formulas: true).Out());
            // With no range the read still returns one branch per row, indexed 1 and 2 like the
            // two used sheet rows.
            Assert.Equal(new[] { "{0;1}", "{0;2}" }, Read(book).Params.Output[0].VolatileData.Paths.Select(p => p.ToString()));
        }

        [Fact]
        public void ReadWarnsOfARangeWithoutColonAndNotesWhileStreamIsOff()
        {
            string book = NewBook(new object[] { 1, 2 });
            // A single address has no colon: the component warns and names the expected A1:B2
            // format.
            var read = Read(book, "A1");
            Assert.Contains("A1:B2 format", read.Message(GH_RuntimeMessageLevel.Warning));
            // Despite the warning it still returns the row's used cells, 1 and 2.
            Assert.Equal("1|2", read.Out());

            // With only the path given, the boolean inputs stay empty; the component leaves a note
            // asking for Set Stream and outputs nothing.
            var idle = Run(new GH_ExcelRead(), (0, book));
            Assert.Contains("Set Stream", idle.Message(GH_RuntimeMessageLevel.Blank));
            Assert.Equal("", idle.Out());
        }

        [Fact]
        public void ABadRangeIsAnErrorMessageNotACrash()
        {
            // ZZ has no row number, so the range can't be read; the failure is turned into an
            // error message on the component instead of an exception out of ComputeData.
            var read = Read(NewBook(new object[] { 1 }), "A1:ZZ");
            Assert.StartsWith("Excel read failed", read.Message(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void ALiveReadShowsALaterWriteToTheSameSheet()
        {
            string book = NewBook(new object[] { 1 });
            // A live read stays tied to the sheet it read.
            var read = Read(book, "A1:A1", live: true);
            Assert.Equal("1", read.Out());

            WriteTable(book, new[] { new[] { "5" } });

            // The same component, with no second Run, now gives 5 after the write.
            Assert.Equal("5", read.Out());
        }

        [Fact]
        public void WithoutAPathTheOpenWorkbookIsUsed()
        {
            string book = NewBook();
            WriteTable(book, new[] { new[] { "open" } });
            // A null path makes the read use the workbook the preceding write opened, so it sees
            // that write's A1.
            Assert.Equal("open", Read(null, "A1:A1").Out());
        }

        [Fact]
        public void ASheetIsTakenByIndexOrMadeByName()
        {
            string book = NewBook();
            // The number 3 is taken as a sheet position; the book gets sheets up to that position,
            // which is how four sheets result: Sheet1, two numbered ones and Data.
            WriteTable(book, new[] { new[] { "third" } }, sheet: "3");
            // Position 2 already exists from the step before, so this writes into it instead of
            // adding a sheet.
            WriteTable(book, new[] { new[] { "second" } }, sheet: "2");
            // A name that isn't a number makes a new sheet by that name.
            WriteTable(book, new[] { new[] { "named" } }, sheet: "Data");

            using var workbook = new XLWorkbook(book);
            Assert.Equal(4, workbook.Worksheets.Count);
            Assert.Equal("second", workbook.Worksheet(2).Cell("A1").GetText());
            Assert.Equal("third", workbook.Worksheet(3).Cell("A1").GetText());
            Assert.Equal("named", workbook.Worksheet("Data").Cell("A1").GetText());
        }

        [Theory]
        [InlineData(0, "9")]
        [InlineData(1, "9")]
        [InlineData(2, "")]
        public void ClearEmptiesNothingTheRangeOrTheSheetBeforeWriting(int clear, string outside)
        {
            // C2 holds a 9 outside the 1x2 write at A1:B1, so it shows how far the clear reaches.
            string book = NewBook(new object[] { 1, 1, 1 }, new object[] { 1, 1, 9 });
            // Clear 0 and 1 leave C2 as it was; clear 2 empties the whole sheet, so C2 reads
            // empty.
            WriteTable(book, new[] { new[] { "2", "2" } }, settings: "clearValues:true", clear: clear);

            using var workbook = new XLWorkbook(book);
            Assert.Equal("2", workbook.Worksheet(1).Cell("A1").Value.ToString());
            Assert.Equal(outside, workbook.Worksheet(1).Cell("C2").Value.ToString());
        }

        [Fact]
        public void CloseLetsGoOfTheWorkbookSoTheFileIsReadAgain()
        {
            string book = NewBook(new object[] { 1 });
            // This first read opens the workbook and keeps hold of it.
            Assert.Equal("1", Read(book, "A1:A1").Out());
            // The file on disk is changed to 2 while the component still holds its own copy.
            using (var workbook = new XLWorkbook(book)) { workbook.Worksheet(1).Cell("A1").Value = 2; workbook.Save(); }

            // With close:true the read still answers from the held copy, 1, and then releases it.
            Assert.Equal("1", Read(book, "A1:A1", settings: "close:true").Out());
            // With nothing held, the next read opens the file again and sees 2.
            Assert.Equal("2", Read(book, "A1:A1").Out());
        }

        static IXLConditionalFormat[] Formats(string book)
        {
            // The formats are read from the saved file, so only what the component saved is
            // counted.
            using var workbook = new XLWorkbook(book);
            return workbook.Worksheet(1).ConditionalFormats.ToArray();
        }

        [Theory]
        [InlineData(new string[0], "FFFFFFFF|FF6495ED")]
        [InlineData(new[] { "Red" }, "FFFFFFFF|FFFF0000")]
        [InlineData(new[] { "Red", "Yellow", "Green" }, "FFFF0000|FFFFFF00|FF008000")]
        public void ScaleColoursTheRangeWithWhiteAndCornflowerBlueByDefault(string[] colours, string expected)
        {
            string book = NewBook(new object[] { 1, 2 });
            // Colours go in by name; the empty list leaves the component to its defaults.
            var scale = Run(new GH_ExcelConScale(), (0, book), (2, "A1:B1"), (3, colours.Select(c => (object)Color.FromName(c)).ToArray()), (5, true));

            Assert.Equal("A1:B1", scale.Out());
            var format = Assert.Single(Formats(book));
            Assert.Equal(XLConditionalFormatType.ColorScale, format.ConditionalFormatType);
            // Colours come out as ARGB hex; one colour keeps white as the low end and becomes the
            // high end.
            Assert.Equal(expected, string.Join("|", format.Colors.Values));
            // With three colours the scale gets a middle stop, whose value is 50.
            if (colours.Length == 3) Assert.Equal("50", format.Values[2].Value);
        }

        [Fact]
        public void ClearFormattingReplacesTheRangesConditionsInsteadOfAddingOne()
        {
            string book = NewBook(new object[] { 1, 2 });
            // Each call adds one colour scale to the same range.
            void Scale(string settings) => Run(new GH_ExcelConScale(), (0, book), (2, "A1:B1"), (4, settings), (5, true));
            Scale(null);
            Scale(null);
            // Two runs without clearing leave two formats on A1:B1.
            Assert.Equal(2, Formats(book).Length);
            Scale("clearFormatting:true");
            // clearFormatting removes the range's existing conditions before adding, leaving one.
            Assert.Single(Formats(book));
        }

        [Theory]
        [InlineData(Excel.Conditions.GreaterEqual, XLConditionalFormatType.CellIs, XLCFOperator.EqualOrGreaterThan)]
        [InlineData(Excel.Conditions.NotEqual, XLConditionalFormatType.CellIs, XLCFOperator.NotEqual)]
        [InlineData(Excel.Conditions.Unique, XLConditionalFormatType.IsUnique, XLCFOperator.Equal)]
        public void ValueColoursTheCellsThatMeetTheCondition(Excel.Conditions condition, XLConditionalFormatType type, XLCFOperator op)
        {
            string book = NewBook(new object[] { 1, 2 });
            // The condition goes in as its enum's int, with 2 as the value to compare and red as
            // the fill.
            var value = Run(new GH_ExcelConValue(), (0, book), (2, "A1:B1"), (3, (int)condition), (4, "2"), (5, Color.Red), (7, true));

            Assert.Equal("A1:B1", value.Out());
            var format = Assert.Single(Formats(book));
            Assert.Equal(type, format.ConditionalFormatType);
            Assert.Equal(op, format.Operator);
            Assert.Equal(XLColor.Red, format.Style.Fill.BackgroundColor);
            // Unique takes no compare value, so only the CellIs cases are checked for it.
            if (type == XLConditionalFormatType.CellIs) Assert.Equal("2", format.Values[1].Value);
        }

        [Theory]
        [InlineData(0, "A1")]
        [InlineData(25, "Z1")]
        [InlineData(26, "AA1")]
        [InlineData(51, "AZ1")]
        public void CellAddressesGoBothWays(int column, string address)
        {
            // Columns are zero-based: 25 is Z, 26 rolls over to AA, and 51 = 26 + 25 gives AZ.
            Assert.Equal(address, Excel.GetCellAddress(column, 0));
            // The two flags put a $ before the column letters and before the row.
            Assert.Equal("$" + address.TrimEnd('1') + "$1", Excel.GetCellAddress(column, 0, true, true));
            // The reverse gives a one-based (column, row), so column 0 comes back as 1 and row 1
            // as 1.
            Assert.Equal((column + 1, 1), Excel.GetCellLocation("$" + address).ToValueTuple());
        }
    }
}
