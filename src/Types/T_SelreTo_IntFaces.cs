/*
 * Declares two contracts. The attribute-object contract combines Grasshopper goo and serialization
 * with access to user strings, object attributes, path, plugin data and source file. The geometric
 * goo contract only exposes the wrapped geometry.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using SelreTo.Utilities;

namespace SelreTo.Types
{
    public interface ISelreToAttObject : IGH_Goo, GH_IO.GH_ISerializable
    {
        string[] GetUserStrings();
        string GetUserString(string key);
        ObjectAttributes GetObjectAttributes();
        string GetFullPath();
        SelreToData GetSelreToData();
        string GetSourceFile();

    }

    public interface ISelreToGeometricGoo
    {
        GeometryBase Geometry { get; }
    }
}
