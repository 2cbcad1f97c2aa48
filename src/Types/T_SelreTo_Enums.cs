/*
 * Declares enumerations for handling name clashes, for kinds of document event, and for bake
 * setting presets.
 */
using SelreTo.Utilities;

namespace SelreTo.Types
{
    public enum ResolveDuplicateNameMethod
    {
        ThrowError,
        Overwrite,
        UseExisting,
        AddSuffix,
    }

    internal enum EventType
    {
        None,
        DocumentChanged,
        Material,
        Layer,
        DimStyle,
        InstanceDefinition,
        WorksessionModelAdded,
    }

    public enum BakeSettingPresets
    {
        Safest,
        Custom,
        Moderate,
        Bulldoze,
    }
}
