using SelreTo.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static SelreTo.Types.Components.ComponentStateToggle;



namespace SelreTo.Types.Components
{
    /// <summary>
    /// Base SelreToComponent that provides menu toggle states and button support
    /// </summary>
    public abstract class SelreToComponent : GH_Component
    {
        /// <summary>
        /// The order of addition is the index used by SetBooleanToggle and by subclasses reading
        /// booleanToggles[i].
        /// </summary>
        protected List<ComponentStateToggle> booleanToggles = new List<ComponentStateToggle>();

        public SelreToComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        { }

        protected override void AfterSolveInstance()
        {
            // Reset after every solve so Active is true only for the solve started by a button
            // click.
            if (m_attributes is ComponentButton b) b.Active = false;
            base.AfterSolveInstance();
        }

        public void OnMenuClickIgnoreCase(object sender, EventArgs e)
        {
            RecordUndoEvent("Ignore Case toggled");
            // An unset value counts as true, so the first click stores false.
            SetValue("ignoreCase", !GetValue("ignoreCase", true));
            ExpireSolution(true);
        }

        /// <summary>
        /// Creates an automatic toggle on the componet that can be right-cliecked to invoke actions. 
        /// A record to the state of these toggles will be added to the component's attributes, so if needed
        /// information from a toggle is needed elsewhere during the SolveInstance override, refer to the
        /// attribute by using GetValue(string attributeName)
        /// </summary>
        /// <param name="componentAttributeName">The Name of the attribute that will be stored to the component.</param>
        /// <param name="menuText">The text that will be displayed inside the component menu.</param>
        /// <param name="falseStateMessage">The message to appear when the toggle state is false. If empty, the message will not appear.</param>
        /// <param name="trueStateMessage">The message to appear when the toggle state is true. If empty, the message will not appear.</param>
        /// <param name="tooltip">Hover text that will appear next to the menu item to provide further detail. Not required to be used.</param>
        /// <param name="defaultState">The default state of the toggle when the component is placed on the canvas (true for on, false for off).</param>
        protected virtual void AddToggleState(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string tooltip, bool defaultState)
        {
            // Returns without adding a toggle if a string value is already stored under this name.
            if (GetValue(componentAttributeName, (string)null) != null) return;

            ComponentStateToggle t = new ComponentStateToggle(componentAttributeName, menuText, falseStateMessage, trueStateMessage, tooltip, defaultState);
            t.ToggleClicked += UpdateToggles;
            booleanToggles.Add(t);
            SetValue(componentAttributeName, defaultState);
            // Each toggle contributes one line to the message.
            Message += (string.IsNullOrEmpty(Message) ? "" : "\n") + (defaultState ? trueStateMessage : falseStateMessage);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            foreach (ComponentStateToggle boolSet in booleanToggles) boolSet.AddToMenu(menu);
        }

        /// <summary>
        /// Rebuilds the component message from the toggle states and expires the solution.
        /// </summary>
        protected virtual void UpdateToggles(object sender, ToggleClickedEventArgs eventArgs)
        {
            // Rebuilt from every toggle. Empty messages are skipped without leaving blank lines.
            string msg = "";
            foreach (ComponentStateToggle t in booleanToggles)
            {
                string k = t.State ? t.TrueStateMessage : t.FalseStateMessage;
                if (!string.IsNullOrEmpty(k) && !string.IsNullOrEmpty(msg)) msg += "\n";
                msg += k;
            }
            Message = msg;
            ExpireSolution(true);
        }

        public virtual void OnButtonActivate(object sender, EventArgs e)
        {
            ExpireSolution(true);
        }

        public bool IsButtonActive
        {
            get
            {
                return m_attributes is ComponentButton b && b.Active;
            }
            set
            {
                if (m_attributes is ComponentButton b) b.Active = value;
            }
        }

        internal virtual void RegisterAutoFills() { }

        /// <summary>
        /// Each toggle state is written under its AttributeName before the base data.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            foreach (ComponentStateToggle t in booleanToggles) writer.SetBoolean(t.AttributeName, t.State);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            foreach (ComponentStateToggle t in booleanToggles)
            {
                // A missing key reads as false, so a file without it turns a default-true toggle
                // off.
                bool toggleState = false;
                reader.TryGetBoolean(t.AttributeName, ref toggleState);
                // ForceToggle raises ToggleClicked, which rebuilds the message and expires the
                // solution.
                if (toggleState != t.State) t.ForceToggle();
            }
            bool r = base.Read(reader);
            // Auto-fills are registered again after the base has restored the parameters.
            RegisterAutoFills();
            return r;
        }

        /// <summary>
        /// The index must be within booleanToggles, otherwise this throws. Nothing happens when the
        /// state already matches.
        /// </summary>
        internal void SetBooleanToggle(int index, bool value)
        {
            if (this.booleanToggles[index].State != value)
            {
                this.booleanToggles[index].ForceToggle();
                string msg = "";
                foreach (ComponentStateToggle t in booleanToggles)
                {
                    string k = t.State ? t.TrueStateMessage : t.FalseStateMessage;
                    if (!string.IsNullOrEmpty(k) && !string.IsNullOrEmpty(msg)) msg += "\n";
                    msg += k;
                }
                Message = msg;
            }
        }

        protected Param_String AddFilePathInput()
        {
            return new Param_String
            {
                Name = "FilePath",
                NickName = "F",
                Description = "File path for external reference files. The active document will be ignored.",
                Optional = false,
                Access = GH_ParamAccess.item
            };
        }
    }


    /// <summary>
    /// Extension of <see cref="SelreToComponent"/> that adds support for an optional Version integer input.
    /// </summary>
    public abstract class SelreToComponentWithVersionInput : SelreToComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// The input index where the optional Version input may be inserted. It is set to the input
        /// count when RegisterInputParams runs.
        /// </summary>
        internal int InputLocation;

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only one Version input is allowed: insertion is permitted only at InputLocation and
            // only while no input already occupies it.
            return side == GH_ParameterSide.Input && index == InputLocation && !(Params.Input.Count > InputLocation);
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only the Version slot can be removed; other inputs are fixed.
            return side == GH_ParameterSide.Input && index == InputLocation;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return new Param_Integer
            {
                Name = "Version",
                NickName = "V",
                Description = "Define Rhino Version.",
                Optional = true,
                Access = GH_ParamAccess.item,
            };
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        { }

        protected SelreToComponentWithVersionInput(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            InputLocation = Params.Input.Count;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            return base.Read(reader);
        }
    }

}
