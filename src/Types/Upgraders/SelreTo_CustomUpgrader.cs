using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace SelreTo.Types.Upgraders
{
  /// <summary>
  /// Swaps a component for its newer version and rewires connections by parameter name; an entry in
  /// the maps takes a new name to the old name it replaces.
  /// </summary>
  public abstract class SelreTo_CustomUpgrader : IGH_UpgradeObject
  {
    public Dictionary<string, List<IGH_Param>> inputDictionary = new Dictionary<string, List<IGH_Param>>();
    internal Dictionary<string, List<IGH_Param>> outputDictionary = new Dictionary<string, List<IGH_Param>>();
    internal Dictionary<string, string> inputMapNewToOld, outputMapNewToOld;

    private IGH_Component OldComponent;
    internal IGH_Component NewComponent;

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

    /// <summary>
    /// Perform your upgrade whatever it may be.
    /// </summary>
    public virtual IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
    {
      // Subclasses may fill the maps before this runs; a null map is treated as having no renames.
      if (inputMapNewToOld == null) inputMapNewToOld = new Dictionary<string, string>();
      if (outputMapNewToOld == null) outputMapNewToOld = new Dictionary<string, string>();

      OldComponent = target as IGH_Component;
      // Wires are recorded by name before the swap, because the old component's parameters stop
      // being reachable once it is replaced; duplicate parameter names would make ToDictionary
      // throw.
      inputDictionary = OldComponent.Params.Input.ToDictionary(inputParam => inputParam.Name, inputParam => inputParam.Sources.ToList());
      outputDictionary = OldComponent.Params.Output.ToDictionary(outputParam => outputParam.Name, outputParam => outputParam.Recipients.ToList());
      NewComponent = GH_UpgradeUtil.SwapComponents(OldComponent, UpgradeTo, false);
      // Removes the five-character suffix " (R6)" from the nickname; for example, "Foo (R6)"
      // becomes "Foo".
      if (NewComponent.NickName.EndsWith("(R6)"))
        NewComponent.NickName = NewComponent.NickName.Substring(0, NewComponent.NickName.Length - 5);
      UpgradeInputs(NewComponent);
      UpgradeOutputs(NewComponent);
      return NewComponent;
    }

    /// <summary>
    /// Version number of the upgrader.
    /// </summary>
    public virtual DateTime Version => new DateTime(2023, 3, 7);

    internal void UpgradeInputs(IGH_Component newComponent)
    {
      foreach (var newComponentInput in newComponent.Params.Input)
      {
        var key = inputMapNewToOld.ContainsKey(newComponentInput.Name) ? inputMapNewToOld[newComponentInput.Name] : newComponentInput.Name;
        // New parameters with no matching old name, or whose old parameter had no wires, keep
        // their default connections.
        if (!inputDictionary.ContainsKey(key) || inputDictionary[key].Count == 0) continue;
        GH_UpgradeUtil.MigrateSources(inputDictionary[key], newComponentInput);
      }
    }

    internal void UpgradeOutputs(IGH_Component newComponent)
    {
      foreach (var newComponentOutput in newComponent.Params.Output)
      {
        var key = outputMapNewToOld.ContainsKey(newComponentOutput.Name) ? outputMapNewToOld[newComponentOutput.Name] : newComponentOutput.Name;
        if (!outputDictionary.ContainsKey(key) || outputDictionary[key].Count == 0) continue;
        GH_UpgradeUtil.MigrateRecipients(outputDictionary[key], newComponentOutput);
      }
    }
  }
}
