/*
 * Supplies the Grasshopper assembly metadata for this plugin library: display name, icon,
 * description, a fixed identifier and author fields, each returned by a read-only property
 * override that Grasshopper reads when loading the library.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace SelreTo
{
    /// <summary>
    /// Grasshopper finds this GH_AssemblyInfo subclass inside the library and queries its
    /// properties; it holds no state of its own.
    /// </summary>
    public class SelreToInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "selreTo";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return Properties.Resources.Selreto_Logo;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "Provides components for baking, modifying, and referencing Rhino objects with user defined attributes.";
            }
        }
        public override Guid Id
        {
            get
            {
                // A new Guid is built on each call, but from a constant string, so the library's
                // identity never changes between calls or builds.
                return new Guid("{C7C8A32D-27AE-4BA2-B4F8-7AAB9DCC8F86}");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "selreTo";
            }
        }
        public override string AuthorContact
        {
            get
            {
                return "";
            }
        }

        public override string Version
        {
            get
            {
                return "5.4.1";
            }
        }
    }
}
