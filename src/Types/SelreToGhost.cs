/*
 * Wraps a Rhino document object as a lightweight Grasshopper value that holds the object's id, a
 * cached bounding box, a display type name, the source file path and attribute data, but not the
 * geometry itself. Both main constructors read these values from a live RhinoObject, and the
 * second one first looks that object up by id. Each also builds a SelreToData from the object. The
 * copy constructor carries the cached fields over and duplicates that data. Preview and clipping
 * use only the cached box, geometric transforms throw, Manifest turns the id back into real
 * geometry on demand, and attribute queries are passed on to SelreToData.
 */
using System;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

#nullable disable
namespace SelreTo.Types;

public class SelreToGhost : GH_Goo<Guid>, IGH_GeometricGoo, IGH_Goo, GH_ISerializable, IGH_PreviewData, ISelreToAttObject
{
    /// <summary>
    /// Path of the file the object came from. A worksession reference gets its parent file's path;
    /// any other object gets the document path, then the template path, then an empty string.
    /// </summary>
    private readonly string _sourceFilePath;
    private readonly string _originalObjectType;
    private readonly string _originalBlockName;
    /// <summary>
    /// Whether the source document was RhinoDoc.ActiveDoc at construction; IsReferencedGeometry
    /// exposes this value.
    /// </summary>
    private readonly bool _inActiveDocument;
    public SelreToData SelreToData;
    /// <summary>
    /// Bounding box captured once at construction and never recomputed. It stands in for the
    /// geometry in preview, clipping and DuplicateGeometry.
    /// </summary>
    private BoundingBox _boundingBox;

    public string SourceFilePath => _sourceFilePath;

    public SelreToGhost()
    {
    }

    public SelreToGhost(RhinoObject rhinoObject, RhinoDoc rhinoDoc)
    {
        // Add the object id to get a referenceID
        ReferenceID = rhinoObject.Id;
        // Path to the Worksession (or selreTo)
        _sourceFilePath = string.Intern(
            rhinoObject.IsReference ? SelreTo.Utilities.Attributes.GetParentPathOfObjectFromWorksession(rhinoObject, rhinoDoc) ?? "" : rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed ?? ""
        );
        _inActiveDocument = rhinoDoc.Equals(RhinoDoc.ActiveDoc);
        // Starts from the geometry's CLR type name, and the switch below replaces it for Breps,
        // polylines and extrusions. string.Intern lets the many ghosts of one type share one
        // string.
        _originalObjectType = string.Intern(rhinoObject.Geometry.ToString() ?? "Unknown");
        _boundingBox = rhinoObject.Geometry.GetBoundingBox(false);
        if (rhinoObject is InstanceObject instanceObject)
        {
            _originalBlockName = instanceObject.InstanceDefinition.Name;
        }
        switch (rhinoObject.Geometry)
        {
            case Rhino.Geometry.Brep brep:
                // A single-face Brep is reported as "Surface", and any other Brep as
                // "Polysurface"; for example, a closed box Brep with 6 faces becomes
                // "Polysurface".
                _originalObjectType = brep.Faces.Count == 1 ? "Surface" : "Polysurface";
                break;
            case PolylineCurve _:
                _originalObjectType = "Polyline";
                break;
            case Extrusion _:
                _originalObjectType = "Extrusion";
                break;
        }
        // Types not handled by the switch keep their full name minus the 15-character
        // "Rhino.Geometry." prefix, so "Rhino.Geometry.LineCurve" becomes "LineCurve".
        if (_originalObjectType.StartsWith("Rhino.Geometry"))
            _originalObjectType = string.Intern(_originalObjectType.Substring(15, _originalObjectType.Length - 15) ?? "Unknown");
        SelreToData = new SelreToData(rhinoObject, rhinoDoc);
    }

    public SelreToGhost(Guid referenceId, RhinoDoc rhinoDoc)
    {
        ReferenceID = referenceId;
        RhinoObject rhinoObject = rhinoDoc.Objects.FindId(referenceId);
        if (rhinoObject == null)
            throw SelreToException.RhinoObjectNotFound(referenceId);
        // Path to the Worksession (or selreTo)
        _sourceFilePath = string.Intern(rhinoObject.IsReference ? SelreTo.Utilities.Attributes.GetParentPathOfObjectFromWorksession(rhinoObject, rhinoDoc) ?? "" : rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed ?? "");
        _inActiveDocument = rhinoDoc.Equals(RhinoDoc.ActiveDoc);
        // Unlike the RhinoObject constructor, this one starts from the ObjectType enum name rather
        // than the geometry's type name.
        _originalObjectType = string.Intern(rhinoObject.ObjectType.ToString());
        _boundingBox = rhinoObject.Geometry.GetBoundingBox(false);
        if (rhinoObject is InstanceObject instanceObject)
        {
            _originalBlockName = instanceObject.InstanceDefinition.Name;
        }
        switch (rhinoObject.Geometry)
        {
            case Rhino.Geometry.Brep brep:
                _originalObjectType = brep.Faces.Count == 1 ? "Surface" : "Polysurface";
                break;
            case PolylineCurve _:
                _originalObjectType = "Polyline";
                break;
            case Extrusion extrusion:
                // The extrusion is converted to a Brep only to count its faces: one face gives
                // "Extrusion Surface" and more give "Extrusion Polysurface".
                _originalObjectType = extrusion.ToBrep().Faces.Count == 1 ? "Extrusion Surface" : "Extrusion Polysurface";
                break;
        }
        if (_originalObjectType.StartsWith("Rhino.Geometry"))
            _originalObjectType = string.Intern(_originalObjectType.Substring(15, _originalObjectType.Length - 15));
        SelreToData = new SelreToData(rhinoObject, rhinoDoc);
    }

