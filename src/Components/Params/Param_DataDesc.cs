/*
 * Passes generic data through and can drop a signed number of levels from every branch path, while
 * a chain of linked description parameters keeps one shared nickname. The menu actions change the
 * shift, set expire and collect again, so CollectVolatileData_FromSources rebuilds the tree and
 * expires the solution once. ObjectChanged events drive naming: a new source makes the parameter
 * take a name from upstream, and a nickname edit is pushed from every upstream root down through
 * all description parameters, which are recognised by their TypeName. The shift and the user-named
 * flag are saved with the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
namespace SelreTo.Components.Params
{
    public class Param_DataDesc : Param_GenericObject
    {
        /// <summary>
        /// The nickname recorded at the end of each ObjectChanged event, passed to
        /// PropagateUpstream on the next nickname change.
        /// </summary>
        string _oldNick;
        /// <summary>
        /// Signed count of path levels to drop: positive removes leading indices, negative removes
        /// trailing ones, and zero leaves the tree as collected.
        /// </summary>
        internal int shift;
        /// <summary>
        /// Set by the menu actions so that the next collection expires the solution exactly once.
        /// </summary>
        bool expire;
        /// <summary>
        /// True once the user has edited the nickname; after that, a new source no longer supplies
        /// its Name.
        /// </summary>
        bool nameHasBeenChanged;
        public override void CreateAttributes()
        {
            m_attributes = new Types.Components.DescMessage(this);
        }
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            var incButton = Menu_AppendItem(menu, "Shift +1", IncreaseShift);
            var decButton = Menu_AppendItem(menu, "Shift -1", DecreaseShift);
            var remButton = Menu_AppendItem(menu, "Remove Shifting", ResetShift);
            incButton.Image = Properties.Resources.ShiftFromStart;
            decButton.Image = Properties.Resources.ShiftFromEnd;
            Menu_AppendSeparator(menu);
            base.AppendAdditionalMenuItems(menu);
           var propagateButton = Menu_AppendItem(menu, "Link/Propagate", Propagate);
            propagateButton.ToolTipText = "Add another description to the canvas and connect to this instance";
        }
        protected override IGH_Goo PreferredCast(object data)
        {
            // Null stays null; any other value goes through GH_Convert.ToGoo.
            return data == null ? null : GH_Convert.ToGoo(data);
        }
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Subscribing here keeps naming in step with source and nickname edits for as long as
            // the object is in the document.
            this.Hidden = true;
            this.ObjectChanged += OnObjectChanged;
        }
        public override string TypeName
        {
            get
            {
                // Other methods compare TypeName against this exact string to find description
                // parameters in a chain, so changing it would break the naming walks.
                return "selreToDataDescription";
            }
        }
        public override Guid ComponentGuid =>
            new Guid("5BD835D3-A4C1-4922-839B-3A9EBEB78B67");

            protected override System.Drawing.Bitmap Icon =>
            Properties.Resources.ef_selreTo_Data_Description;
        protected override void CollectVolatileData_FromSources()
        {
            base.CollectVolatileData_FromSources();
            int abs_shift = Math.Abs(this.shift);
            if (abs_shift > 0)
            {
                GH_Structure<IGH_Goo> data = m_data.ShallowDuplicate();
                GH_Structure<IGH_Goo> shiftStructure = new GH_Structure<IGH_Goo>();
                for (int i = 0; i < data.PathCount; i++)
                {
                    GH_Path route = data.Paths[i];
                    // A path with no more indices than the shift cannot be shortened, so the whole
                    // result falls back to the unshifted data, discarding branches already
                    // appended, and a warning is raised.
                    if (route.Indices.Count() <= abs_shift)
                    {
                        shiftStructure = data;
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Tree does not have enough depth to shift.");
                        break;
                    }
                    for (int j = 0; j < abs_shift; j++)
                    {
                        // Example with shift 2 on path {0;1;2}: culling the first element twice
                        // gives {2}; with shift -2, culling the last element twice gives {0}.
                        route = (this.shift < 0) ? route.CullElement() : route.CullFirstElement();  
                    }
                    // Branches whose shortened paths coincide are appended under one path: with
                    // shift 1, {0;0} and {1;0} both land on {0}, in their original order.
                    shiftStructure.AppendRange(data.Branches[i], route);
                }
                this.m_data = shiftStructure;
                // Expiring starts a new solve that collects again; clearing the flag stops that
                // from looping.
                if (this.expire)
                {
                    this.ExpireSolution(true);
                    this.expire = false;
                }
            }
            else if (this.expire)
            {
                this.ExpireSolution(true);
                this.expire = false;
            }
            base.OnVolatileDataCollected();
        }
        public void IncreaseShift(object sender, EventArgs e)
        {
            Shift(sender, e, true);
        }
        public void DecreaseShift(object sender, EventArgs e)
        {
            Shift(sender, e, false);
        }
        public void ResetShift(object sender, EventArgs e)
        {
            this.shift = 0;
            this.expire = true;
            CollectData();
            CollectVolatileData_FromSources();
        }
        protected void Shift(object sender, EventArgs e, bool increase)
        {
            // The shift has no bounds here; a value too deep for the incoming tree is caught
            // during collection by the depth warning.
            this.shift = increase ? this.shift + 1 : this.shift - 1;
            this.expire = true;
            CollectData();
            CollectVolatileData_FromSources();
            // Copies the new shift to the attributes and lays them out again so the canvas shows
            // it.
            var desc = m_attributes as Types.Components.DescMessage;
            if(desc is not null)
            {
                desc.shift = this.shift;
                desc.ExpireLayout();
                desc.PerformLayout();
            }
        }
        private void Propagate(object sender, EventArgs e)
        {
            GH_Canvas myCanvas = Grasshopper.Instances.ActiveCanvas;
            GH_Document graasshopperDocument = Grasshopper.Instances.ActiveCanvas.Document;
            PointF locationPt = this.Attributes.Pivot;
            float y;
            float x;
            float xParamOffset = 200;
            float yParamOffset = 125;
            // Each copy goes one row lower than the last, so it does not sit on top of an earlier
            // copy.
            y = locationPt.Y + yParamOffset * this.Recipients.Count;
            // Example: with the pivot at (100, 50) and two existing recipients, the copy goes to
            // (300, 300).
            x = locationPt.X + xParamOffset;

            var A_Param = AddParam(new PointF(x, y), myCanvas, graasshopperDocument);
            A_Param.AddSource(this);
            A_Param.ExpireSolution(true);
        }
        private static IGH_Param AddParam(System.Drawing.PointF myPt, Grasshopper.GUI.Canvas.GH_Canvas myCanvas, Grasshopper.Kernel.GH_Document grasshopperDocument)
        {
            Param_DataDesc p = new Param_DataDesc
            {
                Hidden = true
            };
            // The copy is inserted at an index one past the current object count, with no undo
            // record, and is positioned only after it is in the document.
            int index = Grasshopper.Instances.ActiveCanvas.Document.ObjectCount + 1;
            grasshopperDocument.AddObject(p, false, index);
            p.Attributes.Pivot = myPt;
            return p;
        }
        private void OnObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            // Only source and nickname changes are handled, but _oldNick is refreshed after every
            // event type.
            switch (e.Type)
            {
                case GH_ObjectEventType.Sources:
                    {
                        this.InheritNameFromUpstream(this);
                        break;
                    }
                case GH_ObjectEventType.NickName:
                    {
                        this.PropagateUpstream(this, _oldNick);
                        this.Attributes.ExpireLayout();
                        this.Attributes.PerformLayout();
                        Grasshopper.Instances.ActiveCanvas.Refresh();
                        nameHasBeenChanged = true;
                        break;
                    }
            }
            _oldNick = this.NickName;
        }

        private void InheritNameFromUpstream(IGH_Param currParam)
        {
            int count = currParam.SourceCount;
            if (count <= 0) return;
            // When several sources are connected, only the last one supplies the name.
            var source = currParam.Sources[count - 1];
            string nick = string.Empty;
            var sourceStr = source.ToString();
            // Another description parameter or a Grasshopper.Kernel.Special object passes its
            // NickName; any other source passes its Name until the user has named this parameter.
            if (source.TypeName.Equals("selreToDataDescription") || sourceStr.Contains("Grasshopper.Kernel.Special"))
            {
                nick = source.NickName;
            }
            else
            {
                // A proxy source leaves this name and the downstream descriptions unchanged.
                if (source is Grasshopper.Kernel.Parameters.GH_ProxyParameter) return;
                if (source is not null && nameHasBeenChanged == false)
                {
                    nick = source.Name;
                }
                else nick = this.NickName;
            }
            if (nick != string.Empty)
            {
                if (currParam.NickName == nick)
                {
                    // Returning when the name already matches stops the rename from recursing
                    // through descriptions that are already up to date.
                    return;
                }
                currParam.NickName = nick;
            }
            RenameDownstream(currParam, nick);            
        }
        private void PropagateUpstream(IGH_Param currParam, string oldNick)
        {
            List<IGH_Param> descriptionRoots = new List<IGH_Param>();
            // Roots are the first non-description sources found upstream, or a description with no
            // sources; renaming down from each root covers the whole linked chain, including side
            // branches.
            GetUpstreamDescriptionSources(this, ref descriptionRoots);
            foreach (IGH_Param d in descriptionRoots)
            {
                RenameDownstream(d, this.NickName);
            }
            descriptionRoots.Clear();
        }
        private static void GetUpstreamDescriptionSources(IGH_Param currParam, ref List<IGH_Param> descriptionRoots)
        {
            if(currParam.SourceCount > 0)
            {
                foreach(IGH_Param ipar in currParam.Sources)
                {
                    // The walk continues through description parameters, and any other source ends
                    // it and is kept as a root.
                    if (ipar.TypeName.Equals("selreToDataDescription"))
                    {
                        GetUpstreamDescriptionSources(ipar, ref descriptionRoots);
                    }
                    else 
                    {
                        descriptionRoots.Add(ipar);
                    }
                }
            }
            else
            {
                descriptionRoots.Add(currParam);
            }
        }
        private void RenameDownstream(IGH_Param currParam, string newNickName)
        {
            foreach (var child in currParam.Recipients)
            {
                // Recipients that are not description parameters end the walk, so ordinary
                // components are never renamed.
                if (child.TypeName.Equals("selreToDataDescription"))
                {
                    child.NickName = newNickName;
                    child.Attributes.ExpireLayout();
                    RenameDownstream(child, newNickName);
                }
            }
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The keys ShiftDepth and isNameSet must match the ones Read looks up.
            writer.SetInt32("ShiftDepth", this.shift);
            writer.SetBoolean("isNameSet", this.nameHasBeenChanged);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
          
            // A file without these keys throws here, which resets the shift to zero and marks the
            // name as not user-set.
            try
            {
                this.shift = reader.GetInt32("ShiftDepth");
                this.nameHasBeenChanged = reader.GetBoolean("isNameSet");
                
            }
            catch (Exception)
            {
                this.shift = 0;
                this.nameHasBeenChanged = false;
            }
            return base.Read(reader);
        }
    }
}
