/*
 * Supplies each component icon as a new 24 by 24 bitmap with nothing drawn on it. The Blank getter
 * runs on every access, so no two icons share one Bitmap.
 */
using System.Drawing;

namespace CORE.Grasshopper.ToolboxV2.Properties
{
    // The components' icons: blank placeholders, the art is not in the repository.
    internal static class Resources
    {
        private static Bitmap Blank => new Bitmap(24, 24);

        internal static Bitmap LORVELOR_Excel_Settings_01 => Blank;
        internal static Bitmap LORVELOR_Excel_To_01 => Blank;
        internal static Bitmap LORVELOR_Excel_ToFast_01 => Blank;
        internal static Bitmap LORVELOR_Files_3DM_01 => Blank;
        internal static Bitmap LORVELOR_Files_DWG_01 => Blank;
        internal static Bitmap LORVELOR_Files_EXP_01 => Blank;
        internal static Bitmap TTT_Excel_Conditional_01 => Blank;
        internal static Bitmap TTT_Excel_ConditionalV_01 => Blank;
        internal static Bitmap TTT_Excel_From_01 => Blank;
    }
}
