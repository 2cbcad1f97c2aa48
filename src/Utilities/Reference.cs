/*
 * Gathers the objects in a Rhino document that pass the given enumeration settings and turns them
 * into Grasshopper geometric goo, either as full geometry or as lightweight SelreToGhost wrappers.
 * Each public method first calls GlobalModelReference.GetOrLoadSelreToModel for the document. It
 * then picks objects (all of them, those passing a Filter, or those with a matching "BakeName"
 * user string) and converts each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using SelreTo.Types;
using Grasshopper.Kernel.Types;

namespace SelreTo.Utilities
{
    internal static class Reference
    {
        public static Guid EmptyGuid = Guid.Empty;

        /// <summary>
        /// Null objects and failed conversions are skipped, so the result can hold fewer items than
        /// the enumerated object list.
        /// </summary>
        public static List<IGH_GeometricGoo> GetObjectsAsGeoGoo(RhinoDoc rhinoDoc, ObjectEnumeratorSettings filterSettings, bool lightWeight = false)
        {
            GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            List<IGH_GeometricGoo> geoGooList = new List<IGH_GeometricGoo>();

            foreach (RhinoObject rhinoObject in rhinoDoc.Objects.GetObjectList(filterSettings))
            {
                if (rhinoObject == null)
                { continue; }

                IGH_GeometricGoo geoGoo = null;

                if (lightWeight)
                {
                   geoGoo = Convert.RhinoObjectToSelreToGhost(rhinoObject, rhinoDoc);
                }
                else
                {
                    geoGoo = Convert.RhinoObjectToGeoGoo(rhinoObject, rhinoDoc);
                }

                if (geoGoo == null) 
                { continue; }

                geoGooList.Add(geoGoo);

            }

            return geoGooList;
        }

        public static List<IGH_GeometricGoo> WithFilter(RhinoDoc rhinoDoc, ObjectEnumeratorSettings filterSettings, Filter.FilterType filterType, string filterKey, bool caseSensitive = false, bool returnLightweight = false)
        {
            GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            List<SelreToGhost> eObjects = new List<SelreToGhost>();

            foreach (RhinoObject rhinoObject in rhinoDoc.Objects.GetObjectList(filterSettings))
            {
                eObjects.Add(new SelreToGhost(rhinoObject, rhinoDoc));
            }

            eObjects = Filter.FilterGeoGoo(eObjects, filterType, filterKey, out eObjects, caseSensitive);

            // Filtering runs on lightweight ghosts, and full geometry is rebuilt only afterwards
            // for the remaining objects, by finding each one again in the document through its
            // ReferenceID.
            return eObjects.Select(ghost =>
            {
                if (returnLightweight)
                {
                    return ghost as IGH_GeometricGoo;
                }

                return Convert.RhinoObjectToGeoGoo(rhinoDoc.Objects.FindId(ghost.ReferenceID), rhinoDoc);
            })
            .ToList();
        }

        public static List<IGH_GeometricGoo> ByBakeName(RhinoDoc rhinoDoc, ObjectEnumeratorSettings filterSettings, String searchBakeName, bool caseSensitive = false, bool lightWeight = false, bool reverseCompatible = false)
        {
            List<IGH_GeometricGoo> geoGooList = new List<IGH_GeometricGoo>();

            GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            RhinoObject[] rhinoObjectArray;
            // A search name of "*" skips the user-string lookup and returns every object that
            // passes filterSettings.
            if (searchBakeName.Equals("*"))
            {
                rhinoObjectArray = rhinoDoc.Objects.GetObjectList(filterSettings).ToArray();
            }
            else
            {
                rhinoObjectArray = rhinoDoc.Objects.FindByUserString("BakeName", searchBakeName, caseSensitive, false, true, filterSettings);

                // When reverseCompatible is set and nothing matched, the search moves to a key
                // built around the name, with any value accepted; searching "Wall" then looks for
                // the key "BakeName(Wall)".
                if (reverseCompatible && rhinoObjectArray.Count() == 0)
                { 
                    rhinoObjectArray = rhinoDoc.Objects.FindByUserString("BakeName(" + searchBakeName + ")", "*", caseSensitive, false, true, filterSettings);
                }
            }

            // Lightweight mode wraps each found object directly in a SelreToGhost; otherwise each
            // object is converted to full geometry goo.
            if (lightWeight)
            {
                return rhinoObjectArray.Select(x => (IGH_GeometricGoo)new SelreToGhost(x, rhinoDoc)).ToList();
            }

            return rhinoObjectArray.Select(x => Convert.RhinoObjectToGeoGoo(x, rhinoDoc)).ToList();

        }
    }
}
