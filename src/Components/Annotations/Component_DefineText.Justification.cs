using Rhino.DocObjects;

namespace SelreTo.Components.Annotations
{
    public partial class Component_DefineText
    {
        /// <summary>
        /// Splits a justification name that AutoFillValueList offers, such as "BottomLeft" or
        /// "MiddleCenter", into its vertical and horizontal alignment. A part that is not known
        /// gives Bottom or Left.
        /// </summary>
        private static void MapJustification(string justification, out TextVerticalAlignment verticalAlignment, out TextHorizontalAlignment horizontalAlignment)
        {
            verticalAlignment = justification.StartsWith("Top") ? TextVerticalAlignment.Top
                : justification.StartsWith("Middle") ? TextVerticalAlignment.Middle
                : TextVerticalAlignment.Bottom;
            horizontalAlignment = justification.EndsWith("Center") ? TextHorizontalAlignment.Center
                : justification.EndsWith("Right") ? TextHorizontalAlignment.Right
                : TextHorizontalAlignment.Left;
        }
    }
}
