using System.Drawing;
using Rhino.DocObjects;

namespace CORE.Grasshopper.ToolboxV2
{
    // A CORE attribute: Rhino object attributes (user strings) with a stroke and a fill.
    public class Attribute : ObjectAttributes
    {
        public Color StrokeColor { get; set; } = Color.Black;
        // -1 draws at the viewport's default curve thickness.
        public double StrokeWeight { get; set; } = -1;
        public Color FillColor { get; set; } = Color.White;

        public Material ToRhinoMaterial()
        {
            return new Material { DiffuseColor = FillColor };
        }
    }
}
