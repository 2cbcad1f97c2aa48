// Stand-in for RhinoCommon's annotations (Rhino.Geometry and Rhino.DocObjects): dimension styles,
// text, dimensions, leaders, hatches and text dots, kept as their defining points and text.
// Measured values are computed from the points; nothing is drawn. Written from the calls that
// selreTo makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Rhino.DocObjects;

namespace Rhino.DocObjects
{
    public enum TextHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Auto = 3
    }

    public enum TextVerticalAlignment
    {
        Top = 0,
        MiddleOfTop = 1,
        BottomOfTop = 2,
        Middle = 3,
        MiddleOfBottom = 4,
        Bottom = 5,
        BottomOfBoundary = 6
    }

    public class Font
    {
        public Font(string familyName)
        {
            FaceName = familyName ?? string.Empty;
        }

        public string FaceName { get; set; }

        public override string ToString() => FaceName;
    }

    /// <summary>
    /// How annotations look: text height, font, mask, alignment and number formats. A child style (ParentId
    /// set) holds overrides of its parent.
    /// </summary>
    public class DimensionStyle : ModelComponent
    {
        public enum MaskType
        {
            MaskBackground = 0,
            MaskColor = 1
        }

        public override ModelComponentType ComponentType => ModelComponentType.DimStyle;

        public Guid ParentId { get; set; }

        public double TextHeight { get; set; } = 1.0;

        public string FontName { get; set; } = "Arial";

        [JsonIgnore]
        public Font Font
        {
            get { return new Font(FontName); }
            set { FontName = value?.FaceName ?? string.Empty; }
        }

        public int LengthResolution { get; set; } = 2;

        public int AngleResolution { get; set; } = 2;

        public double DimensionScale { get; set; } = 1.0;

        public bool MaskEnabled { get; set; }

        public MaskType MaskColorSource { get; set; }

        public System.Drawing.Color MaskColor { get; set; } = System.Drawing.Color.White;

        public double MaskOffset { get; set; }

        public TextHorizontalAlignment TextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;

        public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Bottom;

        public override bool IsValid => !string.IsNullOrEmpty(Name) || ParentId != Guid.Empty;

        /// <summary>
        /// Copies every setting but the identity (id, index, name).
        /// </summary>
        public void CopyFrom(DimensionStyle source)
        {
            TextHeight = source.TextHeight;
            FontName = source.FontName;
            LengthResolution = source.LengthResolution;
            AngleResolution = source.AngleResolution;
            DimensionScale = source.DimensionScale;
            MaskEnabled = source.MaskEnabled;
            MaskColorSource = source.MaskColorSource;
            MaskColor = source.MaskColor;
            MaskOffset = source.MaskOffset;
            TextHorizontalAlignment = source.TextHorizontalAlignment;
            TextVerticalAlignment = source.TextVerticalAlignment;
        }

        public DimensionStyle Duplicate() => Duplicate(Name, Id, ParentId);

        public DimensionStyle Duplicate(string newName) => Duplicate(newName, Guid.NewGuid(), ParentId);

        public DimensionStyle Duplicate(string newName, Guid newId, Guid newParentId)
        {
            var copy = new DimensionStyle { Name = newName, Id = newId, ParentId = newParentId, IsReference = IsReference };
            copy.CopyFrom(this);
            return copy;
        }
    }
}

namespace Rhino.Geometry
{
    public enum AnnotationType
    {
        Unset,
        Aligned,
        Angular,
        Diameter,
        Radius,
        Rotated,
        Ordinate,
        ArcLen,
        CenterMark,
        Text,
        Leader,
        Angular3pt
    }

    public enum TextJustification
    {
        None = 0,
        Left = 1,
        Center = 2,
        Right = 4,
        Bottom = 65536,
        Middle = 131072,
        Top = 262144,
        BottomLeft = 65537,
        BottomCenter = 65538,
        BottomRight = 65540,
        MiddleLeft = 131073,
        MiddleCenter = 131074,
        MiddleRight = 131076,
        TopLeft = 262145,
        TopCenter = 262146,
        TopRight = 262148
    }

    /// <summary>
    /// Text, dimensions and leaders: a plane, text, and a style with possible overrides.
    /// </summary>
    public abstract class AnnotationBase : GeometryBase
    {
        private DimensionStyle _parent;

        public Plane Plane { get; set; } = Plane.WorldXY;

        public string PlainText { get; set; } = string.Empty;

        /// <summary>
        /// The text with its formatting; the stand-in keeps no formatting, so it is the plain text.
        /// </summary>
        [JsonIgnore]
        public string RichText
        {
            get { return PlainText; }
            set { PlainText = value ?? string.Empty; }
        }

