using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace SelreTo.Types.Upgraders
{
  /// <summary>
  /// Replaces a generic object parameter with the UpgradeTo parameter at the same canvas position
  /// and object index.
  /// </summary>
  public abstract class SelreTo_ParamUpgrader : IGH_UpgradeObject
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
      var p1 = target as Param_GenericObject;

      var p2 = Instances.ComponentServer.EmitObject(UpgradeTo) as IGH_Param;

      // Wires move to the new parameter while the old one is still in the document.
      GH_UpgradeUtil.MigrateSources(p1, p2);
      GH_UpgradeUtil.MigrateRecipients(p1, p2);

      p2.NickName = p1.NickName;

      // Attributes must be created before the pivot can be copied; ExpireLayout makes the canvas
      // recompute the layout at that pivot.
      p2.CreateAttributes();
      p2.Attributes.Pivot = p1.Attributes.Pivot;
      p2.Attributes.ExpireLayout();

      // The index is read before the caches are cleared, so the new parameter is inserted where
      // the old one sat in draw order.
      var index = document.Objects.IndexOf(p1);
      document.DestroyAttributeCache();
      document.DestroyObjectTable();
      document.RemoveObject(p1, false);
      document.AddObject(p2, false, index);

      return p2;
    }

    /// <summary>
    /// Version number of the upgrader.
    /// </summary>
    public virtual DateTime Version => new DateTime(2023, 2, 15, 16, 0, 0);
  }
}
