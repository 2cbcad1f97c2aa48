using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace SelreTo.Types.Upgraders
{
  public abstract class SelreTo_VariableParamSwapUpgrader : IGH_UpgradeObject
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

    /// <summary>
    /// Copies connections by position, not by name, after growing the new component to at least as
    /// many inputs as the old one had.
    /// </summary>
    public virtual IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
    {
      var component = target as IGH_Component;
      if (component == null) return null;
      int numberOfInputs = component.Params.Input.Count;
      var sources = new List<List<IGH_Param>>();
      var recipients = new List<List<IGH_Param>>();
      for (int j = 0; j < component.Params.Input.Count; j++)
        sources.Add(component.Params.Input[j].Sources.ToList());
      for (int i = 0; i < component.Params.Output.Count; i++)
        recipients.Add(component.Params.Output[i].Recipients.ToList());
      var newComponent = GH_UpgradeUtil.SwapComponents(component, UpgradeTo, false);
      if (newComponent == null) return null;
      IGH_VariableParameterComponent newComponentVar = newComponent as IGH_VariableParameterComponent;
      // New inputs are appended one at a time at the end until the count matches the old input
      // count.
      while (newComponent.Params.Input.Count < numberOfInputs)
      {
        int count = newComponent.Params.Input.Count;
        IGH_Param param = newComponentVar.CreateParameter(GH_ParameterSide.Input, count);
        newComponent.Params.RegisterInputParam(param, count);
      }
      // Maintenance and the change notice run after registration so the added parameters are set
      // up before any wires are moved.
      newComponentVar.VariableParameterMaintenance();
      newComponent.Params.OnParametersChanged();
      // Both loops stop at the shorter list; extra old wires are dropped, and new parameters
      // beyond the old count stay unwired.
      for (int i = 0; i < sources.Count && i < newComponent.Params.Input.Count; i++)
      {
        GH_UpgradeUtil.MigrateSources(sources[i], newComponent.Params.Input[i]);
      }
      for (int i = 0; i < recipients.Count && i < newComponent.Params.Output.Count; i++)
        GH_UpgradeUtil.MigrateRecipients(recipients[i], newComponent.Params.Output[i]);
      return newComponent;
    }

    /// <summary>
    /// Version number of the upgrader.
    /// </summary>
    public virtual DateTime Version => new DateTime(2023, 2, 15, 16, 0, 0);
  }
}
