using Grasshopper.Kernel;

namespace SelreTo.Types.Components
{
    /// <summary>
    /// A component with no parameters and a button. A click expires the component; its
    /// OnSolutionExpired then acts on the components that FindAssociatedComponents gathers.
    /// </summary>
    public abstract class ComponentWithButtonOnly : SelreToComponent
    {
        protected ComponentWithButtonOnly(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            SolutionExpired += OnSolutionExpired;
        }

        /// <summary>
        /// True from a click of the button until the solution it started has run.
        /// </summary>
        public bool ButtonPressed
        {
            get => IsButtonActive;
            set => IsButtonActive = value;
        }

        /// <summary>
        /// Lets the next expiry release the components that a click activated; reset once it has.
        /// </summary>
        public bool IsDataCollected { get; set; }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, NickName);
        }

        public virtual void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e) { }

        public virtual void FindAssociatedComponents() { }

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

        protected override void SolveInstance(IGH_DataAccess DA) { }
    }
}