        public Guid DimensionStyleId { get; set; }

        /// <summary>
        /// The style's settings that this annotation overrides.
        /// </summary>
        public DimensionStyle OverrideStyle { get; set; }

        public override ObjectType ObjectType => ObjectType.Annotation;

        [JsonIgnore]
        public DimensionStyle ParentDimensionStyle
        {
            get { return _parent ?? RhinoDoc.ActiveDoc?.DimStyles.FindId(DimensionStyleId); }
            set
            {
                _parent = value;
                DimensionStyleId = value?.Id ?? Guid.Empty;
            }
        }

        /// <summary>
        /// The style in effect: the parent with this annotation's overrides.
        /// </summary>
        [JsonIgnore]
        public DimensionStyle DimensionStyle => GetDimensionStyle(ParentDimensionStyle);

        public DimensionStyle GetDimensionStyle(DimensionStyle parentDimStyle)
        {
            var style = (OverrideStyle ?? parentDimStyle ?? new DimensionStyle { Name = "Default" }).Duplicate();
            style.Name = parentDimStyle?.Name ?? style.Name;
            return style;
        }

        public bool SetOverrideDimStyle(DimensionStyle overrideStyle)
        {
            OverrideStyle = overrideStyle?.Duplicate();
            return true;
        }

        private DimensionStyle Override()
        {
            if (OverrideStyle == null) OverrideStyle = GetDimensionStyle(ParentDimensionStyle);
            return OverrideStyle;
        }

        [JsonIgnore]
        public double TextHeight
        {
            get { return DimensionStyle.TextHeight; }
            set { Override().TextHeight = value; }
        }

        [JsonIgnore]
        public Font Font
        {
            get { return DimensionStyle.Font; }
            set { Override().Font = value; }
        }

        [JsonIgnore]
        public bool MaskEnabled
        {
            get { return DimensionStyle.MaskEnabled; }
            set { Override().MaskEnabled = value; }
        }

        [JsonIgnore]
        public DimensionStyle.MaskType MaskColorSource
        {
            get { return DimensionStyle.MaskColorSource; }
            set { Override().MaskColorSource = value; }
        }

        [JsonIgnore]
        public System.Drawing.Color MaskColor
        {
            get { return DimensionStyle.MaskColor; }
            set { Override().MaskColor = value; }
        }

        [JsonIgnore]
        public double MaskOffset
        {
            get { return DimensionStyle.MaskOffset; }
            set { Override().MaskOffset = value; }
        }

        public bool TextIsWrapped { get; set; }

        public double FormatWidth { get; set; }

        public double TextRotationRadians { get; set; }

        [JsonIgnore]
        public TextHorizontalAlignment TextHorizontalAlignment
        {
            get { return DimensionStyle.TextHorizontalAlignment; }
            set { Override().TextHorizontalAlignment = value; }
        }

        [JsonIgnore]
        public TextVerticalAlignment TextVerticalAlignment
        {
            get { return DimensionStyle.TextVerticalAlignment; }
            set { Override().TextVerticalAlignment = value; }
        }

        /// <summary>
        /// Sets the text; the style is that of the annotation from now on.
        /// </summary>
        public void SetRichText(string richText, DimensionStyle dimstyle)
        {
            RichText = richText;
            if (dimstyle != null && dimstyle.ParentId == Guid.Empty && dimstyle.Id != Guid.Empty) ParentDimensionStyle = dimstyle;
        }

        internal abstract IEnumerable<Point3d> AnnotationPoints { get; }

        internal override IEnumerable<Point3d> DefiningPoints => new[] { Plane.Origin }.Concat(AnnotationPoints);

        internal abstract void ApplyToPoints(Func<Point3d, Point3d> map);

        internal override void Apply(Func<Point3d, Point3d> map)
        {
            var p = Plane;
            var o = map(p.Origin);
            Plane = new Plane(o, map(p.Origin + p.XAxis) - o, map(p.Origin + p.YAxis) - o);
            ApplyToPoints(map);
        }
    }

    public class TextEntity : AnnotationBase
    {
        /// <summary>
        /// The horizontal and vertical alignment in one value.
        /// </summary>
        [JsonIgnore]
        public TextJustification Justification
        {
            get
            {
                int h = TextHorizontalAlignment == TextHorizontalAlignment.Center ? 2 : TextHorizontalAlignment == TextHorizontalAlignment.Right ? 4 : 1;
                int v = TextVerticalAlignment == TextVerticalAlignment.Top ? 262144 : TextVerticalAlignment == TextVerticalAlignment.Middle ? 131072 : 65536;
                return (TextJustification)(h | v);
            }
            set
            {
                int j = (int)value;
                TextHorizontalAlignment = (j & 2) != 0 ? TextHorizontalAlignment.Center : (j & 4) != 0 ? TextHorizontalAlignment.Right : TextHorizontalAlignment.Left;
                TextVerticalAlignment = (j & 262144) != 0 ? TextVerticalAlignment.Top : (j & 131072) != 0 ? TextVerticalAlignment.Middle : TextVerticalAlignment.Bottom;
            }
        }

