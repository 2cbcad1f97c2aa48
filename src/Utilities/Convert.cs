/*
 * Converts Rhino document objects into Grasshopper geometric goo and SelreTo attribute objects.
 * RhinoObjectToGeoGoo picks a wrapper by object type and routes annotations through
 * RhinoAnnotationToGeoGoo, which rebuilds them against dimension styles of the active document.
 * Objects from the active document keep a ReferenceID so the Attributes helpers can find them
 * later. Objects from another document carry a SelreToData snapshot instead.
 * GeometricGooToSelreToAttObjects and AttGeoCast convert goo that is already in Grasshopper.
 */
using SelreTo.Types;
using SelreTo.Types.Blocks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
namespace SelreTo.Utilities
{
    static class Convert
    {
        /// <summary>
        /// Returns null when a block fails to load, when an annotation object is not an
        /// AnnotationObjectBase, or when the generic conversion yields null.
        /// </summary>
        public static IGH_GeometricGoo RhinoObjectToGeoGoo(RhinoObject rhinoObject, RhinoDoc sourceRhinoDoc)
        {
            IGH_GeometricGoo gooGeo;
            switch (rhinoObject.ObjectType)
            {
                case ObjectType.InstanceReference:
                    try
                    {
                        gooGeo = new SelreToBlock(rhinoObject.Id, sourceRhinoDoc); 
                        break;
                    }
                    catch (Exception ex )
                    {
                        // A block that cannot be built is reported on the Rhino command line and
                        // skipped, so the exception does not propagate.
                        var instanceObject = rhinoObject as InstanceObject;
                        RhinoApp.WriteLine($"selreTo: Failed to load block '{instanceObject.InstanceDefinition.Name}' - {ex.Message}");
                        return null;
                    }
                
                case ObjectType.Annotation:
                    gooGeo = RhinoAnnotationToGeoGoo(rhinoObject as AnnotationObjectBase, sourceRhinoDoc);
                    break;
                case ObjectType.Hatch:
                    // Hatches, text dots and clipping planes get the generic SelreTo wrapper,
                    // built from the Rhino object.
                    gooGeo = new SelreToGeometricGoo<Hatch>(rhinoObject);
                    break;
                case ObjectType.TextDot:
                    gooGeo = new SelreToGeometricGoo<TextDot>(rhinoObject);
                    break;
                case ObjectType.ClipPlane:
                    gooGeo = new SelreToGeometricGoo<ClippingPlaneSurface>(rhinoObject);
                    break;
                default:
                    gooGeo = GH_Convert.ObjRefToGeometry(new ObjRef(sourceRhinoDoc, rhinoObject.Id));
                    break;
            }

            if (gooGeo == null) { return gooGeo; }
            // Documents are compared by RuntimeSerialNumber. The ID lookups in Attributes search
            // only the active document, so for geometry from another document the attributes are
            // captured now in a SelreToData and wrapped together with the goo.
            if (sourceRhinoDoc.RuntimeSerialNumber != RhinoDoc.ActiveDoc.RuntimeSerialNumber)
            {
                var eleData = new SelreToData(rhinoObject, sourceRhinoDoc);
                gooGeo = new SelreToAttributedGeometry(gooGeo, eleData);
            }
            else
            {
                // Within the active document a ReferenceID is enough, because GetAttributes,
                // GetUserString and GetFullLayerPath resolve it there.
                gooGeo.ReferenceID = rhinoObject.Id;
            }
            return gooGeo;
        }

