// Stand-in for RhinoCommon's object type flags (Rhino.DocObjects), written from the calls that
// selreTo makes.
using System;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        PointSet = 2,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        Light = 0x100,
        Annotation = 0x200,
        InstanceDefinition = 0x800,
        InstanceReference = 0x1000,
        TextDot = 0x2000,
        Grip = 0x4000,
        Detail = 0x8000,
        Hatch = 0x10000,
        ClipPlane = 0x80000,
        Extrusion = 0x40000000,
        SubD = 0x40000,
        AnyObject = 0xFFFFFFFF
    }
}
