/*
 * Swaps obsolete Grasshopper components for their replacements, with each class naming one old
 * component id (UpgradeFrom) and the id it becomes (UpgradeTo). Most classes supply only that Guid
 * pair and leave the swap to the base upgrader. Upgrade_DuplicateData also carries one stored
 * boolean setting across the swap. It reads the value from the old object through reflection, lets
 * the base class produce the new object, then writes the value and a matching message onto it.
 */
using System;
using System.Reflection;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Both ids must stay as they are, because UpgradeFrom has to match the id of the obsolete
    /// component and UpgradeTo the id of its replacement. Each getter builds a new Guid from the
    /// string on every read.
    /// </summary>
    public class UpgradeRefType : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("633cd6b6-54da-485e-8540-c687306f76fa"); }
        public override Guid UpgradeTo { get => new Guid("40f44a9d-40aa-4196-96a7-c927d53a73b6"); }
    }


    public class UpgradeRefKeyValue : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("c88c209d-a303-4e5d-b897-1b7b870b61f0"); }
        public override Guid UpgradeTo { get => new Guid("febb015c-bcf2-41c9-bbf9-bc5b8c8cfa63"); }
    }


    public class UpgradeDefColor : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("4d56f12a-53ed-42b8-803b-ff66c85a4d6b"); }
        public override Guid UpgradeTo { get => new Guid("8ff730e1-8633-4629-a027-0abc243877bd"); }
    }


    public class Upgrade_GetRhinoAttributes : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("cd946524-7e5d-47ae-9206-df4bb3835a30"); }
        public override Guid UpgradeTo { get => new Guid("cd005ca9-63d2-4c0e-a667-8aea1aa85c52"); }
    }


    public class Upgrade_GetAllKeysValues : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("f77049e8-9b33-40eb-925c-b85c10a7b7fc"); }
        public override Guid UpgradeTo { get => new Guid("b3a1317d-4e0c-43a1-b3a5-200f8b81d8ea"); }
    }


    public class Upgrade_GetUserValue : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("214d226d-90dc-4362-aeab-1282b865d20d"); }
        public override Guid UpgradeTo { get => new Guid("21d06ea1-0fcd-4728-8f2e-a4ab311d2bd0"); }
    }


    public class Upgrade_ModRhinoAtt : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("58c53dd4-667c-4f2a-9cd5-b4aeb85afc47"); }
        public override Guid UpgradeTo { get => new Guid("c75526b4-8580-45c3-8def-308afd13c92f"); }
    }


    public class Upgrade_RemoveRhinoAtt : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("f258740f-4aef-4690-9a49-47adf928eb94"); }
        public override Guid UpgradeTo { get => new Guid("ff26e04e-feb1-4be9-8366-f8081f6a786b"); }
    }


    public class Upgrade_ImportLinkedBlock : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("44088360-bfb8-4431-bbab-3fd8275dd871"); }
        public override Guid UpgradeTo { get => new Guid("ecfc0d0c-d460-4ced-9e00-14a678375497"); }
    }


    public class Upgrade_ListDocumentBlocks : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("05b70815-5c3d-49f4-97e9-13928c383c70"); }
        public override Guid UpgradeTo { get => new Guid("2169a2c7-8eb2-41b9-9292-76d4a626a167"); }
    }


    public class Upgrade_CleanParallel : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("67ae3b21-6c45-4da1-8c7e-5fd594f246ab"); }
        public override Guid UpgradeTo { get => new Guid("b1c12861-e70a-4e40-b41b-5dbd89b39f13"); }
    }


    public class Upgrade_CreateTree : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("2bf4104d-6edc-443e-981f-dcef44e7b53c"); }
        public override Guid UpgradeTo { get => new Guid("94d51d65-9a03-47d7-aba6-3847b9067e30"); }
    }

    /// <summary>
    /// Derives from the variable-parameter swap base rather than the plain one used by the other
    /// classes here, and adds an Upgrade override on top of it.
    /// </summary>
    public class Upgrade_DuplicateData : SelreTo_VariableParamSwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("1630bf92-7fdf-48b0-90f5-8e151014db7b"); }
        public override Guid UpgradeTo { get => new Guid("FC5E2AF7-AC33-445A-A114-6ED6F9A16921"); }

        /// <summary>
        /// Wraps the base swap so the boolean stored under the key "Clean Tree" survives it. For
        /// example, an old object saved with false yields a new object holding false and showing
        /// "No Clean". An object that never stored the key reads the default true and shows "Clean
        /// Tree".
        /// </summary>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Hack approach to clean setting
            bool clean = (bool)s_getValue.Invoke(target, new object[] { "Clean Tree", true });

            // The setting is read from target before this call, so it comes from the old object.
            // If the result is null, no new object exists and nothing is written.
            var new_obj = base.Upgrade(target, document);

            if (new_obj != null)
            {
                s_setValue.Invoke(new_obj, new object[] { "Clean Tree", clean });
                if (new_obj is GH_Component component)
                {
                    // The message mirrors the copied value, so the component on the canvas shows
                    // the same state the setting holds.
                    component.Message = clean ? "Clean Tree" : "No Clean";
                }
            }

            return new_obj;
        }

        /// <summary>
        /// Both members are looked up once per type by the exact signature (string, bool), which
        /// picks the boolean overload of the non-public GetValue and SetValue methods. Each is
        /// invoked with the object as the instance and the key plus a value as arguments.
        /// </summary>
        private static readonly MethodInfo s_getValue = typeof(GH_DocumentObject).GetMethod("GetValue", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(bool) }, null);
        private static readonly MethodInfo s_setValue = typeof(GH_DocumentObject).GetMethod("SetValue", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(bool) }, null);
    }


    public class Upgrade_BakeLayer : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom { get => new Guid("33dbf6e4-e981-4330-98b3-a70942ec6245"); }
        public override Guid UpgradeTo { get => new Guid("3b638f29-566a-45fa-802e-a92d0d64a8df"); }
    }
}
