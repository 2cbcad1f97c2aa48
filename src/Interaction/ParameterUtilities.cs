/*
 * Creates and positions the description parameters that CanvasComponentManager inserts. AddParam
 * makes a hidden description at a parameter's bounds edge, and AlignParams or PlaceFloatingParams
 * then move new parameters horizontally only, keeping their Y. FindParameterNickName picks a name
 * from an existing description on the wires, or else from the parameter itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Components.Params;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace SelreTo.Interaction
{
    internal static class ParameterUtilities
    {
        /// <summary>
        /// Moves each added parameter along X by an amount built from its own bounds, the widest
        /// added parameter's bounds, offset and the component's edge distance from its pivot.
        /// </summary>
        internal static void AlignParams(
            IGH_Component component,
            List<IGH_Param> addedParms,
            bool left,
            float offset = 100,
            GH_UndoRecord undoRecord = null
            )
        {
            if (addedParms.Count == 0) return;

            var keys = new float[addedParms.Count];
            var values = addedParms.ToArray();
            var cnt = 0;
            foreach (var param in addedParms)
            {
                keys[cnt] = param.Attributes.Bounds.Width;
                cnt++;
            }
            // Sorting the widths with the parameters as items leaves the widest parameter last in
            // values, while addedParms keeps its order.
            Array.Sort(keys, values);

            var widest = values[values.Length - 1];
            var valPivot = widest.Attributes.Pivot;
            var valBounds = widest.Attributes.Bounds;
            var bounds = component.Attributes.Bounds;
            var componentPivot = component.Attributes.Pivot;

            // These are distances from the component pivot to its bound edges, not canvas
            // positions.
            float leftEdge = bounds.Left - componentPivot.X;
            float rightEdge = bounds.Right - componentPivot.X;

            foreach (var param in addedParms)
            {
                var pivot = param.Attributes.Pivot;
                RectangleF paramBounds = param.Attributes.Bounds;
                float newPivotX = 0f;
                if (left)
                {
                    // Example: pivot X 100, own right 130, widest right 150, widest pivot X 110,
                    // offset 40, leftEdge -10: 100+20=120, minus 40 is 80, minus 40 is 40, minus
                    // 10 is 30.
                    newPivotX = pivot.X - (paramBounds.Right - valBounds.Right);
                    newPivotX -= (valBounds.Right - valPivot.X);
                    newPivotX -= offset;
                    newPivotX += leftEdge;
                }
                else
                {
                    newPivotX = pivot.X - (paramBounds.Left - valBounds.Left);
                    newPivotX -= (valBounds.Left - valPivot.X);
                    newPivotX += offset;
                    newPivotX += rightEdge;
                }

                var newPivot = new PointF(newPivotX, pivot.Y);

                // A pivot action is recorded only when a record is passed; the calls in
                // CanvasComponentManager pass none.
                if (undoRecord != null)
                {
                    var undoAction = new GH_PivotAction(param);
                    undoRecord.AddAction(undoAction);
                }
                param.Attributes.Pivot = newPivot;

                // The layout is recomputed so the bounds follow the new pivot.
                param.Attributes.ExpireLayout();
                param.Attributes.PerformLayout();
            }
        }

        /// <summary>
        /// Shifts every pivot by offset without any undo action, then refreshes the layout and
        /// marks each parameter for recomputation.
        /// </summary>
        internal static void PlaceFloatingParams(List<IGH_Param> addedParms, float offset = 100)
        {
            foreach (var p in addedParms)
            {
                var pivot = p.Attributes.Pivot;

                var newPivot = new PointF(pivot.X + offset, pivot.Y);
                p.Attributes.Pivot = newPivot;
                
                p.Attributes.ExpireLayout();
                p.Attributes.PerformLayout();
                p.ExpireSolution(false);
            }
        }

        /// <summary>
        /// Returns a new list holding the same items, so later changes to the source list do not
        /// affect it.
        /// </summary>
        internal static List<T> CopyList<T>(List<T> sourceList)
        {
            return sourceList.ToList();
        }

        /// <summary>
        /// Order: the parameter's own nickname if it is a description by TypeName, then the first
        /// description among its sources (input) or recipients (output), then Name if non-empty,
        /// else NickName.
        /// </summary>
        internal static string FindParameterNickName(IGH_Param param, bool input)
        {
            var nick = string.Empty;

            if (param.TypeName.Equals("selreToDataDescription"))
                return param.NickName;
            else
            {
                if (input)
                {
                    foreach (var option in param.Sources)
                    {
                        if (option.TypeName.Equals("selreToDataDescription"))
                            return option.NickName;
                    }
                }

                if (!input)
                {
                    foreach (var option in param.Recipients)
                    {
                        if (option.TypeName.Equals("selreToDataDescription"))
                            return option.NickName;
                    }
                }

                if (param.Name != "")
                    return param.Name;
                return param.NickName;
            }
        }

        /// <summary>
        /// A default newPivot of (0, 0) is empty, so the description is placed at the source's left
        /// or right bounds edge, at the source pivot's height.
        /// </summary>
        internal static IGH_Param AddParam(
            IGH_Param sourceParam,
            bool left,
            PointF newPivot = default,
            GH_UndoRecord undoRecord = null
            )
        {
            var pivot = sourceParam.Attributes.Pivot;

            float edge = 0;

            if (left)
                edge = sourceParam.Attributes.Bounds.Left;
            else
                edge = sourceParam.Attributes.Bounds.Right;

            if (newPivot.IsEmpty)
                newPivot = new PointF(edge, pivot.Y);

            var description = new Param_DataDesc { Hidden = true };

            if (undoRecord != null)
            {
                var undoAction = new GH_AddObjectAction(description);
                undoRecord.AddAction(undoAction);
            }
            // The description goes into the active canvas's document at index ObjectCount + 1; its
            // pivot is set afterwards.
            Instances.ActiveCanvas.Document.AddObject(description, false, Instances.ActiveCanvas.Document.ObjectCount + 1);
            description.Attributes.Pivot = newPivot;

            return description;
        }

        /// <summary>
        /// Lays out, expires and selects an inserted parameter; left does not affect the result.
        /// </summary>
        internal static void AddedParamAdmin(IGH_Param insertedParam, bool left)
        {
            insertedParam.Attributes.ExpireLayout();
            insertedParam.Attributes.PerformLayout();
            insertedParam.ExpireSolution(false);
            insertedParam.Attributes.Selected = true;
        }
    }
}
