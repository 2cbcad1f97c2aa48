using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary> Upgrade the old dimension components to use the new dim style format</summary>
    public class Upgrade_AddLinearDim : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("dd8adea0-2aec-45eb-9709-4c061d055935");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("DC43C1BF-36AC-431C-9C89-7D983723CB79");
    }
    
    /// <summary> Upgrade the old dimension components to use the new dim style format</summary>
    public class Upgrade_AddAngDim : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("ff0714aa-18d8-4d4d-a6a2-3180e2892539");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("59120A68-322D-4613-9C16-69A1609BC7CA");
    }
    
    /// <summary>
    /// Upgrades the old hatch component to the new one by a plain swap.
    /// </summary>
    public class Upgrade_AddHatch : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("83b2778c-19e9-4238-9949-82d9655302e4");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("1DC226DA-1214-40A9-9708-3E2AB8917594");
    }
    
    /// <summary> Upgrade the old dimension components to use the new dim style format</summary>
    public class Upgrade_AddLeader : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("97e44e9e-d181-4285-8922-8fd4ba6aff90");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("0B82CD66-C725-415B-A5E4-66B63C952518");
    }

    /// <summary> Upgrades the old AutoGraph data descriptor to the new SelreTo data descriptor</summary>
    public class UpgradeAutoGraphDataDesc : SelreTo_ParamUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("1f236b21-abc9-4888-b622-98afdf08d15f");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("5BD835D3-A4C1-4922-839B-3A9EBEB78B67");
    }
    
    /// <summary> Upgrades the old SelreTo data descriptor to the new SelreTo data descriptor</summary>
    public class UpgradeSelreToDataDesc : SelreTo_ParamUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("d56d9dc8-d811-4aea-876b-171460ce6004");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("5BD835D3-A4C1-4922-839B-3A9EBEB78B67");
    }

    /// <summary> Upgrade the old Reference layer parameter to the new one</summary>
    public class UpgradeRefLayer : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("fbef6069-523d-427d-94b3-91495fd64c23");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("ba27bdb1-e99e-4d4d-9228-24aa0c27d613");
    }
    
    /// <summary> Upgrade Reference name to make old param unlisted </summary>
    public class UpgradeRefName : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("b261713e-0681-46d9-af9e-42a94b84354f");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("60a419bb-fb33-4795-b8c2-76725246fb8f");
    }
    
    /// <summary> Upgrade Reference bake name to make old param unlisted </summary>
    public class UpgradeRefBakeName : SelreTo_SwapUpgrader
    {
        /// <summary> Old component ID </summary>
        public override Guid UpgradeFrom => new("3c9236f6-181d-4550-a225-2b33140d0d5c");
        /// <summary> New component ID </summary>
        public override Guid UpgradeTo => new("da7236cb-834f-4078-9d8f-6d98450b0e28");
    }
}
