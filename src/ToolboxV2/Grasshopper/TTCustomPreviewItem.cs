using Grasshopper.Kernel.Components;

namespace CORE.Grasshopper.ToolboxV2
{
    // A preview item drawn as wires at its own lineweight; absolute scales the lineweight with the viewport.
    public class TTCustomPreviewItem
    {
        public GH_CustomPreviewItem PreviewItem { get; }
        public double Lineweight { get; }
        public bool Absolute { get; }

        public TTCustomPreviewItem(GH_CustomPreviewItem item, double thickness, bool absolute)
        {
            PreviewItem = item;
            Lineweight = thickness;
            Absolute = absolute;
        }
    }
}
