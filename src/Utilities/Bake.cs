/*
 * Supports baking by finding document objects already baked under a bake name, and by rejecting
 * invalid geometric goo with a SelreTo exception.
 */
using SelreTo.Types;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;


namespace SelreTo.Utilities
{
    static class Bake
    {
        internal static RhinoObject[] GetExistingGuids(RhinoDoc rhinoDoc, string bakeName)
        {
            if (string.IsNullOrEmpty(bakeName))
            {
                return Array.Empty<RhinoObject>();
            }
            
            var settings = new ObjectEnumeratorSettings();
            settings.ActiveObjects = true;
            settings.HiddenObjects = true;
            settings.LockedObjects = true;
            settings.VisibleFilter = false;
            settings.ReferenceObjects = false;

            // Searches active objects, hidden and locked ones included but reference objects
            // excluded, for a 'BakeName' user string equal to bakeName ignoring case, in
            // attributes rather than geometry. An empty name returns no objects.
            return rhinoDoc.Objects.FindByUserString("BakeName", bakeName, false, false, true, settings);
        }
        
        internal static void CheckGeometricGooIsValid(IGH_GeometricGoo geometricGoo)
        {
            if (!geometricGoo.IsValid)
            {
                throw SelreToException.InvalidObjectException(geometricGoo.IsValidWhyNot);
            }
        }
    }
}
