/*
 * Geometry goo that carries SelreToData attribute data beside an inner IGH_GeometricGoo held in
 * m_value. Geometry, preview, bake and bounding-box calls forward to the inner value, while Morph
 * and Transform replace it and return the wrapper, so the data stays attached. Both constructors
 * unwrap a passed wrapper by one level, so the inner value is taken from it rather than the
 * wrapper itself. RememberedId keeps the source's reference id even where the inner value's id is
 * cleared.
 */
using System;
using SelreTo.Properties;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Convert = SelreTo.Utilities.Convert;


namespace SelreTo.Types
{
    public class SelreToAttributedGeometry : GH_Goo<IGH_GeometricGoo>, IGH_BakeAwareData, IGH_PreviewData, IGH_GeometricGoo, ISelreToAttObject
    {
        public SelreToData SelreToData { get; set; }
        
        /// <summary>
        /// The reference id the wrapper was built from; it is kept when the inner ReferenceID is
        /// set to Guid.Empty.
        /// </summary>
        internal Guid RememberedId { get; set; }

        /// <summary>
        /// Internal interface to SelreTo Attributed Geometry
        /// </summary>
        internal SelreToAttributedGeometry(IGH_GeometricGoo ighGeometricGoo, SelreToData selreToData)
        {
            // Read before duplicating, because the duplicate's id is cleared below.
            RememberedId = ighGeometricGoo.ReferenceID;
            
            switch (ighGeometricGoo)
            {
                case SelreToAttributedGeometry selreToAttributedGeometry:
                    // A passed wrapper's inner value is taken as the same reference; any other goo
                    // is duplicated and its reference id cleared.
                    m_value = selreToAttributedGeometry.m_value;
                    break;
                default:
                    m_value = ighGeometricGoo.DuplicateGeometry();
                    m_value.ReferenceID = Guid.Empty;
                    break;
            }
            
            // A new SelreToData object is built from the passed one, so the wrapper does not hold
            // the caller's instance.
            this.SelreToData = new SelreToData(selreToData);
        }

        /// <summary>
        /// Public interface to SelreTo Atttributed Geometry
        /// </summary>
        public SelreToAttributedGeometry(Guid referenceGuid, RhinoDoc rhinoDoc)
        {
            var rhinoObject = rhinoDoc.Objects.FindId(referenceGuid);

            RememberedId = referenceGuid;
            m_value = Convert.RhinoObjectToGeoGoo(rhinoObject, rhinoDoc);

            // A converted value that is itself a wrapper is unwrapped by one level.
            if (m_value is SelreToAttributedGeometry selreToAttributedGeometry)
                m_value = selreToAttributedGeometry.m_value;

            // The inner reference id is cleared only when another Rhino document is active; with
            // no active document it is kept.
            if (RhinoDoc.ActiveDoc != null && RhinoDoc.ActiveDoc != rhinoDoc)
                m_value.ReferenceID = Guid.Empty;

            this.SelreToData = new SelreToData(rhinoObject, rhinoDoc);
        }

        #region casting methods
        /// <summary>
        /// API override, <see cref="IGH_GeometricGoo.Duplicate()"/>
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            // The copy keeps the attribute data and the remembered id beside its own inner copy.
            if (m_value != null)
                return new SelreToAttributedGeometry(this, SelreToData) { m_value = (IGH_GeometricGoo)m_value.Duplicate(), RememberedId = RememberedId };

            // With no inner value the copy is null. Otherwise the initializer runs after the
            // constructor has taken this wrapper's inner value, so the copy ends up with its own
            // duplicate.
            return null;
        }

        /// <summary>
        /// API Override <see cref="IGH_GeometricGoo.IsValid"/>
        /// </summary>
        public override bool IsValid => m_value != null && m_value.IsValid;
        
