/*
 * Subclasses UserAttFilter for a Grasshopper data tree, passing the tree straight to the base
 * constructor.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace SelreTo.Types.ObjectHandlers
{
    internal class SimpleFilter : UserAttFilter
    {
        public SimpleFilter(GH_Structure<IGH_Goo> sourceTree, List<string> filterKeys) : base(sourceTree, filterKeys)
        {
        }
    }
}
