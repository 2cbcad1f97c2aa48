using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Selreto.Component.Data
{
    /// <summary>
    /// Repeats each secondary input once per source item so its output length tracks the source;
    /// every secondary input owns the output at the same index.
    /// </summary>
    public class Component_DuplicateData : GH_Component, IGH_VariableParameterComponent
    {
        public Component_DuplicateData()
          : base("Duplicate Data Match", "Dup",
              "Duplicate data based on source data tree",
              "selreTo", "07 Trees")
        {
            // Until a value is stored, "Clean Tree" defaults to true, so a new component starts in
            // clean mode.
            Message = GetValue("Clean Tree", true) ? "Clean" : "No Clean";
        }

      
        public override Guid ComponentGuid => new Guid("FC5E2AF7-AC33-445A-A114-6ED6F9A16921");

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Both items share one handler, which tells them apart by their text, so the two
            // labels must stay exactly as written.
            Menu_AppendItem(menu, "Clean Tree", Menu_Clicked, true, GetValue("Clean Tree", true)).ToolTipText = "When checked, null items will be removed from the tree";
            Menu_AppendItem(menu, "Don't Clean Tree", Menu_Clicked, true, !GetValue("Clean Tree", true));
        }
        private void Menu_Clicked(Object sender, EventArgs e)
        {
            // Toggle the value and expire so Rhino re-runs the solution

            var requestedValue = sender.ToString() == "Clean Tree" ? true : false;

            // Re-selecting the item that is already checked returns before recording an undo event
            // or re-solving.
            var currentValue = GetValue("Clean Tree", true);

            if (requestedValue == currentValue)
                return;

            RecordUndoEvent("clean mode");

            // Toggle the value
            SetValue("Clean Tree", !currentValue);

            // Written after SetValue so the message matches the new state; the constructor shows
            // "Clean" while this and Read show "Clean Tree".
            Message = GetValue("Clean Tree", true) ? "Clean Tree" : "No Clean"; 
           

            // Passing true re-runs the solution straight away so the outputs reflect the new mode.
            ExpireSolution(true);
            
        }

        protected override void BeforeSolveInstance()
        {
            // Renaming runs before solving so output names follow the current wiring.
            SetOutPutName();
        
        }

        private void SetOutPutName()
        {
            // go around all inputs
            for (int i = 0; i < Params.Input.Count; i++)
            {
                // get input i source

                foreach (var source in Params.Input[i].Sources)
                {
                    // if the source type is selreTo data, set the name of the corresponding output to the source of the input

                    if (source.TypeName == "selreToDataDescription")
                    {
                        // Assumes an output exists at every input index; only the first description
                        // source per input is used, and its nickname becomes the output's name.
                        Params.Output[i].Name = source.NickName;
                        break;
                    }
                }
            }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The clean flag comes back from the file through base.Read, so the message can only
            // be rebuilt after it.
            bool result = base.Read(reader);

            
            Message = GetValue("Clean Tree", true) ? "Clean Tree" : "No Clean";
            

            return result;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Source Data Tree", "S", "Source data tree to match", GH_ParamAccess.list);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of items to duplicate", GH_ParamAccess.list);
            // Secondary inputs are optional; an empty one makes GetDataList return false and its
            // output is left unset.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Source Data", "S", "Primary data stream", GH_ParamAccess.list);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.list);
        }
        
        

       /// <summary>
       /// With n source items, n of which are non-null, and 3 secondary items, each secondary
       /// output holds n*3 items. With clean mode on, null source items add no copies.
       /// </summary>
       protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_Goo> Source = new List<IGH_Goo>();

            var cleanTree = GetValue("Clean Tree", true);

            
            // An empty source sets no outputs at all, secondary ones included.
            if (!DA.GetDataList(0,Source)) return;
            if (Source.Count == 0) return;  

            for(int i =1; i<=Params.Input.Count-1;i++)
            {
                List<IGH_Goo> incomingData = new List<IGH_Goo>();
                List<IGH_Goo> filteredData = new List<IGH_Goo>();

                if (DA.GetDataList(i, incomingData))
                {
                    // itearte through
                    foreach (var item in Source)
                    {
                        // skip null values when cleantree is enabled
                        if (!cleanTree || item!=null)
                        {
                            
                            // The whole incoming list is appended once per kept source item, so
                            // secondary data of length 2 against a source of 4 gives 8 items.
                            filteredData.AddRange(incomingData);
                        }
                            
                    }

                    DA.SetDataList(i, filteredData);
                }
            }
            // set data at the end to override secondary outputs that have an increased size to primary
            DA.SetDataList(0, Source);
        }
       
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only inputs can be added, never at index 0, and at most 10 inputs are allowed, so
            // the nicknames "1"–"9" are enough.
            return side != GH_ParameterSide.Output && index != 0 && Params.Input.Count < 10;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // The source input and at least one secondary input always remain.
            return side != GH_ParameterSide.Output && Params.Input.Count > 2 && index != 0;
        }
        /// <summary>
        /// The output is registered at the same index first so that input and output indices stay
        /// paired.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // add output parameter for the new input

            Params.RegisterOutputParam(new Param_GenericObject(), index);

            // create the input param

            Param_GenericObject param = new Param_GenericObject();

            // flag to make sure the component is going to trigger a variable update after this method is finished
            // grasshopper will update the descripion values of the incoming parameter
            // so we shouldn't nickname it here


            param.NickName = string.Empty;
          
            // the wiy grasshopper works around the variable updates is by referring to the local nickname collection, and change the nickname based on how many items there are in the list
            // this means that in the variableparametermaintenance, you can reliably work with the nicknames because they will be assigned correctly

            return param;
        }

        /// <summary>
        /// Removes the output at the same index so the pairing holds after the input is removed.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // unregister the corresponding option parameter

            Params.UnregisterOutputParameter(Params.Output[index]);
          
            return true;
        }

        /// <summary>
        /// Renumbers the secondary inputs, brings the output count back in line with the input
        /// count, then copies names across. This runs after every insert or remove.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            // check the nickname of all the incoming parameter, if it is empty, invent a unique numeric nickname

            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                IGH_Param ghParam = Params.Input[i];

                if (string.IsNullOrEmpty(ghParam.NickName))
                {
                    // Draws from the digits 1–9, avoiding nicknames already used among the inputs.
                    ghParam.NickName = GH_ComponentParamServer.InventUniqueNickname("123456789", Params.Input);
                }
                ghParam.Name = string.Format("Secondary Data {0}", ghParam.NickName);
                ghParam.Description = "Optional list of data to duplicate synchronously";
                ghParam.Access = GH_ParamAccess.list;
                ghParam.Optional = true;
            }

            // The outputs below are indexed by input position, so the counts must match before
            // that loop runs.
            if (Params.Output.Count != Params.Input.Count)
            {
                // for some reason, grasshopper doesn't maintain input and output parity when duplicating components
                // unfortunately, this variable update will always fire, regardless of whether the inputs and output need maintenance
                // this necessitates a helper method to check and repair the parity when it is necessary
                RepairParameterMatching();
            }

            // update all output parameters corresponding to the inputs

            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                // Outputs take the names of their inputs here; SetOutPutName can still rename them
                // before a solve.
                Params.Output[i].Name = Params.Input[i].Name;
                Params.Output[i].NickName = Params.Input[i].NickName;
                Params.Output[i].Description = string.Format("Synchronous data in {0}", Params.Output[i].NickName);
                Params.Output[i].Access = GH_ParamAccess.list;
            }

            UpdateNickname();
        }

        private void UpdateNickname()
        {
            // update nickname

            var inputSize = Params.Input.Count;

           

            // The component's nickname gets longer as secondary inputs are added: up to 2 inputs
            // gives "Dup", 3–4 gives "Duplicate", and 5 or more gives "Duplicate Data".
            if (inputSize <= 2)
            {
                // two parameters refer to the default inputs
                NickName = "Dup";

                return;
            }

            else if(inputSize == 3 || inputSize == 4)
            {
                NickName = "Duplicate";
                return;
            }

            else if (inputSize>4)
            {
                NickName = "Duplicate Data";
                return;
            }

        }

        /// <summary>
        /// Adds or removes trailing outputs until the counts are equal. It then calls maintenance
        /// again, which returns here only if the counts still differ, so the recursion stops.
        /// </summary>
        private void RepairParameterMatching()
        {
            while (Params.Output.Count!=Params.Input.Count)
            {
                // add params until they match
                // for some reason, when you duplicate a component and reduce count of parameters on one instance in canvas, the other instances also have LocalNickNames value that is half as much as their input params

                // if it's less, add params

                if (Params.Output.Count < Params.Input.Count)
                    Params.RegisterOutputParam(new Param_GenericObject());
                else
                {
                    // if it's more, remove last one
                    Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
                }

                // check again
            }

            // do this fire the variableparametermaintenance again to update the nickname
                VariableParameterMaintenance();
            
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SelreTo.Properties.Resources.ef_DuplicateData;
            }
        }
    }
}
