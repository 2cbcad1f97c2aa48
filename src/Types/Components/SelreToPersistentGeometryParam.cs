/*
 * Provides a generic base for a persistent geometry parameter that also acts as a Grasshopper
 * preview object. Wire drawing, mesh drawing and the clipping box are forwarded to the base
 * class's preview helpers, preview and bake are always reported as possible, and the Hidden flag
 * is stored in m_hidden.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace SelreTo.Types.Components
{
    public abstract class SelreToPersistentGeometryParam<T> : GH_PersistentGeometryParam<T>, IGH_PreviewObject
        where T : class, IGH_GeometricGoo
    {
        protected bool m_hidden;
        protected SelreToPersistentGeometryParam(GH_InstanceDescription nTag) : base(nTag)
        {
        }
        protected SelreToPersistentGeometryParam(GH_InstanceDescription nTag, bool bIsListParam) : base(nTag, bIsListParam)
        {
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public bool Hidden
        {
            get
            {
                return m_hidden;
            }
            set
            {
                m_hidden = value;
            }
        }

        public bool IsPreviewCapable => true;
        /// <summary>
        /// The clipping box is recomputed on each read rather than cached.
        /// </summary>
        public BoundingBox ClippingBox => Preview_ComputeClippingBox();
        public bool IsBakeCapable => true;
    }
}