        /// <summary>
        /// Rebuilds an annotation so that it uses a dimension style of the active document, keeping
        /// the source object's Id on the returned goo. Null input gives null.
        /// </summary>
        private static IGH_GeometricGoo RhinoAnnotationToGeoGoo(AnnotationObjectBase annoObject, RhinoDoc sourceDoc)
        {
            if (annoObject == null)
            {
                return null;
            }
            var rhAnno = annoObject.AnnotationGeometry;
            var objectDimStyle = rhAnno.ParentDimensionStyle;

            // Check if exists in active doc already. If not create it.
            var activeDimStyle =
                RhinoDoc.ActiveDoc.DimStyles.FindName(objectDimStyle.Name)
                ?? RhinoDoc.ActiveDoc.DimStyles.FindName(objectDimStyle.Name + " (Block)");

            // When neither the style name nor 'name (Block)' exists, a copy with the ' (Block)'
            // suffix and a new Id is added. Later annotations from the same source style then find
            // it on the second lookup.
            if (activeDimStyle == null)
            {
                var i = RhinoDoc.ActiveDoc.DimStyles.Add(objectDimStyle.Duplicate
                    (objectDimStyle.Name + " (Block)", Guid.NewGuid(), Guid.Empty), false);
                activeDimStyle = RhinoDoc.ActiveDoc.DimStyles.FindIndex(i);
            }

            // Makes a child of the dimstyle with overrides.
            var dimChild = new DimensionStyle();
            // The child style takes the active style as its parent and, after ClearId, has no Id
            // of its own. CopyFrom copies the annotation's style as computed against that parent,
            // so the source's overrides survive as an override style.
            dimChild.ParentId = activeDimStyle.Id;
            dimChild.ClearId();
            dimChild.CopyFrom(rhAnno.GetDimensionStyle(activeDimStyle));

            var textEntity = rhAnno as TextEntity;
            switch (rhAnno)
            {

                // Text entities, leaders and angular dimensions are created anew against the
                // active style, then given the override child and the source's rich text.
                case TextEntity _:
                    var tGeo = TextEntity.Create(textEntity.PlainText, textEntity.Plane, activeDimStyle,
                        textEntity.TextIsWrapped, textEntity.FormatWidth, textEntity.TextRotationRadians);
                    tGeo.SetOverrideDimStyle(dimChild);
                    tGeo.SetRichText(rhAnno.RichText, activeDimStyle);
                    return new SelreToGeometricGoo<TextEntity>(tGeo, annoObject.Id);
                case Leader leader:
                    var lGeo = Leader.Create(leader.PlainText, leader.Plane, activeDimStyle, leader.Points3D);
                    lGeo.SetOverrideDimStyle(dimChild);
                    lGeo.SetRichText(rhAnno.RichText, activeDimStyle);
                    return new SelreToGeometricGoo<Leader>(lGeo, annoObject.Id);
                case AngularDimension angD:
                    // Seven points are read. Create takes the second to sixth, and
                    // AdjustFromPoints uses the plane with the first, second, third and sixth.
                    angD.Get3dPoints(out var pt1, out var pt2, out var pt3, out var pt4, out var pt5, out var pt6, out var pt7);
                    var aGeo = AngularDimension.Create(activeDimStyle.Id,
                        angD.Plane, pt2, pt3, pt4, pt5, pt6);
                    aGeo.AdjustFromPoints(angD.Plane, pt1, pt2, pt3, pt6);
                    aGeo.SetOverrideDimStyle(dimChild);
                    aGeo.SetRichText(angD.RichText, activeDimStyle);
                    return new SelreToGeometricGoo<AngularDimension>(aGeo, annoObject.Id);
                case LinearDimension linD:
                    // Linear and radial dimensions are not rebuilt: the source geometry object
                    // itself gets the active style as parent and is then wrapped.
                    linD.ParentDimensionStyle = activeDimStyle;
                    return new SelreToGeometricGoo<LinearDimension>(linD, annoObject.Id);
                
                case RadialDimension radD:
                    radD.ParentDimensionStyle = activeDimStyle;
                    return new SelreToGeometricGoo<RadialDimension>(radD, annoObject.Id);

                // Generic fallback
                default:
                    // Other annotation kinds are wrapped unchanged, without the active style or
                    // the override child.
                    return new SelreToGeometricGoo<AnnotationBase>(rhAnno, annoObject.Id);
            }
        }

        public static SelreToGhost RhinoObjectToSelreToGhost(Rhino.DocObjects.RhinoObject rhinoObject, RhinoDoc rhinoDoc)
        {
            return new SelreToGhost(rhinoObject, rhinoDoc);
        }