        /// <summary>
        /// API override <see cref="IGH_GeometricGoo.ToString()"/>
        /// </summary>
        public override string ToString()
        {
            // A point gets fixed text, other goo gets its own text after the prefix, and a null
            // inner value gives an empty string.
            switch (m_value)
            {
                case GH_Point _:
                    return $"SelreTo {(IsReferencedGeometry ? "Referenced" : "Attributed")} Point";
                case IGH_Goo value:
                    return $"SelreTo {(IsReferencedGeometry ? "Referenced " : "Attributed ")}{value}";
                default:
                    return "";
            }
        }

        public override string TypeDescription => m_value != null ? m_value.TypeDescription : "";

        public override string TypeName => m_value != null ? m_value.TypeName : "";

        /// <summary>
        /// Returns true whenever the inner value is bake-aware, whatever its own bake returns; att
        /// is passed unchanged, so SelreToData is not applied here.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            switch (m_value)
            {
                case IGH_BakeAwareData iBakeAware:
                    iBakeAware.BakeGeometry(doc, att, out obj_guid);
                    return true;
                default:
                    obj_guid = Guid.Empty;
                    return false;
            }
        }

        /// <summary>
        /// An inner value that is not preview data gives an empty box and draws nothing.
        /// </summary>
        public BoundingBox ClippingBox => m_value is IGH_PreviewData IGHPreview ? IGHPreview.ClippingBox : BoundingBox.Empty;

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (m_value is IGH_PreviewData IGHPreview)
                IGHPreview.DrawViewportMeshes(args);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (m_value is IGH_PreviewData IGHPreview)
                IGHPreview.DrawViewportWires(args);
        }
        #endregion

        #region reroute methods for references to class property
        /// <summary>
        /// These forward straight to m_value, which must not be null.
        /// </summary>
        public BoundingBox Boundingbox => this.m_value.Boundingbox;
        public void ClearCaches() => this.m_value.ClearCaches();
        public IGH_GeometricGoo DuplicateGeometry() => this.m_value.DuplicateGeometry();
        public BoundingBox GetBoundingBox(Transform xform) => this.m_value.GetBoundingBox(xform);
        public bool IsGeometryLoaded => this.m_value.IsGeometryLoaded;
        public bool IsReferencedGeometry => this.m_value.IsReferencedGeometry;
        public bool LoadGeometry(RhinoDoc doc) => this.m_value.LoadGeometry(doc);
        public bool LoadGeometry() => this.m_value.LoadGeometry();
        /// <summary>
        /// Morph and Transform replace the wrapped geometry with its moved copy and return this
        /// wrapper, so the attribute data is kept.
        /// </summary>
        public IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            this.m_value = this.m_value.Morph(xmorph);
            return this;
        }

        /// <summary>
        /// The setter writes the inner value's id and leaves RememberedId unchanged.
        /// </summary>
        public Guid ReferenceID
        {
            get => this.m_value.ReferenceID;
            set => this.m_value.ReferenceID = value;
        }

        public IGH_GeometricGoo Transform(Transform xform)
        {
            this.m_value = this.m_value.Transform(xform);
            return this;
        }
        #endregion
        
        /// <summary>
        /// Targets assignable to IGH_GeometricGoo are cast from the inner value by
        /// Convert.AttGeoCast; any other target falls back to GH_Goo's default cast.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            return typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T)) ? Convert.AttGeoCast(m_value, ref target) : base.CastTo(ref target);
        }

        #region settings
        /// <summary>
        /// These settings forward to SelreToData, which must be set.
        /// </summary>
        public string[] GetUserStrings() => SelreToData.GetUserStrings();
        public string GetUserString(string key) => SelreToData.GetUserString(key);
        public ObjectAttributes GetObjectAttributes() => SelreToData.GetObjectAttributes();
        public string GetFullPath() => SelreToData.GetFullPath();
        public SelreToData GetSelreToData() => SelreToData;
        public string GetSourceFile() => SelreToData.GetSourceFile();
        #endregion
    }
}
