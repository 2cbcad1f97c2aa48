/*
 * Builds a Grasshopper component base whose inputs and outputs are drawn from one ordered list of
 * attribute names, and reads whichever inputs are currently shown into fields that subclasses can
 * use. CreateParams turns ParamNames into keyed input and output params. CanInsertParameter,
 * CreateParameter, SetInsertableIndices and the two menu handlers then add or remove those params
 * while keeping them in ParamNames order. Each solve first resets the fields through
 * BeforeSolveInstance, then SolveInstance fills only the fields whose inputs are present, and the
 * IsSet flags record whether data arrived. CreateParams must run before RegisterAutoFills, since
 * GetParam records which names get an auto-filled value list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Rhino.DocObjects;
using Rhino.Render;

namespace SelreTo.Types.Components
{
    /// <summary>
    /// ParamNames must be set before CreateParams runs. The params shown on each side are expected
    /// to follow ParamNames order, and the insertion logic below depends on that.
    /// </summary>
    public abstract class SelreToPassThroughComponent : SelreToComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Canonical order of every param name this component can show; indices into this list are
        /// the keys of both param dictionaries.
        /// </summary>
        internal List<string> ParamNames;
        /// <summary>
        /// Holds one prebuilt param per ParamNames index. CreateParameter and ShowAllParameters
        /// hand these same instances back to Params.
        /// </summary>
        internal Dictionary<int, IGH_Param> InputParamDict;
        /// <summary>
        /// Uses the same keys as InputParamDict, but the entry for Object Colour is a Display
        /// Colour param.
        /// </summary>
        internal Dictionary<int, IGH_Param> OutputParamDict;
        /// <summary>
        /// Input positions at which a param may be inserted; VariableParameterMaintenance rebuilds
        /// this list and the output one.
        /// </summary>
        internal List<int> InsertableInputs = new List<int>();
        internal List<int> InsertableOutputs = new List<int>();
        /// <summary>
        /// GetParam fills this for the names that take an auto-filled value list, and
        /// RegisterAutoFills reads it.
        /// </summary>
        internal Dictionary<string, AutoFillValueList.ValueListType> ValueListTypes = new Dictionary<string, AutoFillValueList.ValueListType>();
        private protected SelreToLayer selreToLayer;
        private protected string fullpath;
        private protected List<string> layerNamesPieces;
        /// <summary>
        /// After SolveInstance this holds the inverse of the Hidden input.
        /// </summary>
        private protected bool isVisible;
        /// <summary>
        /// The IsSet flags hold GetData's return value, so an input with no data can be told apart
        /// from one that supplied a false or zero value.
        /// </summary>
        private protected bool hiddenIsSet;
        private protected bool isLocked;
        private protected bool lockedIsSet;
        private protected Color objectColor;
        private protected Color layerColor;
        private protected Color displayColor;
        /// <summary>
        /// The Object Colour and Display Colour inputs both write this flag, so whichever of them
        /// comes later in Params.Input sets it last.
        /// </summary>
        private protected bool colorIsSet;
        private protected string linetypeName;
        private protected SelreToModelComponent<Linetype> linetypeContainer;
        private protected Color printColor;
        private protected bool printColorIsSet;
        private protected bool prtinColorSourceIsSet;
        private protected string printColorSource;
        private protected double printWidth;
        private protected bool printWidthIsSet;
        private protected List<string> keys;
        private protected List<string> values;
        private protected SelreToData att;
        private protected string _name;
        private protected string colourSource;
        private protected string materialName;
        private protected string materialSource;
        private protected RenderMaterial renderMaterial;
        public SelreToPassThroughComponent(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory)
        {
            // Called here so the fields hold their defaults before the first solve as well.
            ReinitializeFields();
        }

        public override Guid ComponentGuid { get; }

        /// <summary>
        /// GetParam is called separately for the input and the output of each name, so the two
        /// sides get distinct param instances.
        /// </summary>
        protected void CreateParams()
        {
            InputParamDict = new Dictionary<int, IGH_Param>();
            OutputParamDict = new Dictionary<int, IGH_Param>();

            for (var i = 0; i < ParamNames.Count; i++)
            {
                InputParamDict.Add(i, GetParam(ParamNames[i]));
                // Object Colour has no output of its own; its slot on the output side is filled by
                // a Display Colour param.
                if (ParamNames[i] == "Object Colour")
                {
                    OutputParamDict.Add(i, GetParam("Display Colour"));
                }
                else
                {
                    var param = GetParam(ParamNames[i]);
                    // GetParam uses the [] prefix to mark inputs that take a value list.
                    // RegisterAutoFills only looks at inputs, so the prefix is dropped on outputs.
                    if (param.NickName.StartsWith("[]"))
                    {
                        param.NickName = param.NickName.Substring(2);
                    }
                    OutputParamDict.Add(i, param);
                }
            }
        }

        //default pass-through component methods

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Clears the values from the last solve so that an input which is now removed or empty
            // cannot carry an old value into this solve.
            ReinitializeFields();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Inputs are matched by Name, so only the fields for params currently shown are
            // filled; the rest keep the defaults from ReinitializeFields.
            for (var i = 0; i < this.Params.Input.Count; i++)
            {
                switch (Params.Input[i].Name)
                {
                    case "Layer":
                        SelreToLayer tempLayer = null;
                        // If no data arrives, selreToLayer stays null, as ReinitializeFields left
                        // it.
                        DA.GetData<SelreToLayer>("Layer", ref tempLayer);
                        if (tempLayer != null)
                        {
                            selreToLayer = tempLayer;
                        }
                        else
                        {
                            tempLayer = new SelreToLayer();
                        }
                        break;
                    case "Layer Names":
                        layerNamesPieces = new List<string>();
                        DA.GetDataList("Layer Names", layerNamesPieces);
                        break;
                    case "Full Path":
                        // Each case resets its field right before reading it, repeating the
                        // default that ReinitializeFields set.
                        fullpath = null;
                        DA.GetData("Full Path", ref fullpath);
                        break;
                    case "Name":
                        _name = null;
                        DA.GetData("Name", ref _name);
                        break;
                    case "Locked":
                        isLocked = false;
                        // lockedIsSet tells an unconnected Locked input apart from one that
                        // supplied false.
                        lockedIsSet = DA.GetData("Locked", ref isLocked);
                        break;
                    case "Hidden":
                        isVisible = false;
                        hiddenIsSet = DA.GetData("Hidden", ref isVisible);
                        // The input says whether the layer is hidden, so it is inverted here: a
                        // "Hidden" input of true leaves isVisible false. When no data arrives,
                        // hiddenIsSet is false and isVisible ends up true.
                        isVisible = !isVisible;
                        break;
                    case "Object Colour":
                        objectColor = new Color();
                        colorIsSet = DA.GetData("Object Colour", ref objectColor);
                        break;
                    case "Display Colour":
                        displayColor = new Color();
                        colorIsSet = DA.GetData("Display Colour", ref displayColor);
                        break;
                    case "Print Colour":
                        printColor = new Color();
                        printColorIsSet = DA.GetData("Print Colour", ref printColor);
                        break;
                    case "Print Width":
                        printWidth = default(double);
                        printWidthIsSet = DA.GetData("Print Width", ref printWidth);
                        break;
                    case "Linetype":
                        linetypeName = null;
                        DA.GetData("Linetype", ref linetypeName);
                        break;
                    case "Keys":
                        keys = new List<string>();
                        DA.GetDataList("Keys", keys);
                        break;
                    case "Values":
                        values = new List<string>();
                        DA.GetDataList("Values", values);
                        break;
                    case "Attributes":
                        IGH_Goo att = null;
                        // An input that was connected but could not be resolved throws, which
                        // fails this solve. An empty input falls back to a fresh default
                        // SelreToData.
                        if (DA.GetData("Attributes", ref att))
                        {
                            this.att = SelreTo.Utilities.Attributes.GetSelreToData(att);

                            if (this.att == null)
                            {
                                throw new ArgumentException("selreTo could not find Attributes on this object");
                            }
                            else
                            {
                                // A new SelreToData is built from the one found, instead of
                                // storing the found object itself.
                                this.att = new SelreToData(this.att);
                            }
                        }
                        else
                        {
                            this.att = new SelreToData();
                        }
                        break;
                    case "Colour Source":
                        colourSource = null;
                        DA.GetData("Colour Source", ref colourSource);
                        break;
                    case "Material Source":
                        materialSource = null;
                        DA.GetData("Material Source", ref materialSource);
                        break;
                    case "Print Colour Source":
                        printColorSource = null;
                        DA.GetData("Print Colour Source", ref printColorSource);
                        break;
                    case "Material Name":
                        renderMaterial = null;
                        materialName = null;
                        DA.GetData("Material Name", ref materialName);

                        // A null or empty name leaves renderMaterial null and raises no error.
                        if (!String.IsNullOrEmpty(materialName))
                        {
                            // Takes the first material in the active model whose Name equals the
                            // input exactly. The loop variable shadows the field, which is why the
                            // assignment uses this.renderMaterial.
                            foreach (var renderMaterial in GlobalModelReference.ActiveModel.RenderMaterials.Values)
                            {
                                if (renderMaterial.Name == materialName)
                                {
                                    this.renderMaterial = renderMaterial;
                                    break;
                                }
                            }

                            // A non-empty name with no matching material fails the solve.
                            if (this.renderMaterial == null)
                            {
                                throw new Exception("selreTo could not find a Render Material with the name " + materialName);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the input-backed fields to their no-input defaults. The constructor calls it, and
        /// BeforeSolveInstance calls it before every solve.
        /// </summary>
        private void ReinitializeFields()
        {
            selreToLayer = null;
            fullpath = null;
            layerNamesPieces = new List<string>();
            isVisible = false;
            hiddenIsSet = false;
            isLocked = false;
            lockedIsSet = false;
            displayColor = new Color();
            colorIsSet = false;
            linetypeName = null;
            printColor = new Color();
            printColorIsSet = false;
            printWidth = 0;
            printWidthIsSet = false;
            printColorSource = null;
            keys = new List<string>();
            values = new List<string>();
            att = null;

            _name = null;
            colourSource = null;
            materialSource = null;
            materialName = null;
            renderMaterial = null;
        }

        /// <summary>
        /// Answers from the lists that VariableParameterMaintenance last built, so the answer is
        /// only as current as the last maintenance call.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            switch (side)
            {
                case GH_ParameterSide.Input:
                    if (InsertableInputs.Contains(index))
                    {
                        return true;
                    }
                    break;
                case GH_ParameterSide.Output:
                    if (InsertableOutputs.Contains(index))
                    {
                        return true;
                    }
                    break;
                default:
                    return false;
            }
            return false;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Any param may be removed. Its instance stays in the dictionaries, so CreateParameter
            // or ShowAllParameters can bring it back.
            return true;
        }

        /// <summary>
        /// Returns the canonical neighbour of the insertion point. When appending, it returns the
        /// successor of the last shown param; otherwise it returns the predecessor of the param now
        /// at index, which will shift right. With ParamNames A, B, C, D and inputs A, D shown,
        /// inserting at 1 finds D at canonical index 3 and returns entry 2, which is C. Because
        /// CanInsertParameter only offers gap positions, i plus or minus one stays inside the
        /// dictionary keys.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Input)
            {
                if (index >= Params.Input.Count)
                {
                    // Inputs are looked up by Name directly, because each input GetParam makes
                    // carries a name from ParamNames.
                    var i = ParamNames.IndexOf(Params.Input[index - 1].Name);
                    return InputParamDict[i + 1];
                }
                else
                {
                    var i = ParamNames.IndexOf(Params.Input[index].Name);
                    return InputParamDict[i - 1];
                }
            }
            else
            {
                if (index >= Params.Output.Count)
                {
                    // Outputs go through ParamIndex so that a Display Colour output standing in
                    // for Object Colour is found.
                    var i = ParamIndex(Params.Output[index - 1]);
                    return OutputParamDict[i + 1];
                }
                else
                {
                    var i = ParamIndex(Params.Output[index]);
                    return OutputParamDict[i - 1];
                }
            }
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Both sides are recomputed after any change so that CanInsertParameter sees the
            // current layout.
            SetInsertableIndices(this.Params.Input, ref InsertableInputs);
            SetInsertableIndices(this.Params.Output, ref InsertableOutputs);
        }

        /// <summary>
        /// Marks each position in paramList that sits in a gap of the ParamNames order. With
        /// ParamNames A, B, C, D and B, D shown: B is not index 0, so 0 is added; D is not B's
        /// successor, so 1 is added; D is last in ParamNames, so the walk stops with 0 and 1. An
        /// empty paramList yields no positions.
        /// </summary>
        internal void SetInsertableIndices(List<IGH_Param> paramList, ref List<int> insertableIndices)
        {
            // A new list is assigned here, which is why the argument is passed by ref.
            insertableIndices = new List<int>();
            for (var i = 0; i < paramList.Count; i++)
            {
                var current = ParamIndex(paramList[i]);
                if (i == 0 && current != 0)
                {
                    insertableIndices.Add(0);
                }
                // Nothing can follow the last canonical param, so no append slot is offered once
                // it is reached.
                if (current == ParamNames.Count - 1)
                {
                    break;
                }
                else
                {
                    // This is the last shown param but not the last canonical one, so appending
                    // after it is allowed.
                    if (i == paramList.Count - 1)
                    {
                        insertableIndices.Add(i + 1);
                        break;
                    }
                    else
                    {
                        // A gap exists when the next param shown is not the canonical successor.
                        if (ParamIndex(paramList[i + 1]) != current + 1)
                        {
                            insertableIndices.Add(i + 1);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The index into ParamNames of a param shown on either side; the "Display Colour" output
        /// made for "Object Colour" stands at that name's index.
        /// </summary>
        private int ParamIndex(IGH_Param param)
        {
            var index = ParamNames.IndexOf(param.Name);
            return index < 0 && param.Name == "Display Colour" ? ParamNames.IndexOf("Object Colour") : index;
        }

        /// <summary>
        /// Creates a fresh param for the given name on each call. Names that take a value list get
        /// an entry in ValueListTypes, and their nicknames begin with []. Every param is optional,
        /// and an unknown name returns null.
        /// </summary>
        internal IGH_Param GetParam(string type)
        {
            switch (type)
            {
                case "Name":
                    var namep = new Param_String { Name = "Name", NickName = "N", Description = "Name", Access = GH_ParamAccess.item, Optional = true };
                    return namep;
                case "Hidden":
                    var hiddenp = new Param_Boolean { Name = "Hidden", NickName = "H", Description = "Hidden", Access = GH_ParamAccess.item, Optional = true };
                    return hiddenp;
                case "Locked":
                    var lockp = new Param_Boolean { Name = "Locked", NickName = "Lk", Description = "Locked", Access = GH_ParamAccess.item, Optional = true };
                    return lockp;
                case "Object Colour":
                    var objectColorp = new Param_Colour { Name = "Object Colour", NickName = "Oc", Description = "Object Colour", Access = GH_ParamAccess.item, Optional = true };
                    return objectColorp;
                case "Display Colour":
                    var displayColorp = new Param_Colour { Name = "Display Colour", NickName = "Dc", Description = "Display Colour", Access = GH_ParamAccess.item, Optional = true };
                    return displayColorp;
                case "Linetype":
                    var lineTypep = new Param_String { Name = "Linetype", NickName = "[]Lt", Description = "Linetype", Access = GH_ParamAccess.item, Optional = true };
                    ValueListTypes[lineTypep.Name] = AutoFillValueList.ValueListType.Linetypes;
                    return lineTypep;
                case "Print Colour":
                    var printColorp = new Param_Colour { Name = "Print Colour", NickName = "Pc", Description = "Print Colour", Access = GH_ParamAccess.item, Optional = true };
                    return printColorp;
                case "Print Width":
                    var printWidthp = new Param_Number { Name = "Print Width", NickName = "Pw", Description = "Print Width", Access = GH_ParamAccess.item, Optional = true };
                    return printWidthp;
                case "Layer":
                    var layerp = new Param_Layer { Name = "Layer", NickName = "[]L", Description = "Layer", Access = GH_ParamAccess.item, Optional = true };
                    ValueListTypes[layerp.Name] = AutoFillValueList.ValueListType.Layers;
                    return layerp;
                case "Material Name":
                    var materialNamep = new Param_String { Name = "Material Name", NickName = "[]Mn", Description = "Material Name", Access = GH_ParamAccess.item, Optional = true };
                    ValueListTypes[materialNamep.Name] = AutoFillValueList.ValueListType.Materials;
                    return materialNamep;
                // Layer Names, Keys and Values use list access and are read with GetDataList; the
                // other params are single items.
                case "Layer Names":
                    var layerNamesp = new Param_String { Name = "Layer Names", NickName = "Ln", Description = "Layer Names", Access = GH_ParamAccess.list, Optional = true };
                    return layerNamesp;
                case "Full Path":
                    var fullPathp = new Param_String { Name = "Full Path", NickName = "Fp", Description = "Full Path", Access = GH_ParamAccess.item, Optional = true };
                    return fullPathp;
                case "Attributes":
                    var attp = new Param_GenericObject { Name = "Attributes", NickName = "A", Description = "Attributes or Attributed Object", Access = GH_ParamAccess.item, Optional = true };
                    return attp;
                case "Keys":
                    var keysp = new Param_String { Name = "Keys", NickName = "K", Description = "User attribute keys", Access = GH_ParamAccess.list, Optional = true };
                    return keysp;
                case "Values":
                    var valuesp = new Param_String { Name = "Values", NickName = "V", Description = "User attribute values", Access = GH_ParamAccess.list, Optional = true };
                    return valuesp;
                case "Colour Source":
                    var sourcep = new Param_String { Name = "Colour Source", NickName = "[]CS", Description = "Source of Color(Object, Layer, Parent or Material). Connect ValueList for color sources.", Access = GH_ParamAccess.item, Optional = true };
                    ValueListTypes[sourcep.Name] = AutoFillValueList.ValueListType.ColorSources;
                    return sourcep;
                case "Print Colour Source":
                    var pSourcep = new Param_String { Name = "Print Colour Source", NickName = "[]Pcs", Description = "Source of Print Color(Object, Layer, Parent or Material). Connect ValueList for color sources.", Access = GH_ParamAccess.item, Optional = true };
                    ValueListTypes[pSourcep.Name] = AutoFillValueList.ValueListType.PrintColorSources;
                    return pSourcep;
                case "Material Source":
                    var materialSourcep = new Param_String { Name = "Material Source", NickName = "[]Ms", Description = "Source of Material (Object, Layer, Parent). Connect ValueList for material sources.", Access = GH_ParamAccess.item, Optional = true };
                    ValueListTypes[materialSourcep.Name] = AutoFillValueList.ValueListType.MaterialSources;
                    return materialSourcep;
            }
            return null;
        }

        internal override void RegisterAutoFills()
        {
            // Only inputs are checked, and only those whose names GetParam recorded in
            // ValueListTypes get registered.
            foreach (var param in Params.Input)
            {
                if (ValueListTypes.ContainsKey(param.Name))
                {
                    AutoFillValueList.RegisterParam(param, ValueListTypes[param.Name]);
                }
            }
        }
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendItem(menu, "Show all parameters", ShowAllParameters);
            Menu_AppendItem(menu, "Hide unconnected parameters", HideUnconnected);
        }
        /// <summary>
        /// Walks ParamNames and inserts each missing param at its canonical position, so the shown
        /// params end up in full ParamNames order. With ParamNames A, B, C and A, C shown, i of 1
        /// finds C where B belongs, so B is inserted at 1, and C then matches at 2.
        /// </summary>
        internal void ShowAllParameters(Object sender, EventArgs e)
        {
            int index = 0;
            for (var i = 0; i < ParamNames.Count; i++)
            {
                // Once the shown list runs short, each remaining name is appended in order.
                if (i >= Params.Input.Count)
                {
                    Params.RegisterInputParam(InputParamDict[i], Params.Input.Count);
                    continue;
                }
                else
                {
                    if (ParamNames[i] != Params.Input[i].Name)
                    {
                        Params.RegisterInputParam(InputParamDict[i], index);
                    }
                    index++;
                }
            }
            index = 0;
            for (var i = 0; i < ParamNames.Count; i++)
            {
                if (i >= Params.Output.Count)
                {
                    Params.RegisterOutputParam(OutputParamDict[i], Params.Output.Count);
                    continue;
                }
                else
                {
                    // ParamIndex maps a Display Colour output back to the index of Object Colour.
                    if (ParamIndex(Params.Output[i]) != i)
                    {
                        Params.RegisterOutputParam(OutputParamDict[i], index);
                    }
                    index++;
                }
            }
            // Recomputes the insert positions before the new solve, since the layout has changed.
            VariableParameterMaintenance();
            ExpireSolution(true);
        }

        /// <summary>
        /// Walking each list from the end means that unregistering a param never shifts a param
        /// still to be visited.
        /// </summary>
        internal void HideUnconnected(Object sender, EventArgs e)
        {
            for (var i = Params.Output.Count - 1; i >= 0; i--)
            {
                var param = Params.Output[i];
                // An output counts as unconnected when nothing receives it, and an input when
                // nothing feeds it.
                if (param.Recipients.Count == 0)
                {
                    Params.UnregisterOutputParameter(param);
                }
            }
            for (var i = Params.Input.Count - 1; i >= 0; i--)
            {
                var param = Params.Input[i];
                if (param.SourceCount == 0)
                {
                    Params.UnregisterInputParameter(param);
                }
            }
            VariableParameterMaintenance();
            // Announces the param changes and expires the layout before solving again, since
            // params were removed.
            Params.OnParametersChanged();
            Attributes.ExpireLayout();
            ExpireSolution(true);
        }
    }
}