        /// <summary>
        /// The result is parallel to the input. SelreTo goo is kept, referenced goo becomes a
        /// SelreToGhost of the active-document object, and any other goo gives a null entry so that
        /// positions still line up.
        /// </summary>
        public static List<ISelreToAttObject> GeometricGooToSelreToAttObjects(List<IGH_GeometricGoo> geometricGoos)
        {
            List<ISelreToAttObject> selreToGooGeos = new List<ISelreToAttObject>();
            foreach (IGH_GeometricGoo goo in geometricGoos)
            {
                if (goo is ISelreToAttObject)
                {
                    selreToGooGeos.Add(goo as ISelreToAttObject);
                    continue;
                }
                if (goo.IsReferencedGeometry)
                {
                    selreToGooGeos.Add(new SelreToGhost(goo.ReferenceID, RhinoDoc.ActiveDoc));
                    continue;
                }
                selreToGooGeos.Add(null);
            }
            return selreToGooGeos;
        }
        
        /// <summary>
        /// Method for generic conversion from data to selreTo's supported types
        /// </summary>
        public static bool AttGeoCast<T>(object data, ref T target)
        {
            // Only goo target types are handled. For any other T the cast returns false and target
            // is left as it was.
            if (typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T)))
            {
                // Pattern matching on target needs a non-null target instance, so a null target of a
                // concrete goo type starts as a new one.
                if (target == null && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null) target = Activator.CreateInstance<T>();
                switch (target)
                {
                    // Each known Grasshopper goo type is filled by its GH_Convert routine with
                    // GH_Conversion.Both, which allows primary and secondary conversions. The
                    // routine works on a typed local, which is then stored back into target
                    // through object.
                    case GH_Surface ghSurface:
                        GH_Convert.ToGHSurface(data, GH_Conversion.Both, ref ghSurface);
                        target = (T)(object)ghSurface;
                        return true;
                    case GH_Brep ghBrep:
                        GH_Convert.ToGHBrep(data, GH_Conversion.Both, ref ghBrep);
                        target = (T)(object)ghBrep;
                        return true;
                    case GH_Circle ghCircle:
                        GH_Convert.ToGHCircle(data, GH_Conversion.Both, ref ghCircle);
                        target = (T)(object)ghCircle;
                        return true;
                    case GH_Arc ghArc:
                        GH_Convert.ToGHArc(data, GH_Conversion.Both, ref ghArc);
                        target = (T)(object)ghArc;
                        return true;
                    case GH_Box ghBox:
                        GH_Convert.ToGHBox(data, GH_Conversion.Both, ref ghBox);
                        target = (T)(object)ghBox;
                        return true;
                    case GH_Guid ghGuid:
                        GH_Convert.ToGHGuid(data, GH_Conversion.Both, ref ghGuid);
                        target = (T)(object)ghGuid;
                        return true;
                    case GH_Line ghLine:
                        GH_Convert.ToGHLine(data, GH_Conversion.Both, ref ghLine);
                        target = (T)(object)ghLine;
                        return true;
                    case GH_Mesh ghMesh:
                        GH_Convert.ToGHMesh(data, GH_Conversion.Both, ref ghMesh);
                        target = (T)(object)ghMesh;
                        return true;
                    case GH_Point ghPoint:
                        GH_Convert.ToGHPoint(data, GH_Conversion.Both, ref ghPoint);
                        target = (T)(object)ghPoint;
                        return true;
                    case GH_Rectangle ghRect:
                        GH_Convert.ToGHRectangle(data, GH_Conversion.Both, ref ghRect);
                        target = (T)(object)ghRect;
                        return true;
                    case GH_SubD ghSubD:
                        GH_Convert.ToGHSubD(data, GH_Conversion.Both, ref ghSubD);
                        target = (T)(object)ghSubD;
                        return true;
                    // Null, abstract and interface targets also reach this branch, so they can
                    // only receive data that is already a T.
                    default:
                        // For other goo types the data is passed through only if it is already
                        // geometric goo of type T.
                        if (data is IGH_GeometricGoo geoGoo && geoGoo is T)
                        {
                            target = (T)(object)geoGoo;
                            return true;
                        }
                        return false;
                }
            }
            return false;
        }
    }
}
