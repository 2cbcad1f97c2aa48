using System;
using System.Collections.Generic;
using System.Linq;
using SelreTo.Utilities;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;

namespace SelreTo.Types.ObjectHandlers
{
    /// <summary>
    /// Abstract class handling user attribute Dictionary methods
    /// </summary>
    internal abstract class UserAttFilter
    {
        /// <summary>
        /// Each goo's attributes and user strings are read once, keyed by the goo itself; nulls and
        /// duplicates are skipped.
        /// </summary>
        private protected Dictionary<IGH_Goo, ObjectAttributes> ObjectAttributeDict = new Dictionary<IGH_Goo, ObjectAttributes>();
        private protected Dictionary<IGH_Goo, List<string>> UserStringDictionary = new Dictionary<IGH_Goo, List<string>>();
        private protected List<string> _filterKeys = new List<string>();

        protected UserAttFilter(IEnumerable<IGH_Goo> sourceGoos, List<string> filterKeys)
        {
            foreach (var gooVal in sourceGoos)
            {
                if (gooVal == null || ObjectAttributeDict.ContainsKey(gooVal))
                    continue;
                ObjectAttributeDict.Add(gooVal, gooVal.GetAttributes());
                UserStringDictionary.Add(gooVal, new List<string>());
                foreach (var key in filterKeys)
                    UserStringDictionary[gooVal].Add(ObjectAttributeDict[gooVal].GetUserString(key));
            }
            _filterKeys = filterKeys;
        }

        /// <summary>
        /// filterValues is matched to _filterKeys by position and must have at least as many
        /// entries. A goo passes only when every key matches; invert keeps the failures instead.
        /// </summary>
        internal virtual List<IGH_Goo> FilterList(List<IGH_Goo> sourceGoo, List<string> filterValues,
            bool invert = false, bool caseSensitive = false)
        {
            var filteredList = new List<IGH_Goo>();
            // Wildcards or ignoring case switch to pattern matching; otherwise comparison is exact
            // equality.
            var useAdvancedMatch = !caseSensitive || filterValues.Any(val => val.Contains("*") || val.Contains("?"));
            foreach (var igh in sourceGoo)
            {
                // Null goos never match, as in the single-value overload. Every other goo in
                // sourceGoo must have been given to the constructor, or the dictionary lookup throws.
                var includeIt = igh != null;
                var userValues = _filterKeys.Select(key => igh == null ? null : ObjectAttributeDict[igh].GetUserString(key)).ToList();
                if (userValues.Where((val, index) => (!(useAdvancedMatch
                        ? SelreTo.Utilities.Attributes.IsTextMatch(val, filterValues[index], caseSensitive)
                        : filterValues[index].Equals(val)))).Any())
                {
                    includeIt = false;
                }
                if (includeIt && !invert || !includeIt & invert)
                    filteredList.Add(igh);
            }
            return filteredList;
        }
        /// <summary>
        /// Checks a value against the input - this is sometimes summary parameter and does not represent the actual type
        /// </summary>
        internal virtual List<IGH_Goo> FilterList(List<IGH_Goo> sourceGoo, string filterValue,
            bool invert = false, bool caseSensitive = false)
        {
            // A single value can only be checked against a single key, the first stored user
            // string.
            if (_filterKeys.Count > 1)
                throw new ArgumentOutOfRangeException(
                    "If more than one key is provided, the number of values must match.");
            var returnVal = new List<IGH_Goo>();
            
            var useAdvancedMatch = filterValue.Contains("*") || filterValue.Contains("?");
            
            useAdvancedMatch = useAdvancedMatch || !caseSensitive;
            foreach (var igh in sourceGoo)
            {
                // Null goos never match, so they appear only in inverted output.
                var includeIt = false;
                if(igh != null)
                    includeIt = useAdvancedMatch?Utilities.Attributes.IsTextMatch(UserStringDictionary[igh][0], filterValue,caseSensitive) : filterValue.Equals(UserStringDictionary[igh][0]);

                if (includeIt && !invert || !includeIt & invert)
                    returnVal.Add(igh);
            }
            return returnVal;
        }

        /// <summary>
        /// Filters a gh structure based on its user string entries
        /// </summary>
        internal GH_Structure<IGH_Goo> FilterKeyValueList<T>(GH_Structure<IGH_Goo> sourceGoo,
            List<string> searchKeys, List<string> searchValues, bool allowVariableCase = false, bool invert = false,
            bool checkWildCard = false)
        {
            // Keys and values are paired by position, so their counts must be equal.
            if (searchKeys.Count != searchValues.Count)
                throw new ArgumentException(
                    "If more than one key is provided, then the number of filter values must be the same");
            var filteredList = new GH_Structure<IGH_Goo>();
            foreach (var pth in sourceGoo.Paths)
            {
                foreach (IGH_Goo ighGoo in sourceGoo.get_Branch(pth))
                {
                    // Null goos never match.
                    var includeIt = ighGoo != null;
                    var userValues = searchKeys.Select(key => ighGoo == null ? null : ObjectAttributeDict[ighGoo].GetUserString(key)).ToList();
                    //variable case and wild card are special cases of regex examination - so if either is true, run the simple match
                    if (checkWildCard | allowVariableCase)
                    {
                        if (userValues.Where((t, i) => (!Utilities.Attributes.IsTextMatch(t, searchValues[i]))).Any())
                            includeIt = false;

                    }
                    //equivalent to exact match
                    else if (!userValues.SequenceEqual(searchValues))
                        includeIt = false;


                    // Matching items keep their original branch path in the output tree.
                    if ((includeIt && !invert) || (!includeIt && invert))
                        filteredList.Append(ighGoo, pth);
                }
            }

            return filteredList;
        }
    }
}
