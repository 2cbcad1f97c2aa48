using System;
using Grasshopper.Kernel;

namespace SelreTo.Types.Upgraders
{
  /// <summary>
  /// Replaces a component with the UpgradeTo component, letting the library carry over its
  /// connections, then trims the " (R6)" suffix from the nickname.
  /// </summary>
  public abstract class SelreTo_SwapUpgrader : IGH_UpgradeObject
  {
    /// <summary>
    /// The ID of the object that this component migrates from.
    /// This can be an existing grasshopper component (1.0)
    /// or one of your own components (0.x).
    /// </summary>
    public abstract Guid UpgradeFrom { get; }

    /// <summary>
    /// The ID of the object that this component migrates to.
    /// This must be an existing component (1.0) and normally
    /// your own components (0.x).
    /// </summary>
    public abstract Guid UpgradeTo { get; }

    public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
    {
      var c = GH_UpgradeUtil.SwapComponents(target as IGH_Component, UpgradeTo, true);
      if (c.NickName.EndsWith("(R6)"))
        c.NickName = c.NickName.Substring(0, c.NickName.Length - 5);
      return c;
    }

    /// <summary>
    /// Version number of the upgrader.
    /// </summary>
    public virtual DateTime Version => new DateTime(2023, 2, 15, 16, 0, 0);
  }
}
