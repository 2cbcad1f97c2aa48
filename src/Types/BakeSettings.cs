/*
 * Holds the choices used when baking: how name clashes are resolved for block definitions,
 * dimension styles and materials, plus two switches, AutoManifest and AutoPush. A preset
 * constructor fills these from a named preset. SelreToBakeSettingsGoo wraps one instance so it can
 * travel through Grasshopper, and its Duplicate returns an independent copy.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using rhDoc = Rhino.RhinoDoc;

namespace SelreTo.Types
{
    public class BakeSettings
    {
        /// <summary>
        /// Has no initializer, so unless a preset sets it, it holds the default value of
        /// ResolveDuplicateNameMethod. The other two start at UseExisting.
        /// </summary>
        public ResolveDuplicateNameMethod DuplicateBlockNameMethod;
        public ResolveDuplicateNameMethod DuplicateDimStyle = ResolveDuplicateNameMethod.UseExisting;
        public ResolveDuplicateNameMethod DuplicateMaterial = ResolveDuplicateNameMethod.UseExisting;
        public bool AutoManifest;
        public bool AutoPush;

        public BakeSettings()
        {
        }

        public BakeSettings(BakeSettingPresets preset)
        {
            switch (preset)
            {
                // Any preset not listed below keeps the field initializers, which is the same
                // state the parameterless constructor gives.
                default:
                    return;
                // Moderate resolves clashes the same way as Safest, by throwing, but turns
                // AutoManifest and AutoPush on.
                case BakeSettingPresets.Moderate:
                    DuplicateBlockNameMethod = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateDimStyle = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateMaterial = ResolveDuplicateNameMethod.ThrowError;
                    AutoManifest = true;
                    AutoPush = true;
                    return;
                // Bulldoze overwrites existing items of the same name and also turns both switches
                // on.
                case BakeSettingPresets.Bulldoze:
                    DuplicateBlockNameMethod = ResolveDuplicateNameMethod.Overwrite;
                    DuplicateDimStyle = ResolveDuplicateNameMethod.Overwrite;
                    DuplicateMaterial = ResolveDuplicateNameMethod.Overwrite;
                    AutoPush = true;
                    AutoManifest = true;
                    return;
                // Safest and Custom share one branch, so Custom starts from exactly the Safest
                // values.
                case BakeSettingPresets.Safest:
                case BakeSettingPresets.Custom:
                    DuplicateBlockNameMethod = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateDimStyle = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateMaterial = ResolveDuplicateNameMethod.ThrowError;
                    AutoManifest = false;
                    AutoPush = false;
                    return;
            }
        }
    }

    public class SelreToBakeSettingsGoo : GH_Goo<BakeSettings>
    {
        /// <summary>
        /// The copy holds its own BakeSettings, so changing a field through one goo leaves the
        /// other as it was.
        /// </summary>
        public SelreToBakeSettingsGoo(SelreToBakeSettingsGoo initSettings)
        {
            var s = initSettings.m_value;
            m_value = new BakeSettings { DuplicateBlockNameMethod = s.DuplicateBlockNameMethod, DuplicateDimStyle = s.DuplicateDimStyle,
                DuplicateMaterial = s.DuplicateMaterial, AutoManifest = s.AutoManifest, AutoPush = s.AutoPush };
        }

        /// <summary>
        /// Stores the given instance itself, so changes made through the caller's reference show up
        /// in this goo. Duplicate goes through the copy constructor instead and gives an
        /// independent copy.
        /// </summary>
        public SelreToBakeSettingsGoo(BakeSettings bakeSettings)
        {
            m_value = bakeSettings;
        }

        public override IGH_Goo Duplicate()
        {
            return new SelreToBakeSettingsGoo(this);
        }

        public override string ToString()
        {
            return "Bake Settings";
        }

        public override bool IsValid => true;

        public override string TypeName => "BakeSettings";

        public override string TypeDescription => "BakeSettings";
    }
}
