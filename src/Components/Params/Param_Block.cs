using System;
using System.Collections.Generic;
using System.Drawing;
using SelreTo.Types.Blocks;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace SelreTo.Components.Params
{
    /// <inheritdoc />
    /// <summary>
    /// SelreTo Goo with access to <see cref="G:selreTo.Components.Params.Param_Block" />
    /// </summary>
    public class Param_Block : GH_PersistentParam<SelreToBlock>
    {
        /// <inheritdoc />
        /// <summary>
        /// override to get item under the params category
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <inheritdoc />
        protected override Bitmap Icon => null;

        /// <inheritdoc />
        public override string TypeName => "Block";

        /// <inheritdoc />
        public override Guid ComponentGuid => new Guid("877A63A0-03B5-4C4C-90F9-65F1B7F86F65");
        
        #region Public Constructors

        public Param_Block()
            : base(new GH_InstanceDescription("selreTo Block", "Block", "Contains selreTo Block", "selreTo", "08 Params"))
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <inheritdoc />
        protected override SelreToBlock InstantiateT()
        {
            return new SelreToBlock();
        }

        ///<summary>
        /// Casts incoming data to a block; instance definitions are placed with the identity transform.
        ///</summary> 
        protected override SelreToBlock PreferredCast(object data)
        {
            // Only instance definitions convert; they are placed at the identity transform, so
            // they sit at the definition's own coordinates.
            if (data is SelreToInstanceDefinition casted) return new SelreToBlock(casted, Transform.Identity);
            // Returning null leaves any other input to Grasshopper's default casting.
            return null;
        }

        /// <inheritdoc />
        protected override GH_GetterResult Prompt_Singular(ref SelreToBlock value)
        {
            // Picking blocks from the viewport is not supported; both prompts cancel straight
            // away.
            return GH_GetterResult.cancel;
        }

        /// <inheritdoc />
        protected override GH_GetterResult Prompt_Plural(ref List<SelreToBlock> values)
        {
            return GH_GetterResult.cancel;
        }

        #endregion Protected Methods
    }
}
