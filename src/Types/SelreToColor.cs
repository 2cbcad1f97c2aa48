/*
 * Extends the Grasshopper colour with the Rhino colour source read from object attributes, and
 * adds a display mode that decides whether ToString shows that source.
 */
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;

namespace SelreTo.Types
{
    public class SelreToColor : GH_Colour
    {
        public ObjectColorSource source { get; set; }

        /// <summary>
        /// Defaults to BySource, the first enum value, so ToString shows the source unless this is
        /// set to ByObject.
        /// </summary>
        public ColorMode mode { get; set; }

        public enum ColorMode { BySource, ByObject }

        public SelreToColor()
        {
            source = ObjectColorSource.ColorFromObject;
        }

        public SelreToColor(Color c)
          : base(c)

        {
            source = ObjectColorSource.ColorFromObject;
        }

        public SelreToColor(SelreToData att)
        {
            source = att.Attributes.ColorSource;
            this.Value = att.Attributes.ObjectColor;
        }

        public SelreToColor(ObjectAttributes att)
        {
            source = att.ColorSource;
            this.Value = att.ObjectColor;
        }

        public override string TypeName => "SelreTo Color";

        public override string TypeDescription => "SelreTo Color";

        /// <summary>
        /// Accepts any GH_Colour, including another SelreToColor, and resets the source to
        /// ColorFromObject, so a cast keeps the colour value but not its source.
        /// </summary>
        public override bool CastFrom(object data)
        {
            if (data is GH_Colour)
            {
                this.Value = ((GH_Colour)data).Value;
                source = ObjectColorSource.ColorFromObject;

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            var colorString = base.ToString();
            if (mode != ColorMode.BySource) return colorString;
            // For example, a layer-sourced colour prints only ColorFromLayer, while an object
            // colour prints ColorFromObject followed by the base colour text.
            return source == ObjectColorSource.ColorFromObject ? source + " : " + colorString : source.ToString();
        }
    }
}
