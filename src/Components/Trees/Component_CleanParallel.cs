/*
 * Cleans a primary data tree and applies the same cleaning, keyed to the primary tree, to any
 * number of secondary trees so their branches stay aligned. SolveInstance reads input 0 and passes
 * it to Utilities.Trees.CleanParallel as both the reference and the data. It then repeats the call
 * for each further input with the primary tree as reference, and writes each result to the output
 * of the same index. The variable-parameter members keep inputs and outputs paired one to one:
 * adding an input also registers an output at that index, removing one unregisters its output, and
 * maintenance renumbers both sides.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;

using SelreTo.Types.Components;
using System.Drawing;
using SelreTo.Utilities;
using System.Linq;
using Grasshopper.Kernel.Special;

namespace SelreTo.Components.Trees
{
    public class Component_CleanParallel : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_CleanParallel()
          : base("Clean Parallel", "CleanP", "Clean the primary data tree and output all respective secondary objects per item", "selreTo", "07 Trees")
        {
            // SolveInstance passes booleanToggles[0].State to every CleanParallel call, so the
            // primary tree and all secondary trees are cleaned with the same remove-empty setting.
            AddToggleState("removeEmpty", "Remove Empty Branches", "", "Remove Empty", "When checked, empty branches will be removed.", false);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Primary data tree to graft", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to clean synchronously", GH_ParamAccess.tree);
            // Optional so the component still solves with nothing connected here; an unconnected
            // secondary input fails GetDataTree and is skipped by the loop in SolveInstance.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Cleaned primary data stream", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Primary data access
            GH_Structure<IGH_Goo> primaryData = new GH_Structure<IGH_Goo>();
            // Without primary data the method returns before any secondary input is read, so every
            // output stays empty.
            if (!DA.GetDataTree(0, out primaryData)) { return; }
            GH_Structure<IGH_Goo> primaryOut = Utilities.Trees.CleanParallel(primaryData, primaryData, booleanToggles[0].State);
            DA.SetDataTree(0, primaryOut);
            #endregion

            // Starts at 1 because input 0 is the primary tree; input i is written to output i,
            // which relies on the variable-parameter members keeping both sides the same length
            // and order.
            for (int i = 1; i < Params.Input.Count; i++)
            {
                GH_Structure<IGH_Goo> inTree = new GH_Structure<IGH_Goo>();
                if (!DA.GetDataTree(i, out inTree)) { continue; }

                try
                {
                    GH_Structure<IGH_Goo> outTree = Utilities.Trees.CleanParallel(primaryData, inTree, booleanToggles[0].State);
                    DA.SetDataTree(i, outTree);
                }
                catch (Exception ee)
                {
                    // The exception message comes first and the index is appended, e.g. a failure
                    // on input 2 ends with "This is not the case for input 2."; the remaining
                    // inputs are still processed.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, String.Format("{0} This is not the case for input {1}.", ee.Message, i));
                }
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Clean_Parallel;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B1C12861-E70A-4E40-B41B-5DBD89B39F13"); }
        }

        #region // vpni
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can be added only on the input side, never ahead of the primary at index 0,
            // and only while fewer than 10 inputs exist, which allows at most nine secondary
            // streams.
            return (side != GH_ParameterSide.Output && index != 0 && Params.Input.Count < 10);
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // With exactly two inputs removal is refused, so the primary and at least one
            // secondary input always remain.
            return (side != GH_ParameterSide.Output && Params.Input.Count > 2 && index != 0);
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            //Create output
            Param_GenericObject param = new Param_GenericObject();
            // The matching output is registered at the same index as the new input, so output i in
            // SolveInstance corresponds to input i.
            Params.RegisterOutputParam(param, index);
            
            Param_GenericObject input = new Param_GenericObject();

            //Name and description will be corrected with VariableParameterMaintenance()
            input.NickName = String.Empty;

            return input;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Drops the output at the same index as the removed input, keeping the one-to-one
            // pairing.
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }
        public void VariableParameterMaintenance()
        {
            // Renumbers secondary inputs from 1 after any insert or removal, e.g. removing input 2
            // of four turns the former input 3 into "Secondary Data 2" with nickname "2"; tree
            // access and optional status are also applied to inputs created by CreateParameter.
            for (int j = 1; j <= Params.Input.Count - 1; j++)
            {
                IGH_Param input = Params.Input[j];
                input.Name = String.Format("Secondary Data {0}", j);
                input.NickName = j.ToString();
                input.Description = "Optional list of branches to filter synchronously";
                input.Access = GH_ParamAccess.tree;
                input.Optional = true;
            }
            for (int j = 1; j <= Params.Input.Count - 1; j++)
            {
                Params.Output[j].Name = String.Format("Secondary Data {0}", j);
                Params.Output[j].NickName = j.ToString();
                Params.Output[j].Description = String.Format("Synchronous data in {0}", j);
                Params.Output[j].Access = GH_ParamAccess.tree;
            }
        }
        #endregion
    }
}
