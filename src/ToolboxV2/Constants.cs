namespace CORE.Grasshopper.ToolboxV2
{
    public static class Constants
    {
        // The Grasshopper tab of the toolbox.
        public const string ProjectName = "CORE";

        // Formats that Rhino exports; the name is the file's extension.
        public enum Extensions : int
        {
            obj = 0,
            stl = 1,
            fbx = 2,
            dae = 3,
            ply = 4,
            igs = 5,
            stp = 6,
            sat = 7,
            dwg = 8,
            dxf = 9,
            ai = 10,
            pdf = 11,
            svg = 12,
        }
    }
}
