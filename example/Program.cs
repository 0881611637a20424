// The example host: does Grasshopper's part and no more. It loads the plug-in's components, then runs a small
// definition through them in the folder given as its argument.
using System;
using System.IO;
using System.Linq;
using CORE.Grasshopper.ToolboxV2;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

// Creates one of every public, non-abstract GH_Component subclass in the plug-in's assembly
// through its parameterless constructor, which registers the component's inputs and outputs; a
// matching type without such a constructor makes CreateInstance throw. Sorting by subcategory,
// then name, keeps the listing in a stable order.
var components = typeof(Excel).Assembly.GetTypes()
    .Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
    .Select(t => (GH_Component)Activator.CreateInstance(t))
    .OrderBy(c => c.SubCategory).ThenBy(c => c.Name).ToList();
foreach (var c in components)
    Console.WriteLine($"{c.Category} > {c.SubCategory} > {c.Name} ({c.NickName}) [{c.Exposure}] in: {string.Join(", ", c.Params.Input.Select(p => p.NickName))}");

// The path is made absolute before it becomes the working directory; a relative "out" resolved
// afterwards would point at out/out.
string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "out");
Directory.CreateDirectory(folder);
Directory.SetCurrentDirectory(folder);
Console.WriteLine($"\nRunning the definition in {folder}");

// Fills an input at {0} with the values given, as Grasshopper hands data to a component.
void Set(GH_Component component, int input, params object[] values)
{
    // Each value takes its own index on branch {0}, so three values fill items 0, 1 and 2; index 0
    // overwrites a default registered at the same place.
    for (int i = 0; i < values.Length; i++) component.Params.Input[input].AddVolatileData(new GH_Path(0), i, values[i]);
}
T Run<T>(T component, string label) where T : GH_Component
{
    // ComputeData clears the earlier outputs and messages first, so each printout shows only this
    // run.
    component.ComputeData();
    Console.WriteLine($"{component.NickName} {label}");
    foreach (var output in component.Params.Output)
        foreach (var path in output.VolatileData.Paths)
            Console.WriteLine($"  {output.NickName} {path}: {string.Join(" | ", output.VolatileData.get_Branch(path).Cast<object>())}");
    foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
        foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"  {level}: {message}");
    return component;
}

var settingsComponent = new GH_ExcelSettings();
Set(settingsComponent, 2, true);
// The settings component's first non-null output item, as text, becomes the settings input of
// every later component; First throws if that output is empty.
string settings = Run(settingsComponent, "").Params.Output[0].VolatileData.AllData(true).First().ToString();

var table = new GH_ExcelWriteClassic();
string[][] rows = { new[] { "1", "2", "3" }, new[] { "4", "5", "6" }, new[] { "7", "8", "=SUM(A1:C2)" } };
for (int r = 0; r < rows.Length; r++)
    for (int c = 0; c < rows[r].Length; c++) table.Params.Input[2].AddVolatileData(new GH_Path(0, r), c, rows[r][c]);
Set(table, 4, settings);
Set(table, 6, true);
Run(table, "into the open workbook");

// The reads, the conditional formats and the attribute write all expect the workbook under this
// name in the working folder.
string book = Path.Combine(folder, "Book1.xlsx");
// The same range is read twice, first with input 6 false and then true, so the two printouts can
// be compared cell by cell.
foreach (bool formulas in new[] { false, true })
{
    var read = new GH_ExcelRead();
    Set(read, 0, book);
    Set(read, 2, "A1:C3");
    Set(read, 5, true);
    Set(read, 6, formulas);
    Run(read, formulas ? "formulas" : "values");
}

var scale = new GH_ExcelConScale();
Set(scale, 0, book);
Set(scale, 2, "A1:C3");
Set(scale, 4, settings);
Set(scale, 5, true);
Run(scale, "");

var value = new GH_ExcelConValue();
Set(value, 0, book);
Set(value, 2, "A1:C3");
// The condition is passed as its integer value, because the component's input takes an integer.
Set(value, 3, (int)Excel.Conditions.Greater);
Set(value, 4, "4");
Set(value, 6, settings);
Set(value, 7, true);
Run(value, "");

// CORE attributes, as the CORE attribute component makes them.
var attributes = new[] { ("Wall", "A-WALL", "0.25"), ("Slab", "A-FLOR", "0.3"), ("Roof", "A-ROOF", "0.2") }.Select(a =>
{
    var attribute = new CORE.Grasshopper.ToolboxV2.Attribute { StrokeColor = System.Drawing.Color.DarkRed, StrokeWeight = 2, FillColor = System.Drawing.Color.LightGray };
    attribute.SetUserString("Name", a.Item1);
    attribute.SetUserString("Layer", a.Item2);
    attribute.SetUserString("Thickness", a.Item3);
    return attribute;
}).ToArray();

var attributeTable = new GH_ExcelWrite();
Set(attributeTable, 0, book);
Set(attributeTable, 1, "Attributes");
Set(attributeTable, 2, attributes);
Set(attributeTable, 4, settings);
Set(attributeTable, 6, true);
Run(attributeTable, "to the Attributes sheet");

var mesh = new Mesh();
mesh.Vertices.AddRange(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 1) });
object[] geometry =
{
    new GH_Line(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0))),
    new GH_Circle(new Circle(new Plane(new Point3d(5, 5, 0)), 2)),
    new GH_Mesh(mesh),
};
// The exporters take different numbers of inputs, so the run toggle is found as the last input
// rather than at a fixed index.
foreach (GH_Component export in new GH_Component[] { new GH_Export3dm(), new GH_ExportCad(), new GH_ExportFile() })
{
    Set(export, 0, geometry);
    Set(export, 1, attributes);
    Set(export, 2, folder);
    Set(export, 3, "export");
    Set(export, export.Params.Input.Count - 1, true);
    Run(export, "");
}
