/*
 * Upgrades obsolete components to newer ones whose parameters carry different names. Most Upgrade
 * overrides first fill inputMapNewToOld and/or outputMapNewToOld, keyed by the new parameter name
 * with the old name as the value. They then call base.Upgrade and work on the NewComponent it
 * leaves behind. After that call, some of them restore a setting read from the old component's
 * Message into a boolean toggle, hide unconnected parameters, seed an input value, or add helper
 * components to the document. The V5 classes inherit everything from their V4 counterparts except
 * UpgradeFrom.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using System.Drawing;
using Grasshopper.Kernel.Data;
using SelreTo.Types.Components;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// The maps are assigned on every call, before base.Upgrade, so that run sees this type's
    /// names. Only the three listed inputs get an entry, and no output map is set here.
    /// </summary>
    public class Upgrade_DefineAttributesV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Keys", "User Keys" },
                { "Values", "User Values" },
                { "Object Colour", "Color" }
            };

            // Upgrade
            base.Upgrade(target, document);

            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            // NewComponent is the object built by base.Upgrade. The cast to
            // SelreToPassThroughComponent above throws if the replacement is of any other type.
            // HideUnconnected is then called directly, with EventArgs.Empty in place of a real
            // event.
            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("e4292421-5ac9-4652-b400-7a42e5c0ef06");
        /// <summary>
        /// The define, modify and both deconstruct attribute upgraders all target this id, so six
        /// old ids, counting the inherited V5 ones, converge on one replacement, each with its own
        /// port map.
        /// </summary>
        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    /// <summary>
    /// Reuses the V4 port map, post-processing and target unchanged; only the source id differs.
    /// </summary>
    public class Upgrade_DefineAttributesV5 : Upgrade_DefineAttributesV4
    {
        // Component details
        public override Guid UpgradeFrom => new Guid("20A21525-F49D-4457-B791-86F7CDB13EE6");
    }


    public class Upgrade_DeconstructAttributesV5 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Attributes", "Geometry" },
            };

            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Display Colour", "Color" },
                { "Material Name", "Material" }
            };

            // Upgrade
            base.Upgrade(target, document);

            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("6A5E213C-37BB-4DC2-83BD-9CCC72D9B135");
        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    /// <summary>
    /// Differs from the V5 deconstruct upgrader only in the old input name and the source id.
    /// </summary>
    public class Upgrade_DeconstructAttributesV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Attributes", "Referenced Geometry or Attributes" },
            };

            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Display Colour", "Color" },
                { "Material Name", "Material" }
            };

            // Upgrade
            base.Upgrade(target, document);

            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("c0075dfd-f49e-4b7e-a928-e8ddadea8aae");
        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    public class Upgrade_ModifyAttributesV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Attributes", "Referenced Geometry or selreTo Attributes" },
                { "Keys", "User Keys" },
                { "Values", "User Values" },
                { "Object Colour", "Color" }
            };

            // Upgrade
            base.Upgrade(target, document);

            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("{2ebff663-2ae2-4593-8b5d-20e8414a0158}");
        /// <summary>
        /// This id is written with braces, which Guid parsing accepts as the same value.
        /// </summary>
        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    public class Upgrade_ModifyAttributesV5 : Upgrade_ModifyAttributesV4
    {
        // Component details
        public override Guid UpgradeFrom => new Guid("C62673E4-31C6-4DB0-9BF1-A183D7BFF935");
    }

    /// <summary>
    /// Five layer inputs are renamed; for example, the old "Name" input now maps to "Full Path".
    /// </summary>
    public class Upgrade_DefineLayerV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Full Path", "Name" },
                { "Display Colour", "Color" },
                { "Print Width", "Line Thickness" },
                { "Print Colour", "Plot Color" },
                { "Material Name", "Material" }
            };

            // Upgrade
            base.Upgrade(target, document);

            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("a0188226-c749-43ff-8622-dc57dc76b339");
        public override Guid UpgradeTo => new Guid("5d34755c-b027-4171-864c-7e244ce3ec28");
    }

    public class Upgrade_DefineLayerV5 : Upgrade_DefineLayerV4
    {
        // Component details
        public override Guid UpgradeFrom => new Guid("B243E218-53D0-406B-A787-CBEB312C5ACA");
    }

    /// <summary>
    /// This class has no Upgrade override, so the base upgrade runs without any port map being
    /// assigned here. Upgrade_Bake below works the same way.
    /// </summary>
    public class Upgrade_GetSelreToAtt : SelreTo_CustomUpgrader
    {
        // Component details
        public override Guid UpgradeFrom => new Guid("7ef341f1-de2a-43ef-8fda-c7fcf8a40feb");
        public override Guid UpgradeTo => new Guid("c94520af-6b18-4fb5-933f-ff072f46da2f");
    }

    public class Upgrade_Bake : SelreTo_CustomUpgrader
    {
        // Component details
        public override Guid UpgradeFrom => new Guid("772378d0-45f9-40a5-875a-8dff08bfe315");
        public override Guid UpgradeTo => new Guid("952406ae-3c7c-4bec-9f73-13b48f514fcf");
    }

    public class Upgrade_DeconstructBlock : SelreTo_CustomUpgrader
    {
        /// <summary>
        /// Replaces the old component with the new one plus two helper components. The pivot,
        /// object count and Message are all read before base.Upgrade, while the old component is
        /// still the one being read. The count later sets the table positions where the helpers are
        /// inserted.
        /// </summary>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old_component = (GH_Component)target;
            PointF location = old_component.Attributes.Pivot;
            int obj_count = document.ObjectCount;

            // A Message of exactly "Recursive" sets toggle 0 of the new component to true; any
            // other text, or none, sets it to false.
            bool recursive = old_component.Message == "Recursive";

            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Transform", "Plane" },
            };

            base.Upgrade(target, document);

            ((SelreToComponent)NewComponent).SetBooleanToggle(0, recursive);

            // Instance some new components...
            var comp1 = (GH_Component)Instances.ComponentServer.EmitObject(new Guid("610e689b-5adc-47b3-af8f-e3a32b7ea341"));
            // The attributes must be created before Pivot can be set. ExpireLayout makes them
            // recompute at the new position.
            comp1.CreateAttributes();
            location.X += 200;
            comp1.Attributes.Pivot = location;
            comp1.Attributes.ExpireLayout();

            var comp2 = (GH_Component)Instances.ComponentServer.EmitObject(new Guid("17b7152b-d30d-4d50-b9ef-c9fe25576fc2"));
            comp2.CreateAttributes();
            // location is one shared value shifted in place, so comp2 lands 100 to the right of
            // the original pivot. For example, with a pivot X of 50, comp1 goes to 250 and comp2
            // to 150.
            location.X -= 100;
            comp2.Attributes.Pivot = location;
            comp2.Attributes.ExpireLayout();

            // ...migrate connection...
            var recipient_grabber = NewComponent.Params.Output[1];
            var source_grabber = comp1.Params.Output[0];
            // Moves the existing downstream links of NewComponent output 1 onto comp1 output 0, so
            // former consumers now read comp1's result.
            GH_UpgradeUtil.MigrateRecipients(recipient_grabber, source_grabber);
            // comp1 then takes NewComponent output 1 on its input 1 and comp2's output on its
            // input 0, which places comp1 between the new component and those consumers.
            comp1.Params.Input[1].Sources.Add(NewComponent.Params.Output[1]);
            comp1.Params.Input[0].Sources.Add(comp2.Params.Output[0]);

            // ...add to document.
            document.DestroyAttributeCache();
            // The caches are dropped before the inserts. The insert indices obj_count and
            // obj_count + 1 come from the count taken before the upgrade ran.
            document.DestroyObjectTable();
            document.AddObject(comp1, true, obj_count);
            document.AddObject(comp2, true, obj_count + 1);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("4ce65b8a-ef44-4b3d-96cc-c3d9aaf73b29");
        public override Guid UpgradeTo => new Guid("4dc635bf-da73-4849-a009-b784d1bbd4b5");
    }

    public class Upgrade_DefineBlock : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Block Definition", "Block" },
            };

            // Upgrade
            base.Upgrade(target, document);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("52048c46-5fd4-4e5c-aec5-22e09c3ad658");
        public override Guid UpgradeTo => new Guid("5f01981b-73f6-4485-91b6-59aed4f64d05");
    }

    public class Upgrade_InsertBlock : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Block Name", "BlockName" },
                { "Plane", "Source Plane" }
            };

            // Upgrade
            base.Upgrade(target, document);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("6a9b71fd-0d46-407b-8da4-1e8e5a9946a6");
        public override Guid UpgradeTo => new Guid("a3864a75-9cfd-4403-a3b8-c81076e60d1e");
    }

    public class Upgrade_ListBlockFolder : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            inputMapNewToOld = new Dictionary<string, string>()
            {
                { "Folder", "Path of Folder" }
            };

            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Files", "Name" }
            };

            // Upgrade
            base.Upgrade(target, document);

            // Seeds input 1 with the single value "*.3dm" at branch {0}, index 0. Because the
            // index is fixed, the target must keep that parameter at position 1.
            NewComponent.Params.Input[1].AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, "*.3dm");

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("3618d5bc-4715-4dac-9c21-1a80b99ed460");
        public override Guid UpgradeTo => new Guid("c2716c5f-5797-4673-9435-1688efbbae61");
    }

    public class Upgrade_RefBlockName : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Block Instances", "Block" },
            };

            // Read from the old component before the swap. A Message of "All" turns toggle 1 of
            // the new component on; anything else turns it off.
            bool getNestedBlocks = ((GH_Component)target).Message == "All";

            // Upgrade
            base.Upgrade(target, document);

            ((SelreToComponent)NewComponent).SetBooleanToggle(1, getNestedBlocks);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("cacfd440-9a00-4571-b2cd-476d635fb0f4");
        public override Guid UpgradeTo => new Guid("773f97ed-f9e3-4c9c-aca9-fc5062dfc61f");
    }

    /// <summary>
    /// This filter upgrader and the next two differ only in their ids. Each renames the old output
    /// "Geometry" to "Included Geometry" and assigns no input map.
    /// </summary>
    public class Upgrade_FilterLayer : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Included Geometry", "Geometry" },
            };

            // Upgrade
            base.Upgrade(target, document);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("6fd4cd6b-fbc6-49b4-9748-9acdda5ebabb");
        public override Guid UpgradeTo => new Guid("626ab3b4-358e-4223-a425-449222e78d98");
    }


    public class Upgrade_FilterName : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Included Geometry", "Geometry" },
            };

            // Upgrade
            base.Upgrade(target, document);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("54069b87-be43-41bb-8e56-57fd92be9fc0");
        public override Guid UpgradeTo => new Guid("1706a906-cf60-4290-a458-4bd7d7de5ab6");
    }

    public class Upgrade_FilterType : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Included Geometry", "Geometry" },
            };

            // Upgrade
            base.Upgrade(target, document);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("397636b3-96e5-4640-8962-178e92533c4c");
        public override Guid UpgradeTo => new Guid("8f3db753-d59c-4b9d-89e1-cef927ad5f0f");
    }

    /// <summary>
    /// Renames only the output "Geo" to "Geometry". The upper-case target id parses to the same
    /// Guid as its lower-case form.
    /// </summary>
    public class Upgrade_FilterUserAtt : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Setup ports
            outputMapNewToOld = new Dictionary<string, string>()
            {
                { "Geometry", "Geo" },
            };

            // Upgrade
            base.Upgrade(target, document);

            return NewComponent;
        }

        // Component details
        public override Guid UpgradeFrom => new Guid("32bcc754-de29-46b9-bf31-ed3bd4a5acf0");
        public override Guid UpgradeTo => new Guid("DD9CC658-951A-44FE-AD6A-E34135C6FC3D");
    }
}