        public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
        {
            var entity = new TextEntity { Plane = plane, TextIsWrapped = wrapped, FormatWidth = rectWidth, TextRotationRadians = rotationRadians };
            entity.ParentDimensionStyle = style;
            entity.PlainText = text ?? string.Empty;
            return entity;
        }

        /// <summary>
        /// The corners of the text's box: as wide as the text at 0.6 of the height a character.
        /// </summary>
        internal override IEnumerable<Point3d> AnnotationPoints
        {
            get
            {
                double h = DimensionStyle.TextHeight;
                double w = h * 0.6 * (PlainText ?? "").Length;
                return new[] { Plane.PointAt(w, 0), Plane.PointAt(w, h), Plane.PointAt(0, h) };
            }
        }

        internal override void ApplyToPoints(Func<Point3d, Point3d> map) { }

        /// <summary>
        /// The outline of the text's box, as the one curve that stands for its letters.
        /// </summary>
        public Curve[] CreateCurves(DimensionStyle dimStyle, bool allowOpen, double smallCapsScale, double spacing)
        {
            var corners = new[] { Plane.Origin }.Concat(AnnotationPoints).ToList();
            corners.Add(Plane.Origin);
            return new Curve[] { new PolylineCurve(corners) };
        }

        /// <summary>
        /// All three arguments are ignored, and the result is a single Brep built from the text
        /// box's corner points. RhinoCommon builds surfaces from the outlines of the letters.
        /// </summary>
        public Brep[] CreateSurfaces(DimensionStyle dimStyle, double smallCapsScale, double spacing)
            => new[] { new Brep(new[] { Plane.Origin }.Concat(AnnotationPoints), 1, false) };
    }

    /// <summary>
    /// A leader: text at the last of its points.
    /// </summary>
    public class Leader : AnnotationBase
    {
        public List<Point3d> Points { get; set; } = new List<Point3d>();

        [JsonIgnore]
        public Point3d[] Points3D => Points.ToArray();

        public static Leader Create(string text, Plane plane, DimensionStyle dimstyle, Point3d[] points)
        {
            var leader = new Leader { Plane = plane, PlainText = text ?? string.Empty, Points = points.ToList() };
            leader.ParentDimensionStyle = dimstyle;
            return leader;
        }

        internal override IEnumerable<Point3d> AnnotationPoints => Points;

        internal override void ApplyToPoints(Func<Point3d, Point3d> map) => Points = Points.Select(map).ToList();
    }

    /// <summary>
    /// A measured annotation; its text shows the measure unless text is set.
    /// </summary>
    public abstract class Dimension : AnnotationBase
    {
        [JsonIgnore]
        public abstract double NumericValue { get; }

        protected static string Format(double value, int resolution) => Math.Round(value, resolution).ToString("0." + new string('#', Math.Max(0, resolution)), CultureInfo.InvariantCulture);

        /// <summary>
        /// The unit system argument is ignored and the text is only the rounded number, so 12.346
        /// at resolution 2 gives "12.35" and 3.0 gives "3". RhinoCommon formats the text by the
        /// style's length display settings and units.
        /// </summary>
        public string GetDistanceDisplayText(UnitSystem unitsystem, DimensionStyle style)
            => Format(NumericValue * (style?.DimensionScale ?? 1), style?.LengthResolution ?? 2);
    }

    /// <summary>
    /// The distance between two points along the plane's x axis, with a dimension line offset.
    /// </summary>
    public class LinearDimension : Dimension
    {
        public LinearDimension() { }

        /// <summary>
        /// The points are given in the plane's coordinates; they move with the plane.
        /// </summary>
        public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
        {
            Plane = dimensionPlane;
            ExtensionLine1End = extensionLine1End;
            ExtensionLine2End = extensionLine2End;
            DimensionLinePoint = pointOnDimensionLine;
        }

        public Point2d ExtensionLine1End { get; set; }

        public Point2d ExtensionLine2End { get; set; }

        public Point2d DimensionLinePoint { get; set; }

        public override double NumericValue => Math.Abs(ExtensionLine2End.X - ExtensionLine1End.X) * Plane.XAxis.Length;

