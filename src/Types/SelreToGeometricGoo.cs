/*
 * Wraps Rhino geometry of type T for Grasshopper. When the geometry came from a Rhino document, it
 * also remembers that object's id, so it counts as referenced geometry and can be reloaded from a
 * document. Duplicate keeps the id, while Transform and DuplicateGeometry produce unreferenced
 * copies. Viewport drawing handles annotations, dots, hatches and, for wires, extrusions directly,
 * and sends other geometry to the PreviewData list; the SetPreviewData method that would fill that
 * list is empty in this class. Baking adds the geometry to a document, and serialization stores
 * the id next to the base data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Efu = SelreTo.Utilities.Convert;

namespace SelreTo.Types
{
    public class SelreToGeometricGoo<T> : GH_GeometricGoo<T>, IGH_BakeAwareData, IGH_PreviewData,
        ISelreToGeometricGoo where T : GeometryBase
    {
        /// <summary>
        /// Guid.Empty means not referenced. Duplicate copies the id, and serialization reads and
        /// writes it under RefID.
        /// </summary>
        internal Guid m_ref_guid;
        public List<IGH_PreviewData> PreviewData { get; set; }

        public override Guid ReferenceID => m_ref_guid;

        public SelreToGeometricGoo()
        {
            PreviewData = new List<IGH_PreviewData>();
        }

        /// <summary>
        /// The geometry is shared, not duplicated, so changes to it show in both goos; PreviewData
        /// starts empty instead of being copied.
        /// </summary>
        public SelreToGeometricGoo(SelreToGeometricGoo<T> other) : this()
        {
            m_ref_guid = other.m_ref_guid;
            m_value = other.m_value;
        }

        public SelreToGeometricGoo(T geometryBase) : this()
        {
            m_value = geometryBase;
        }

        public SelreToGeometricGoo(T geometryBase, Guid guid) : this()
        {
            m_value = geometryBase;
            m_ref_guid = guid;
        }

        /// <summary>
        /// The geometry is duplicated from the document object, so later edits here leave the
        /// document unchanged. The cast throws if that geometry is not a T.
        /// </summary>
        public SelreToGeometricGoo(RhinoObject rhinoObject) : this()
        {
            m_value = (T)rhinoObject.Geometry.Duplicate();
            m_ref_guid = rhinoObject.Id;
        }

        public virtual BoundingBox ClippingBox => Boundingbox;

        public override BoundingBox Boundingbox => m_value.GetBoundingBox(false);

        public virtual bool IsPreviewLoaded => PreviewData != null && PreviewData.Count != 0;

        public override bool IsReferencedGeometry => m_ref_guid != Guid.Empty;

        public override bool IsGeometryLoaded => m_value != null;

        /// <summary>
        /// The transform is applied to a duplicate, and the result carries no reference id, so it
        /// no longer counts as referenced.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var transformed = m_value.Duplicate();
            transformed.Transform(xform);
            return new SelreToGeometricGoo<T>((T)transformed);
        }

        public override string TypeDescription => TypeName;

        public override string TypeName
        {
            get
            {
                // When the string starts with Rhino.Geometry, its first 15 characters, that prefix
                // and its dot, are cut, so Rhino.Geometry.Brep becomes Brep; other strings are
                // returned whole.
                var type = m_value.ToString();
                if (type.StartsWith("Rhino.Geometry")) type = type.Substring(15, type.Length - 15);
                return type;
            }
        }

        public override string ToString()
        {
            return (IsReferencedGeometry ? "Referenced " : "") + TypeName;
        }

        /// <summary>
        /// Without a document there is nothing to reload from, so this overload always reports
        /// failure.
        /// </summary>
        public override bool LoadGeometry()
        {
            return false;
        }

        /// <summary>
        /// Reloads only when the goo is referenced and the id is found in the given document. The
        /// converted result is duplicated and cast to T, and the reference id is kept.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            if (m_ref_guid != Guid.Empty)
            {
                var rhinoObj = doc.Objects.Find(m_ref_guid);
                if (rhinoObj != null)
                {
                    m_value = (T)Efu.RhinoObjectToGeoGoo(rhinoObj, doc).Duplicate();
                    return true;
                }
            }

            return false;
        }

        public override IGH_Goo Duplicate()
        {
            // Annotations are duplicated through AnnotationBase. Both branches keep the reference
            // id, unlike DuplicateGeometry.
            if (m_value is AnnotationBase annotationBase)
            {
                var isoGoo = new SelreToGeometricGoo<T>((T)(GeometryBase)annotationBase.Duplicate());
                isoGoo.m_ref_guid = m_ref_guid;
                return isoGoo;
            }
            else
            {
                var isoGoo = new SelreToGeometricGoo<T>((T)m_value.Duplicate());
                isoGoo.m_ref_guid = m_ref_guid;
                return isoGoo;
            }
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            if (m_value is AnnotationBase annotationBase)
                return new SelreToGeometricGoo<T>((T)(GeometryBase)annotationBase.Duplicate());
            return new SelreToGeometricGoo<T>((T)m_value.Duplicate());
        }

        internal GeometryBase getGeometryBase()
        {
            return Geometry;
        }

        /// <summary>
        /// Transforms the corners of the untransformed box, so under a rotation the result can be
        /// larger than the tight box of the transformed geometry.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            var boundingBox = Boundingbox;
            boundingBox.Transform(xform);
            return boundingBox;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            throw new NotImplementedException();
        }

        public virtual GeometryBase Geometry => m_value;

        public virtual void SetPreviewData()
        {
        }

        public virtual void DrawViewportWires(GH_PreviewWireArgs args)
        {
            switch (m_value)
            {
                case AnnotationBase annotationBase:
                    args.Pipeline.DrawAnnotation(annotationBase, args.Color);
                    break;
                case TextDot textDot:
                    args.Pipeline.DrawDot(
                        textDot,
                        args.Color,
                        GetDotTextColor(args.Color),
                        Color.Black
                    );
                    break;
                case Hatch hatch:
                    args.Pipeline.DrawHatch(hatch, args.Color, args.Color);
                    break;
                // Extrusions have their own wire drawing here, but in DrawViewportMeshes they fall
                // through to PreviewData.
                case Extrusion extrusion:
                    args.Pipeline.DrawExtrusionWires(extrusion, args.Color);
                    break;
                default:
                    // PreviewData is filled lazily on the first draw that finds it empty, and null
                    // entries are skipped.
                    if (!IsPreviewLoaded) SetPreviewData();
                    foreach (var data in PreviewData.Where(data => data != null))
                        data.DrawViewportWires(args);
                    break;
            }
        }

        public virtual void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            switch (m_value)
            {
                case AnnotationBase annotationBase:
                    args.Pipeline.DrawAnnotation(annotationBase, args.Material.Diffuse);
                    break;
                case TextDot textDot:
                    args.Pipeline.DrawDot(
                        textDot,
                        args.Material.Diffuse,
                        GetDotTextColor(args.Material.Diffuse),
                        Color.Black
                    );
                    break;
                case Hatch hatch:
                    args.Pipeline.DrawHatch(
                        hatch,
                        args.Material.Diffuse,
                        args.Material.Diffuse
                    );
                    break;
                default:
                    {
                        if (!IsPreviewLoaded) SetPreviewData();
                        foreach (var data in PreviewData.Where(data => data != null))
                            data.DrawViewportMeshes(args);
                        break;
                    }
            }
        }

        /// <summary>
        /// Picks dot text that contrasts with the fill by HSL lightness: pure blue has lightness
        /// 0.5 and gets white text, while white gets black.
        /// </summary>
        private static Color GetDotTextColor(Color color)
        {
            return color.GetBrightness() <= 0.5 ? Color.White : Color.Black;
        }

        /// <summary>
        /// Text entities go through AddText and all other geometry through Objects.Add; success
        /// means the document returned a non-empty id.
        /// </summary>
        public virtual bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;
            if (m_value is TextEntity textEntity)
                obj_guid = doc.Objects.AddText(textEntity, att);
            else
                obj_guid = doc.Objects.Add(m_value, att);

            return !obj_guid.Equals(Guid.Empty);
        }

        #region Serialization

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetGuid("RefID", ReferenceID);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            // The id is cleared first, so data without RefID gives an unreferenced goo instead of
            // keeping an earlier id.
            m_ref_guid = Guid.Empty;
            reader.TryGetGuid("RefID", ref m_ref_guid);
            return true;
        }

        #endregion
    }
}
