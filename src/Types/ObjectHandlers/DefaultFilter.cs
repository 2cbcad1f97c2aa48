/*
 * Subclasses UserAttFilter for a flat sequence of goos, adding no behaviour of its own.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace SelreTo.Types.ObjectHandlers
{
    internal class DefaultFilter : UserAttFilter
    {
        public DefaultFilter(IEnumerable<IGH_Goo> sourceGoos, List<string> filterKeys) : base(sourceGoos, filterKeys)
        { }
    }
}
