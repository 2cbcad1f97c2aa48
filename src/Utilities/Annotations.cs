/*
 * Builds and edits Rhino dimension annotations and copies dimension styles between documents.
 * Display text comes from the dimension's own distance or angle formatting, in the active
 * document's model units, and a "<>" token in user text is swapped for that measured text, both
 * when a linear dimension is created and when text is overwritten later. Style lookups fall back
 * to the active document's current style, and style syncing settles name clashes by a strategy the
 * caller picks.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using static SelreTo.Types.GlobalModelReference;
using SelreTo.Types;

namespace SelreTo.Utilities
{
    internal static class Annotations
    {
       

        /// <summary>
        /// Copies the currently displayed measurement into the dimension's rich text; dimensions
        /// that already carry rich text, and types other than linear, angular and radial, are left
        /// unchanged.
        /// </summary>
        public static void InternalizeValue(Dimension dimension)
        {
            // Convert dimension’s text into its own rich text
            // if the text has been left empty originally, the dimension will retrieve the measurement depending on the preference

            // if there is already rich text, return
            if (!string.IsNullOrEmpty(dimension.RichText)) return;

            switch (dimension)
            {
                case LinearDimension linearDim:
                    // Linear and radial values are formatted in the active document's model unit
                    // system, so the stored text depends on which document is active when this
                    // runs.
                    linearDim.SetRichText(
                        linearDim.GetDistanceDisplayText(
                            RhinoDoc.ActiveDoc.ModelUnitSystem,
                            linearDim.DimensionStyle),
                        linearDim.DimensionStyle);  
                    break;

                case AngularDimension angularDim:
                    angularDim.SetRichText(
                        angularDim.GetAngleDisplayText(angularDim.DimensionStyle),
                        angularDim.DimensionStyle);
                    break;

                case RadialDimension radialDim:
                    radialDim.SetRichText(
                        radialDim.GetDistanceDisplayText(
                            RhinoDoc.ActiveDoc.ModelUnitSystem,
                            radialDim.DimensionStyle),
                        radialDim.DimensionStyle);
                    break;

                default:
                    // Not a valid dimension type
                    return;
            }
        }

        /// <summary>
        /// Text without "&lt;&gt;" replaces the dimension text as plain text. Otherwise every
        /// "&lt;&gt;" is replaced by the measured text and stored as rich text: "&lt;&gt; TYP" on a
        /// linear dimension showing 1200 becomes "1200 TYP".
        /// </summary>
        public static void SetOverwriteText(Dimension dimension, string overwriteText)
        {
            // If overwriteText has "<>", then that part get replaced with the displayed distance

            if(!overwriteText.Contains("<>"))
            {
                dimension.PlainText = overwriteText;
                return;
            }

            // if the overwrite text contains <>, then retrieve the default text and replace with overwriteText
            string autoValue = "";

            switch (dimension)
            {
                case LinearDimension linearDim:
                    autoValue=linearDim.GetDistanceDisplayText(
                            RhinoDoc.ActiveDoc.ModelUnitSystem,
                            linearDim.DimensionStyle);
                    
                    break;

                case AngularDimension angularDimension:
                    autoValue=angularDimension.GetAngleDisplayText(angularDimension.DimensionStyle);
               
                    break;

                case RadialDimension radialDim:
                    autoValue=radialDim.GetDistanceDisplayText(
                            RhinoDoc.ActiveDoc.ModelUnitSystem,
                            radialDim.DimensionStyle);
                    
                    break;
            }

            autoValue = overwriteText.Replace("<>", autoValue);

            dimension.SetRichText(autoValue, dimension.DimensionStyle);

        }

        /// <summary>
        /// Lays out a linear dimension from P1 to P2 on the given plane, with its dimension line
        /// offset units along the plane's Y axis. An invalid plane is replaced by one derived from
        /// the two points; a "&lt;&gt;" in overrideText is expanded as in SetOverwriteText.
        /// </summary>
        public static LinearDimension CreateLinearDimension(Plane plane, Point3d P1 ,Point3d P2, double offset, DimensionStyle dimStyle, string overrideText = "", bool internalize = false)
        {
            var pt0Proj = new Point3d();
            var pt1Proj = new Point3d();
            LinearDimension linearDimension;

            if (!plane.IsValid)
            {
                // Fallback plane: the X axis runs from P1 to P2 and the Y axis is V1 crossed with
                // the downward vector, so P1 to P2 along (1,0,0) gives Y = (0,1,0), a plane
                // aligned with world XY.
                Vector3d V1 = new Vector3d(P2.X - P1.X, P2.Y - P1.Y, P2.Z - P1.Z);
                Vector3d V2 = new Vector3d(0, 0, -1);
                Vector3d V3 = new Vector3d();
                V3 = Vector3d.CrossProduct(V1, V2);
                plane = new Plane(P1, V1, V3);
            }

            // plane is not correctly offset
            plane.Origin = P1;

            // With the origin at P1, P1 maps to (0,0); the Point2d conversion drops local Z.
            // Example: P1 (0,0,0), P2 (5,0,0), offset 2 on world XY gives points (0,0) and (5,0)
            // with the line at y = 2.
            plane.RemapToPlaneSpace(P1, out pt0Proj);
            plane.RemapToPlaneSpace(P2, out pt1Proj);

            linearDimension = new LinearDimension(plane, new Point2d(pt0Proj), new Point2d(pt1Proj), new Point2d(0, offset));

            // set dimstyle - use default if none are provided

            linearDimension.ParentDimensionStyle = dimStyle.IsValid ? dimStyle : RhinoDoc.ActiveDoc.DimStyles.Current;
            
            if (!string.IsNullOrEmpty(overrideText))
            {
                // if override text contains <>, then get the default text, and replace that path with the override text
                if(overrideText.Contains("<>"))
                {
                    string autoValue = linearDimension.GetDistanceDisplayText(RhinoDoc.ActiveDoc.ModelUnitSystem, linearDimension.DimensionStyle);
                    autoValue = overrideText.Replace("<>", autoValue);

                    linearDimension.SetRichText(autoValue, linearDimension.DimensionStyle);
                }

                else
                {
                    linearDimension.SetRichText(overrideText, dimStyle);
                }

            }

            // if internalize is true, always internalize regardless of the override text

            if (internalize)
            {
                

                // Runs after any override, so text already set by an override is kept, because
                // InternalizeValue returns early on existing rich text.
                InternalizeValue(linearDimension);
            }

            return linearDimension;
        }

        /// <summary>
        /// Finds a style by name and falls back to the active document's current style when the
        /// name isn't found or the style is invalid; with an empty name the freshly constructed
        /// style is kept unless it reports invalid.
        /// </summary>
        public static DimensionStyle GetDimensionStyle(string dimStyleName)
        {
            var style = new DimensionStyle();

            if(!string.IsNullOrEmpty(dimStyleName))
            {
                style = RhinoDoc.ActiveDoc.DimStyles.FindName(dimStyleName);
            }

            if(style is null || !style.IsValid)
            {
                style = RhinoDoc.ActiveDoc.DimStyles.Current;
            }

            return style;
        }

        /// <summary>
        /// Returns an arc of radius offset centred on OR, through the bisector point; large flips
        /// the bisector to take the longer way round. Example: OR at the origin, P1 (2,0,0), P2
        /// (0,3,0), offset 1 give ends (1,0,0) and (0,1,0) and mid point (0.707,0.707,0), or
        /// (-0.707,-0.707,0) when large.
        /// </summary>
        internal static Arc GetArcFromCenterAnd2Pts(Point3d OR, Point3d P1, Point3d P2, double offset, bool large)
        {
            Point3d pt = new Point3d();
            Vector3d v1 = P1 - OR;
            Vector3d v2 = P2 - OR;
            v1.Unitize();
            v2.Unitize();

            v1 *= offset;
            v2 *= offset;
            P1 = OR + v1;
            P2 = OR + v2;

            Vector3d v = ((P1 + P2) / 2) - OR;
            v.Unitize();
            v *= offset;

            if (large)
            {
                v = -v;
            }

            pt = OR + v;
            return new Arc(P1, pt, P2);
        }

        /// <summary>
        /// Returns the destination document's style entry. A null style throws; a new name is added
        /// as a duplicate; otherwise the strategy throws, overwrites the existing style in place,
        /// reuses it, or adds a copy under an unused derived name.
        /// </summary>
        internal static DimensionStyle SyncDimensionStyle(DimensionStyle incomingStyle, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
        {
            if (incomingStyle is null)
                throw new ArgumentException($"Could not find DimStyle in the source file.");

            // Load selreTo Model information if not already
            GetOrLoadSelreToModel(destinationDoc);

            var existingStyle = destinationDoc.DimStyles.FindName(incomingStyle.Name);

            // First check if there is an existing style in the destination Doc

            if (existingStyle is null)
            {
                // Sync style to the destination doc directly

                var returnVal = destinationDoc.DimStyles.Add(incomingStyle.Duplicate());

                // Add returns a table index; looking it up returns the style as stored in the
                // document.
                existingStyle = destinationDoc.DimStyles.FindIndex(returnVal);

                return existingStyle;
            }

            // If there's an existing style in the destination doc with the same name, use the duplicateNameHandling strategy to decide what to do
            switch (duplicateNameHandling)
            {
                case ResolveDuplicateNameMethod.ThrowError:
                    throw new AccessViolationException($"DimStyle '{incomingStyle.Name}' already exists.");

                case ResolveDuplicateNameMethod.Overwrite:
                    destinationDoc.DimStyles.Modify(incomingStyle, existingStyle.Id);
                    return existingStyle;

                case ResolveDuplicateNameMethod.UseExisting:
                    return existingStyle;
                case ResolveDuplicateNameMethod.AddSuffix:

                    string unusedName = destinationDoc.DimStyles.GetUnusedStyleName(incomingStyle.Name);

                    var styleIndex = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(unusedName));
                    existingStyle = destinationDoc.DimStyles.FindIndex(styleIndex);
                    return existingStyle;
                    
                default:


                    // Any enum value outside the four handled cases throws.
                    throw new ArgumentOutOfRangeException(nameof(duplicateNameHandling), duplicateNameHandling, null);
            }


        }
    }
}
