// Stand-in for Grasshopper's special objects (Grasshopper.Kernel.Special): the value list and the
// group. Written from the calls that selreTo makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Special
{
    /// <summary>
    /// One entry of a value list: a name shown and an expression that gives its value.
    /// </summary>
    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; set; }

        public string Expression { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// A quoted expression is text, else a number or a boolean, else the text itself.
        /// </summary>
        public IGH_Goo Value
        {
            get
            {
                string e = (Expression ?? "").Trim();
                if (e.Length >= 2 && e.StartsWith("\"") && e.EndsWith("\"")) return new GH_String(e.Substring(1, e.Length - 2));
                if (double.TryParse(e, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return new GH_Number(d);
                if (bool.TryParse(e, out bool b)) return new GH_Boolean(b);
                return new GH_String(e);
            }
        }
    }

    /// <summary>
    /// A list of named values; its output is the selected item, or the first when none is.
    /// </summary>
    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList()
            : base(new GH_InstanceDescription("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input"))
        { }

        public override Guid ComponentGuid => new Guid("7A0C6C2B-4D8E-4B4B-9E60-0F6A2C7D1E35");

        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();

        public IEnumerable<GH_ValueListItem> SelectedItems
        {
            get
            {
                var selected = ListItems.Where(i => i.Selected).ToList();
                return selected.Count > 0 ? selected : ListItems.Take(1);
            }
        }

        protected override void CollectVolatileData_Custom()
        {
            m_data.AppendRange(SelectedItems.Select(i => i.Value), new GH_Path(0));
        }
    }

    /// <summary>
    /// A named set of canvas objects, by their instance ids.
    /// </summary>
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group()
            : base(new GH_InstanceDescription("Group", "Group", "A group of objects", "Params", "Util"))
        { }

        public override Guid ComponentGuid => new Guid("3C8F2A61-97B5-4D1E-A0C4-5E2B8D9F7A13");

        public List<Guid> ObjectIDs { get; } = new List<Guid>();

        public void AddObject(Guid id)
        {
            if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id);
        }

        /// <summary>
        /// The objects in the group and in the groups inside it.
        /// </summary>
        public List<IGH_DocumentObject> ObjectsRecursive()
        {
            var result = new List<IGH_DocumentObject>();
            foreach (var obj in ObjectIDs.Select(id => OnPingDocument()?.FindObject(id, true)).Where(o => o != null))
            {
                if (obj is GH_Group inner && inner != this) result.AddRange(inner.ObjectsRecursive());
                else result.Add(obj);
            }
            return result;
        }

        public override void CreateAttributes()
        {
            m_attributes = new Attributes.GH_GroupAttributes(this);
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_GroupAttributes : GH_Attributes<Special.GH_Group>
    {
        public GH_GroupAttributes(Special.GH_Group owner) : base(owner) { }

        protected override void Layout() { }
    }
}
