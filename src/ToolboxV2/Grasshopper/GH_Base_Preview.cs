/*
 * Abstract base for components that draw their own viewport previews and can bake them. During a
 * solve, subclasses add items through Set3dPreview, Set2dPreview or SetAttributeMaterial.
 * BeforeSolveInstance resets both item lists and the bounding box first, so that call must come
 * before any of these. 3d items are drawn with their own shader. 2d items carry a line weight and
 * an absolute flag that GetWireThickness turns into a pixel width. Both kinds are drawn in the
 * wire and mesh passes and pushed to the Rhino document when baked, but only 3d items are sent to
 * the render pipeline.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Color = System.Drawing.Color;

namespace CORE.Grasshopper.ToolboxV2
{
    public abstract class GH__Base_Preview : GH_CustomPreviewComponent
    {
        /// <summary>
        /// Both lists hold the items added during the current solve; _preview2dItems also carries
        /// per-item thickness data.
        /// </summary>
        protected List<GH_CustomPreviewItem> _preview3dItems;
        List<TTCustomPreviewItem> _preview2dItems;
        /// <summary>
        /// Grown by Union on each added item and exposed as ClippingBox.
        /// </summary>
        protected BoundingBox _boundingBox;
        public override BoundingBox ClippingBox => _boundingBox;
        /// <summary>
        /// True when at least one item of either kind has been collected; BakeGeometry checks this
        /// before pushing anything.
        /// </summary>
        public override bool IsBakeCapable => _preview3dItems.Count + _preview2dItems.Count > 0;
        public GH__Base_Preview() { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void BeforeSolveInstance()
        {
            _preview3dItems = new List<GH_CustomPreviewItem>();
            _preview2dItems = new List<TTCustomPreviewItem>();
            // Starts from BoundingBox.Empty so that the first Union yields exactly the first
            // item's box.
            _boundingBox = BoundingBox.Empty;
        }

        protected override void SolveInstance(IGH_DataAccess DA) { }
        /// <summary>
        /// A null goo returns false silently. Goo that is not IGH_PreviewData returns false with an
        /// error message. Otherwise the item's wire colour is taken from the shader's diffuse
        /// colour.
        /// </summary>
        public bool Set3dPreview(IGH_GeometricGoo goo, GH_Material shader)
        {
            if (goo == null)
                return false;

            if (!(goo is IGH_PreviewData))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, goo.TypeName + " does not support previews");
                return false;
            }

            var item = new GH_CustomPreviewItem
            {
                Geometry = goo as IGH_PreviewData,
                Material = shader,
                Shader = shader.Value,
                Colour = shader.Value.Diffuse
            };

            _preview3dItems.Add(item);
            // BoundingBox is a struct, so Union mutates it in place only because _boundingBox is a
            // field; the same call through a property would change a copy.
            _boundingBox.Union(goo.Boundingbox);
            return true;
        }

        /// <summary>
        /// The thickness and absolute flag are stored on the wrapper and read back in
        /// GetWireThickness as Lineweight and Absolute.
        /// </summary>
        public bool Set2dPreview(IGH_GeometricGoo goo, double thickness, bool absolute, GH_Material shader)
        {
            if (goo == null)
                return false;

            if (!(goo is IGH_PreviewData))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, goo.TypeName + " does not support previews");
                return false;
            }

            var item = new TTCustomPreviewItem(new GH_CustomPreviewItem
            {
                Geometry = (goo as IGH_PreviewData),
                Material = shader,
                Shader = shader.Value,
                Colour = shader.Value.Diffuse
            }, thickness, absolute);

            _preview2dItems.Add(item);
            _boundingBox.Union(goo.Boundingbox);
            return true;
        }


        /// <summary>
        /// Lines, curves, circles and arcs go to the 2d list, using the attribute's StrokeWeight as
        /// a non-absolute thickness and StrokeColor as the colour. Every other previewable goo goes
        /// to the 3d list with a material built from the attribute's render material. The method
        /// returns true once the null and preview checks pass.
        /// </summary>
        public bool SetAttributeMaterial(IGH_GeometricGoo goo, Attribute attribute)
        {
            if (goo == null)
                return false;

            if (!(goo is IGH_PreviewData))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, goo.TypeName + " does not support previews");
                return false;
            }


            bool isGeo3D = true;
            if (goo is GH_Line)
            {
                isGeo3D = false;
            }        
            else if (goo is GH_Curve)
            {
                isGeo3D = false;
            }
            else if (goo is GH_Circle)
            {
                isGeo3D = false;
            }
            else if (goo is GH_Arc)
            {
                isGeo3D = false;
            }

            var mat = new GH_Material(attribute.ToRhinoMaterial().RenderMaterial);


            if (isGeo3D)
            {               
                Set3dPreview(goo, mat);
            }
            else
            {           
                Set2dPreview(goo, attribute.StrokeWeight, false, new GH_Material(attribute.StrokeColor));
            }

            return true;
        }

        /// <summary>
        /// When Absolute is set, the world-to-screen scale at the geometry's centre is multiplied
        /// by the line weight, with a floor of 1. For example, a scale of 2 and a weight of 0.25
        /// gives 0.5, which becomes 1. Otherwise the weight is used as given, unless it is -1,
        /// which keeps the viewport's default curve thickness.
        /// </summary>
        double GetWireThickness(IGH_PreviewArgs args, TTCustomPreviewItem item)
        {
            double thickness = args.DefaultCurveThickness;

            //lineweight depends on zoom
            if (item.Absolute)
            {
                var vp = args.Viewport;
                Point3d center = item.PreviewItem.Geometry.ClippingBox.Center;

                vp.GetWorldToScreenScale(center, out double scale);
                thickness = scale * item.Lineweight;

                if (thickness < 1)
                    thickness = 1;
            }
            else
            {
                if (item.Lineweight != -1)
                    thickness = item.Lineweight;
            }

            return thickness;
        }
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // An empty or "*" filter draws in every viewport. Any other filter is matched against
            // the viewport name with VB Like wildcards and a binary, case-sensitive comparison.
            if (!string.IsNullOrEmpty(ViewportFilter)
                && ViewportFilter != "*"
                && !Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(args.Viewport.Name, ViewportFilter, Microsoft.VisualBasic.CompareMethod.Binary))
            {
                return;
            }

            if (Hidden)
                return;

            if (Locked)
                return;

            // Nothing is drawn in a display the document reports as a render-mesh pipeline
            // viewport.
            if (_preview3dItems != null && !args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                // When the component is selected, all 3d wires use the selected wire colour
                // instead of each item's colour.
                if (Attributes.Selected)
                {
                    var defaultArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, args.DefaultCurveThickness);
                    _preview3dItems.ForEach(item =>
                    {
                        // Mesh wires are drawn only when the global PreviewMeshEdges setting is
                        // on; all other geometry always gets wires.
                        if (!(item.Geometry is GH_Mesh) || CentralSettings.PreviewMeshEdges)
                            item.Geometry.DrawViewportWires(defaultArgs);
                    });
                }
                else
                {
                    _preview3dItems.ForEach(item =>
                    {
                        if (!(item.Geometry is GH_Mesh) || CentralSettings.PreviewMeshEdges)
                        {
                            var wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, item.Colour, args.DefaultCurveThickness);
                            item.Geometry.DrawViewportWires(wireArgs);
                        }
                    });
                }
            }

            if (_preview2dItems != null && !args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                _preview2dItems.ForEach(item =>
                {
                    // Each 2d item is drawn in its own try block, so an exception from one item is
                    // swallowed and the remaining items are still drawn.
                    try
                    {
                        var thickness = GetWireThickness(args, item);
                        Color color = Color.Black;

                        if (Attributes.Selected)
                            color = args.WireColour_Selected;
                        else
                            color = item.PreviewItem.Colour;


                        // The cast truncates the thickness, so 2.7 is drawn as 2.
                        var wireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, color, (int)thickness);
                        if (!(item.PreviewItem.Geometry is GH_Mesh) || CentralSettings.PreviewMeshEdges)
                        {
                            item.PreviewItem.Geometry.DrawViewportWires(wireArgs);
                        }
                    }
                    catch(System.Exception)
                    {
                    }
                });
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // The same viewport filter, Hidden, Locked and render-pipeline checks as in the wire
            // pass apply here.
            if (!string.IsNullOrEmpty(ViewportFilter)
                && ViewportFilter != "*"
                && !Microsoft.VisualBasic.CompilerServices.LikeOperator.LikeString(args.Viewport.Name, ViewportFilter, Microsoft.VisualBasic.CompareMethod.Binary))
            {
                return;
            }

            if (Hidden)
                return;

            if (Locked)
                return;

            if (_preview3dItems != null && !args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                if (Attributes.Selected)
                {
                    var defaultArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                    _preview3dItems.ForEach(item =>
                    {
                        // Shaded drawing runs for meshes, or for every item when PreviewMeshEdges
                        // is on.
                        if (item.Geometry is GH_Mesh || CentralSettings.PreviewMeshEdges)
                            item.Geometry.DrawViewportMeshes(defaultArgs);
                    });
                }
                else
                {
                    _preview3dItems.ForEach(item =>
                    {
                        if (item.Geometry is GH_Mesh || CentralSettings.PreviewMeshEdges)
                        {
                            // Unselected items use their own stored shader; selected ones use the
                            // viewport's selected material.
                            var previewArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, item.Shader, args.MeshingParameters);
                            item.Geometry.DrawViewportMeshes(previewArgs);
                        }
                    });
                }
            }

            if (_preview2dItems != null && !args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                if (Attributes.Selected)
                {
                    var defaultArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                    _preview2dItems.ForEach(item =>
                    {
                        if (item.PreviewItem.Geometry is GH_Mesh || CentralSettings.PreviewMeshEdges)
                            item.PreviewItem.Geometry.DrawViewportMeshes(defaultArgs);
                    });
                }
                else
                {
                    _preview2dItems.ForEach(item =>
                    {
                        if (item.PreviewItem.Geometry is GH_Mesh || CentralSettings.PreviewMeshEdges)
                        {
                            var previewArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, item.PreviewItem.Shader, args.MeshingParameters);
                            item.PreviewItem.Geometry.DrawViewportMeshes(previewArgs);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Null attributes are replaced with the document defaults once, and that object is reused
        /// for both lists. Items whose push returns Guid.Empty are left out of obj_ids.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (_preview3dItems != null && IsBakeCapable)
            {
                if (att == null)
                    att = doc.CreateDefaultAttributes();

                foreach (var item in _preview3dItems)
                {
                    var objId = item.PushToRhinoDocument(doc, att);
                    if (objId != Guid.Empty)
                    {
                        obj_ids.Add(objId);
                    }
                }
            }


            if (_preview2dItems != null && IsBakeCapable)
            {
                if (att == null)
                    att = doc.CreateDefaultAttributes();

                foreach (var item in _preview2dItems)
                {
                    var objId = item.PreviewItem.PushToRhinoDocument(doc, att);
                    if(objId != Guid.Empty)
                    {
                        obj_ids.Add(objId);
                    }                   
                }
            }
        }

        public override void ExpirePreview(bool redraw)
        {
            base.ExpirePreview(redraw);
            Hidden = redraw;
        }

        public override void AppendRenderGeometry(GH_RenderArgs args)
        {
            if (Hidden)
                return;

            if (Locked)
                return;

            // Iterates a copy of the 3d list, so additions to the field's list during the loop
            // cannot break enumeration; 2d items are never sent to the render pipeline.
            var items = _preview3dItems;
            if (items != null)
            {

                items = new List<GH_CustomPreviewItem>(items);
                if (items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        item.PushToRenderPipeline(args);
                    }
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("f3bd3dcc-fc27-493c-887f-1e1c9830467b");
    }
}
