/*
 * Base for Grasshopper filter components that keep or drop items of a primary list and carry extra
 * parallel streams through the same selection. Two toggles set inversion and whether rejected
 * items become nulls. Before each solve, every input from index 2 on must match input 1's tree
 * structure. FilterParallelStreams then copies, item by item, the co-data whose primary item
 * survived. Extra inputs and outputs from index 2 upward are added and removed together, so input
 * i pairs with output i.
 */
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Convert = System.Convert;

namespace SelreTo.Types.Components
{
	public abstract class SelreToFilterComponent : SelreToComponent, IGH_VariableParameterComponent
	{
		protected bool inputsAreValid;
		protected bool ReturnNulls => booleanToggles[1].State;
		protected bool Invert => booleanToggles[0].State;

		protected SelreToFilterComponent(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory)
		{
			// The order of these calls fixes the toggle indices read by Invert (0) and ReturnNulls
			// (1).
			AddToggleState("invertFilter", "Invert filter", "", "Invert", "When checked, objects that satisfy the filter will be removed and all other objects will remain.", false);
			AddToggleState("returnNulls", "Return Nulls", "", "Return Nulls", "When checked, objects that would be filtered out will be replaced with nulls. If unchecked, they will simply be removed from the input.", false);
		}

		public void FilterParallelStreams(List<IGH_GeometricGoo> originalList, List<IGH_GeometricGoo> finalList, IGH_DataAccess DA)
		{
			for (var input = 2; input < Params.Input.Count; input++)
			{
				var coData = new List<IGH_Goo>();
				DA.GetDataList(input, coData);

				var finalData = new List<IGH_Goo>();
				GH_Structure<IGH_Goo> finalOutput = new GH_Structure<IGH_Goo>();

				for (var geom = 0; geom < originalList.Count; geom++)
				{
					// A co-data item is kept when the primary item at the same index is in
					// finalList. For example, original [a,b,c], final [a,c] and co [x,y,z] give
					// [x,z], or [x,null,z] when ReturnNulls is on.
					if (finalList.Contains(originalList[geom])) finalData.Add(coData[geom]);
					else if (ReturnNulls) finalData.Add(null);
				}
				// The branch path comes from output 1 for this iteration, so each parallel output
				// lines up with the primary output. The tree is written to the output with the
				// same index as the input.
				finalOutput.AppendRange(finalData, Params.Output[1].VolatileData.Paths[DA.Iteration]);
				DA.SetDataTree(input, finalOutput);
			}
		}

		protected override void BeforeSolveInstance()
		{
			base.BeforeSolveInstance();

			// This is reset on every solve, and any mismatched stream clears it. Stream numbers
			// are i-1, matching the nicknames.
			inputsAreValid = true;
			for (var i = 2; i < Params.Input.Count; i++)
			{
				if (!Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[1]))
				{
					AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Parallel streams must have the same tree structure as the primary. Stream {i - 1} does not.");
					inputsAreValid = false;
				}
			}
		}

		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			// Only inputs after the first two can be added, up to 10 inputs in all.
			return (side != GH_ParameterSide.Output && index > 1 && Params.Input.Count < 10);
		}

		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			return (side != GH_ParameterSide.Output && Params.Input.Count > 2 && index > 1);
		}

		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			var newParam = new Param_GenericObject();
			// Each new input gets an output at the same index, keeping the input/output pairing.
			Params.RegisterOutputParam(newParam, index);
			return new Param_GenericObject() { NickName = string.Empty };
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			Params.UnregisterOutputParameter(Params.Output[index]);
			return true;
		}

		public void VariableParameterMaintenance()
		{
			// Names are renumbered from position, so they stay sequential after an insert or
			// removal.
			for (var i = 2; i <= Params.Input.Count - 1; i++)
			{
				var param = Params.Input[i];
				param.Name = "Secondary Data " + Convert.ToString(i - 1);
				param.NickName = Convert.ToString(i - 1);
				param.Description = "Optional list of branches to filter synchronously";
				param.Access = GH_ParamAccess.list;
				param.Optional = true;
			}

			for (var i = 2; i <= Params.Output.Count - 1; i++)
			{
				Params.Output[i].Name = "Secondary Data " + Convert.ToString(i - 1);
				Params.Output[i].NickName = Convert.ToString(i - 1);
				Params.Output[i].Description = "Synchronous data in " + Convert.ToString(i - 1);
				Params.Output[i].Access = GH_ParamAccess.tree;
			}
		}
	}
}
