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
      var oldParam = target as Param_GenericObject;

      var newParam = Instances.ComponentServer.EmitObject(UpgradeTo) as IGH_Param;

      // Wires move to the new parameter while the old one is still in the document.
      GH_UpgradeUtil.MigrateSources(oldParam, newParam);
      GH_UpgradeUtil.MigrateRecipients(oldParam, newParam);

      newParam.NickName = oldParam.NickName;

      // Attributes must be created before the pivot can be copied; ExpireLayout makes the canvas
      // recompute the layout at that pivot.
      newParam.CreateAttributes();
      newParam.Attributes.Pivot = oldParam.Attributes.Pivot;
      newParam.Attributes.ExpireLayout();

      // The index is read before the caches are cleared, so the new parameter is inserted where
      // the old one sat in draw order.
      var index = document.Objects.IndexOf(oldParam);
      document.DestroyAttributeCache();
      document.DestroyObjectTable();
      document.RemoveObject(oldParam, false);
      document.AddObject(newParam, false, index);

      return newParam;
    }

    /// <summary>
    /// Version number of the upgrader.
    /// </summary>
    public virtual DateTime Version => new DateTime(2023, 2, 15, 16, 0, 0);
  }
}
