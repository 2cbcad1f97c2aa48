/*
 * Holds one on/off option for a component's context menu, along with the message to show for each
 * state. AddToMenu adds a checked menu item. A click on that item, or a call to ForceToggle, flips
 * State and raises ToggleClicked with the new state's message. SelreToComponent subscribes its
 * UpdateToggles to that event, then rebuilds its message from every toggle and expires its
 * solution.
 */
using Grasshopper.Kernel;
using System;
using System.Windows.Forms;

namespace SelreTo.Types.Components
{
    public class ComponentStateToggle
    {
        public string TrueStateMessage, FalseStateMessage, AttributeName, ToolTipText, MenuText;
        public bool State;

        public ComponentStateToggle(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string toolTipText, bool defaultState)
        {
            TrueStateMessage = trueStateMessage;
            FalseStateMessage = falseStateMessage;
            AttributeName = componentAttributeName;
            ToolTipText = toolTipText;
            MenuText = menuText;
            State = defaultState;
        }

        public void AddToMenu(ToolStripDropDown menu)
        {
            // The check mark shows State as it is when the menu is built.
            GH_DocumentObject.Menu_AppendItem(menu, MenuText, OnToggleClicked, true, State).ToolTipText = ToolTipText;
        }


        public event EventHandler<ToggleClickedEventArgs> ToggleClicked;
        

        protected virtual void OnToggleClicked(object sender, EventArgs e)
        {
            State = !State;
            ToggleClicked?.Invoke(this, new ToggleClickedEventArgs() { Message = State ? TrueStateMessage : FalseStateMessage });
        }

        /// <summary>
        /// Does the same as a click but needs no menu sender. SelreToComponent.Read and
        /// SetBooleanToggle call it to bring State in line with a stored value.
        /// </summary>
        public void ForceToggle()
        {
            State = !State;
            ToggleClicked?.Invoke(this, new ToggleClickedEventArgs() { Message = State ? TrueStateMessage : FalseStateMessage });
        }

        public class ToggleClickedEventArgs : EventArgs {
            public string Message { get; set; }
        }

    }
}