    public SelreToGhost(SelreToGhost selreToGhost)
    {
        ReferenceID = selreToGhost.ReferenceID;
        _sourceFilePath = selreToGhost._sourceFilePath;
        _originalObjectType = selreToGhost._originalObjectType;
        _inActiveDocument = selreToGhost._inActiveDocument;
        _originalObjectType = selreToGhost._originalObjectType;
        _originalBlockName = selreToGhost._originalBlockName;
        _boundingBox = selreToGhost._boundingBox;
        // The attribute data is duplicated rather than shared, and it stays null if the source
        // ghost held none.
        SelreToData = (SelreToData)selreToGhost.GetSelreToData()?.Duplicate();
    }

    public override IGH_Goo Duplicate() => new SelreToGhost(this);
    public override string ToString() => "SelreToGhost:" + _originalObjectType;
    public override bool IsValid => true;
    public override string TypeName => "SelreToGhost:" + _originalObjectType;
    public override string TypeDescription => "SelreToGhost:" + _originalObjectType;
    /// <summary>
    /// Both preview passes draw only the cached bounding box, because the ghost holds no geometry.
    /// </summary>
    public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawBox(_boundingBox, args.Color);
    public void DrawViewportMeshes(GH_PreviewMeshArgs args) => args.Pipeline.DrawBox(_boundingBox, args.Material.Diffuse);
    public BoundingBox ClippingBox => _boundingBox;

    public string[] GetUserStrings() => SelreToData.GetUserStrings();

    public string GetUserString(string key) => SelreToData.GetUserString(key);

    public ObjectAttributes GetObjectAttributes() => SelreToData.GetObjectAttributes();

    public string GetFullPath() => SelreToData.GetFullPath();

    public SelreToData GetSelreToData() => SelreToData;
    public string GetSourceFile() => SourceFilePath;

    /// <summary>
    /// The geometric copy is a GH_Box built from the cached bounding box, not from the original
    /// object.
    /// </summary>
    public IGH_GeometricGoo DuplicateGeometry() => new GH_Box(_boundingBox) ;

    /// <summary>
    /// The transform is ignored, and the untransformed cached box is returned.
    /// </summary>
    public BoundingBox GetBoundingBox(Transform xform) => _boundingBox;

    /// <summary>
    /// Any transform throws InvalidCastException, because there is no geometry to move.
    /// </summary>
    public IGH_GeometricGoo Transform(Transform xform)
    {
        throw new InvalidCastException("Geometric operations cannot be performed on Ghost Geometry.");
    }

    public IGH_GeometricGoo Morph(SpaceMorph xmorph)
    {
        throw new InvalidCastException("Geometric operations cannot be performed on Ghost Geometry.");
    }

    /// <summary>
    /// Both loaders report success without doing any work, since the cached data is filled in at
    /// construction.
    /// </summary>
    public bool LoadGeometry() => true;

    public bool LoadGeometry(RhinoDoc doc) => true;

    public void ClearCaches() { }

    /// <summary>
    /// Casting to GH_Guid, or to any type it can be assigned to (such as IGH_Goo or object), yields
    /// the referenced object's id. Other targets fall back to GH_Goo's default handling.
    /// </summary>
    public override bool CastTo<Q>(ref Q target)
    {
        if (typeof(Q).IsAssignableFrom(typeof(GH_Guid)))
        {
            target = (Q)(object)new GH_Guid(ReferenceID);
            return true;
        }
        return base.CastTo<Q>(ref target);
    }

    /// <summary>
    /// In the active document, the id is resolved to real geometry through an ObjRef. In any other
    /// document, a SelreToAttributedGeometry is built from the id instead.
    /// </summary>
    public IGH_GeometricGoo Manifest(RhinoDoc rhinoDoc)
    {
        return rhinoDoc.Equals(RhinoDoc.ActiveDoc)
            ? GH_Convert.ObjRefToGeometry(new Rhino.DocObjects.ObjRef(rhinoDoc, ReferenceID))
            : new SelreToAttributedGeometry(ReferenceID, rhinoDoc);
    }
    public BoundingBox Boundingbox => _boundingBox;
    public Guid ReferenceID { get; set; }

    /// <summary>
    /// True when the source document was the active one at construction; this is not taken from
    /// RhinoObject.IsReference.
    /// </summary>
    public bool IsReferencedGeometry => _inActiveDocument;

    public bool IsGeometryLoaded => true;
}