        private Point3d World(Point2d p) => Plane.PointAt(p.X, p.Y);

        internal override IEnumerable<Point3d> AnnotationPoints => new[] { World(ExtensionLine1End), World(ExtensionLine2End), World(DimensionLinePoint) };

        internal override void ApplyToPoints(Func<Point3d, Point3d> map) { }
    }

    /// <summary>
    /// The angle of an arc about its centre.
    /// </summary>
    public class AngularDimension : Dimension
    {
        public AngularDimension() { }

        public AngularDimension(Arc arc, double offset)
        {
            Plane = arc.Plane;
            Center = arc.Center;
            DefPoint1 = arc.StartPoint;
            DefPoint2 = arc.EndPoint;
            var mid = arc.MidPoint - arc.Center;
            mid.Unitize();
            DimlinePoint = arc.MidPoint + mid * offset;
        }

        public Point3d Center { get; set; }

        public Point3d DefPoint1 { get; set; }

        public Point3d DefPoint2 { get; set; }

        public Point3d DimlinePoint { get; set; }

        /// <summary>
        /// The angle in degrees, on the side of the dimension line point: the larger angle when
        /// that point lies outside the smaller one.
        /// </summary>
        public override double NumericValue
        {
            get
            {
                var a = DefPoint1 - Center;
                var b = DefPoint2 - Center;
                var d = DimlinePoint - Center;
                double angle = Angle(a, b);
                return Angle(a, d) + Angle(d, b) > angle + 1e-6 ? 360 - angle : angle;
            }
        }

        private static double Angle(Vector3d a, Vector3d b)
        {
            double cos = (a * b) / (a.Length * b.Length);
            return RhinoMath.ToDegrees(Math.Acos(Math.Max(-1, Math.Min(1, cos))));
        }

        /// <summary>
        /// A dimension on the plane about its origin, from the two definition points; the arrow
        /// points only place the text.
        /// </summary>
        public static AngularDimension Create(Guid dimStyleId, Plane plane, Point3d defpoint1, Point3d defpoint2, Point3d arrowpoint1, Point3d arrowpoint2, Point3d dimlinepoint)
        {
            var dim = new AngularDimension { Plane = plane, Center = plane.Origin, DefPoint1 = defpoint1, DefPoint2 = defpoint2, DimlinePoint = dimlinepoint };
            dim.DimensionStyleId = dimStyleId;
            return dim;
        }

        public bool AdjustFromPoints(Plane plane, Point3d centerpoint, Point3d defpoint1, Point3d defpoint2, Point3d dimlinepoint)
        {
            Plane = plane;
            Center = centerpoint;
            DefPoint1 = defpoint1;
            DefPoint2 = defpoint2;
            DimlinePoint = dimlinepoint;
            return true;
        }

        public string GetAngleDisplayText(DimensionStyle style) => Format(NumericValue, style?.AngleResolution ?? 2) + "°";

        internal override IEnumerable<Point3d> AnnotationPoints => new[] { Center, DefPoint1, DefPoint2, DimlinePoint };

        internal override void ApplyToPoints(Func<Point3d, Point3d> map)
        {
            Center = map(Center);
            DefPoint1 = map(DefPoint1);
            DefPoint2 = map(DefPoint2);
            DimlinePoint = map(DimlinePoint);
        }

        /// <summary>
        /// The centre, the two definition points, the arrow points, the dimension line point and
        /// the text point.
        /// </summary>
        public bool Get3dPoints(out Point3d centerpoint, out Point3d defpoint1, out Point3d defpoint2, out Point3d arrowpoint1, out Point3d arrowpoint2, out Point3d dimlinepoint, out Point3d textpoint)
        {
            centerpoint = Center;
            defpoint1 = DefPoint1;
            defpoint2 = DefPoint2;
            double r = (DimlinePoint - Center).Length;
            var a = DefPoint1 - Center;
            var b = DefPoint2 - Center;
            a.Unitize();
            b.Unitize();
            arrowpoint1 = Center + a * r;
            arrowpoint2 = Center + b * r;
            dimlinepoint = DimlinePoint;
            // The text point is the dimension line point itself in this stub, while RhinoCommon
            // places the text by the style's settings.
            textpoint = DimlinePoint;
            return true;
        }
    }

    /// <summary>
    /// The radius (or diameter) of a circle, from its centre to a point on it.
    /// </summary>
    public class RadialDimension : Dimension
    {
        public AnnotationType AnnotationType { get; set; } = AnnotationType.Radius;

        public Point3d CenterPoint { get; set; }

        public Point3d RadiusPoint { get; set; }

