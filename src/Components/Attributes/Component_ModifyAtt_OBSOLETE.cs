/*
 * Takes existing selreTo attributes or referenced geometry, applies user-text key/value pairs and
 * optionally a new name and layer, and outputs the result as new SelreToData. Before solving,
 * BeforeSolveInstance compares the shapes of the key and value trees and raises a warning when
 * they disagree. SolveInstance then refuses to run while any warning is present. Name and Layer
 * are extra inputs that the user appends in that order, so SolveInstance reads them only when the
 * input count shows they exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using System.Runtime.InteropServices;

using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Components.Params;
using SelreTo.Utilities;
using SelreTo.Properties;


using Rhino.Geometry;
using Rhino;
using Rhino.Render;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Grasshopper.Kernel.Special;
using SelreTo.Interaction;

namespace SelreTo.Components.Attributes
{
    public class Component_ModifyAtt_OBSOLETE : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_ModifyAtt_OBSOLETE()
            : base("Modify selreTo Attributes", "ModAtt", "Modify attributes of selreTo Attributes or Referenced Geometry", "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Referenced Geometry or selreTo Attributes", "A", "selreTo Attributes to modify", GH_ParamAccess.item);
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Attributes");
        }
        protected override void BeforeSolveInstance()
        {
            // Key and value trees with the same paths and the same count per path are accepted
            // without further checks.
            if (Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[1], Params.Input[2])) return;
            // A single key list may serve many value branches. When keys are spread over more than
            // one branch and the trees do not match, one warning is raised and checking stops.
            if (Params.Input[1].VolatileData.PathCount != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Lists of Keys and Values should be the same length.");
                return;
            }
            // Each value branch must have as many items as the single key list. For example, 3
            // keys against value branches of 3 and 2 items gives one warning, for the second
            // branch.
            int keyCount = Params.Input[1].VolatileDataCount;
            for (int i = 0; i < Params.Input[2].VolatileData.PathCount; i++)
            {
                if (Params.Input[2].VolatileData.get_Branch(i).Count != keyCount)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Lists of Keys and Values should be the same length.");
                }

            }
            
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Any warning already on the component, including those just added in
            // BeforeSolveInstance, stops every iteration before output is set.
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count > 0) return;

            IGH_Goo obj = null;
            if (!DA.GetData(0, ref obj)) return;

            var data = Utilities.Attributes.GetSelreToData(obj);

            List<string> Keys = new List<string>();
            DA.GetDataList("User Keys", Keys);
            List<string> Vals = new List<string>();
            DA.GetDataList("User Values", Vals);
            string name = null;
            // The Name input exists only once a fourth input has been added, and Layer only with a
            // fifth, so these count checks guard the reads by name.
            if (Params.Input.Count > 3) DA.GetData("Name", ref name);
            object o = null;
            if (Params.Input.Count > 4) DA.GetData("Layer", ref o);

            try
            {
                // Without layer data there is no layer to set, so the incoming one stays.
                var layer = o == null ? null : Utilities.Attributes.GetSelreToLayerFromGeneric(o);
                SelreToData newData = new SelreToData(data);
                // Keys are paired with values by position. Extra values are ignored, and a value
                // list shorter than the key list throws, which the catch below reports as an
                // error.
                for (int i = 0; i < Keys.Count; i++)
                {
                    newData.Attributes.SetUserString(Keys[i], Vals[i]);
                }
                // An empty or missing name leaves the incoming name as it is.
                if (!string.IsNullOrEmpty(name))
                    newData.Attributes.Name = name;
                if (layer != null)
                    newData.Layer = layer;

                DA.SetData(0, newData);
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return Resources.Selreto_ModifyEFAtt;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("C62673E4-31C6-4DB0-9BF1-A183D7BFF935"); }
        }
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can only be appended at the end, and only while there are at most four, so
            // index 3 becomes Name and index 4 becomes Layer.
            return side == GH_ParameterSide.Input && this.Params.Input.Count <= 4 && this.Params.Input.Count == index;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only the last input beyond the three fixed ones can be removed, so Name cannot be
            // removed while Layer is present.
            return side != GH_ParameterSide.Output && this.Params.Input.Count - 1 == index && this.Params.Input.Count > 3;
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // CanInsertParameter allows no index below 3, so this branch only produces the Name
            // input at index 3.
            if (index <= 3)
                return new Param_String() { Name = "Name", NickName = "N", Description = "Object Name", Optional = true };
            if (index == 4)
            {
                var layerParam = new Param_Layer() { Name = "Layer", NickName = "[]L", Description = "Object Layer. Connect ValueList for active layers.", Optional = true };
                // The layer parameter is registered for auto-fill as it is created, because it
                // does not exist when RegisterInputParams runs.
                AutoFillValueList.RegisterParam(layerParam, AutoFillValueList.ValueListType.Layers);
                return layerParam;
            }
            return new Param_String();
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
        }
    }
}