        public Point3d DimlinePoint { get; set; }

        public bool IsDiameterDimension => AnnotationType == AnnotationType.Diameter;

        public override double NumericValue => (RadiusPoint - CenterPoint).Length * (IsDiameterDimension ? 2 : 1);

        /// <summary>
        /// Null for a type other than radius or diameter, or a tip on the centre.
        /// </summary>
        public static RadialDimension Create(DimensionStyle dimStyle, AnnotationType dimtype, Plane plane, Point3d centerPoint, Point3d radiusPoint, Point3d dimLinePoint)
        {
            if (dimtype != AnnotationType.Radius && dimtype != AnnotationType.Diameter) return null;
            if (centerPoint == radiusPoint) return null;
            var dim = new RadialDimension { AnnotationType = dimtype, Plane = plane, CenterPoint = centerPoint, RadiusPoint = radiusPoint, DimlinePoint = dimLinePoint };
            dim.ParentDimensionStyle = dimStyle;
            return dim;
        }

        public bool Get3dPoints(out Point3d centerpoint, out Point3d radiuspoint, out Point3d dimlinepoint, out Point3d kneepoint)
        {
            centerpoint = CenterPoint;
            radiuspoint = RadiusPoint;
            dimlinepoint = DimlinePoint;
            // The knee point is taken to be the dimension line point, so the leader has no
            // separate bend as it would in RhinoCommon.
            kneepoint = DimlinePoint;
            return true;
        }

        internal override IEnumerable<Point3d> AnnotationPoints => new[] { CenterPoint, RadiusPoint, DimlinePoint };

        internal override void ApplyToPoints(Func<Point3d, Point3d> map)
        {
            CenterPoint = map(CenterPoint);
            RadiusPoint = map(RadiusPoint);
            DimlinePoint = map(DimlinePoint);
        }
    }

    /// <summary>
    /// A filled region: its boundary curves and a pattern from the document's table.
    /// </summary>
    public class Hatch : GeometryBase
    {
        public List<Curve> Boundaries { get; set; } = new List<Curve>();

        public int PatternIndex { get; set; }

        public double PatternRotation { get; set; }

        public double PatternScale { get; set; } = 1;

        public override ObjectType ObjectType => ObjectType.Hatch;

        internal override IEnumerable<Point3d> DefiningPoints => Boundaries.SelectMany(b => b.DefiningPoints);

        internal override void Apply(Func<Point3d, Point3d> map)
        {
            foreach (var b in Boundaries) b.Apply(map);
        }

        /// <summary>
        /// One hatch for each closed planar curve; the others are left out.
        /// </summary>
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            // Each curve becomes its own hatch, so a closed curve lying inside another does not
            // become a hole. RhinoCommon groups nested boundaries into one hatch with inner loops.
            return curves.Where(c => c != null && c.IsClosed && c.IsPlanar())
                .Select(c => new Hatch { Boundaries = new List<Curve> { (Curve)c.Duplicate() }, PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale })
                .ToArray();
        }

        public Curve[] Get3dCurves(bool outer) => outer ? Boundaries.Take(1).ToArray() : Boundaries.Skip(1).ToArray();

        /// <summary>
        /// The boundary curves; the pattern's lines are not made.
        /// </summary>
        public GeometryBase[] Explode() => Boundaries.Select(b => b.Duplicate()).ToArray();
    }

    public class TextDot : GeometryBase
    {
        private TextDot() { }

        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        public string Text { get; set; }

        public Point3d Point { get; set; }

        public int FontHeight { get; set; } = 14;

        public string FontFace { get; set; } = "Arial";

        public override ObjectType ObjectType => ObjectType.TextDot;

        internal override IEnumerable<Point3d> DefiningPoints => new[] { Point };

        internal override void Apply(Func<Point3d, Point3d> map) => Point = map(Point);
    }

    public class Sphere
    {
        public Sphere(Plane equatorialPlane, double radius)
        {
            EquatorialPlane = equatorialPlane;
            Radius = radius;
        }

        public Plane EquatorialPlane { get; }

        public double Radius { get; }

        /// <summary>
        /// The result is a Brep made from the eight corners of the cube that encloses the sphere,
        /// placed on the equatorial plane. RhinoCommon returns a true spherical surface.
        /// </summary>
        public Brep ToBrep()
        {
            var bbox = new BoundingBox(new Point3d(-Radius, -Radius, -Radius), new Point3d(Radius, Radius, Radius));
            var xform = Transform.PlaneToPlane(Plane.WorldXY, EquatorialPlane);
            return new Brep(bbox.GetCorners().Select(c => xform * c), 1, true);
        }
    }
}
