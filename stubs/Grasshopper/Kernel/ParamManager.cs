// Stand-in for Grasshopper's parameter managers and standard parameters
// (Grasshopper.Kernel.Parameters), written from the calls that selreTo makes.
using System;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public abstract partial class GH_Component
    {
        /// <summary>
        /// Adds inputs; a default value becomes the input's persistent data.
        /// </summary>
        public partial class GH_InputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                _owner = owner;
            }

            public IGH_Param this[int index] => _owner.Params.Input[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                _owner.Params.RegisterInputParam(param);
                return _owner.Params.Input.Count - 1;
            }

            private int Add<T>(GH_PersistentParam<T> param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where T : class, IGH_Goo
            {
                int index = AddParameter(param, name, nickname, description, access);
                if (defaults != null) param.SetPersistentData(defaults);
                return index;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_GenericObject(), name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_String(), name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default)
                => Add(new Param_String(), name, nickname, description, access, new object[] { @default });

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Boolean(), name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
                => Add(new Param_Boolean(), name, nickname, description, access, new object[] { @default });

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Integer(), name, nickname, description, access);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
                => Add(new Param_Integer(), name, nickname, description, access, new object[] { @default });

            /// <summary>
            /// Only the overload with a default exists here; the real manager also has
            /// AddNumberParameter without a default, and many more Add methods, such as those for
            /// meshes and vectors.
            /// </summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
                => Add(new Param_Number(), name, nickname, description, access, new object[] { @default });

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Colour(), name, nickname, description, access);

            public int AddPathParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_StructurePath(), name, nickname, description, access);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Point(), name, nickname, description, access);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default)
                => Add(new Param_Point(), name, nickname, description, access, new object[] { @default });

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Plane(), name, nickname, description, access);

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default)
                => Add(new Param_Plane(), name, nickname, description, access, new object[] { @default });

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Curve(), name, nickname, description, access);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Geometry(), name, nickname, description, access);

        }

        /// <summary>
        /// Adds outputs.
        /// </summary>
        public partial class GH_OutputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                _owner = owner;
            }

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                _owner.Params.RegisterOutputParam(param);
                return _owner.Params.Output.Count - 1;
            }

            public void RegisterParam(IGH_Param param, string name, string nickname, string description)
                => AddParameter(param, name, nickname, description, param.Access);

            public void RegisterParam(IGH_Param param) => _owner.Params.RegisterOutputParam(param);

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_GenericObject(), name, nickname, description, access);

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_String(), name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Boolean(), name, nickname, description, access);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Number(), name, nickname, description, access);

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Point(), name, nickname, description, access);

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access)
                => AddParameter(new Param_Plane(), name, nickname, description, access);


            public void Register_GenericParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddGenericParameter(name, nickname, description, access);

            public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddTextParameter(name, nickname, description, access);

            public void Register_BooleanParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddBooleanParameter(name, nickname, description, access);

            public void Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddNumberParameter(name, nickname, description, access);

            public void Register_PointParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddPointParameter(name, nickname, description, access);

            public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddParameter(new Param_Curve(), name, nickname, description, access);

            public void Register_GeometryParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddParameter(new Param_Geometry(), name, nickname, description, access);

            public void Register_TransformParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddParameter(new Param_Transform(), name, nickname, description, access);

            public void Register_PlaneParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
                => AddPlaneParameter(name, nickname, description, access);


        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>
    /// A parameter of one goo type; the names are those of a new, unnamed parameter.
    /// </summary>
    public abstract class GH_SimpleParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        private readonly Guid _componentGuid;

        /// <summary>
        /// Every simple parameter here goes under Params &gt; Primitive with name + " parameter" as
        /// its description; the real ones have their own descriptions, and geometry types such as
        /// Point, Plane, Curve and Geometry sit under Params &gt; Geometry.
        /// </summary>
        protected GH_SimpleParam(string name, string nickname, string guid)
            : base(new GH_InstanceDescription(name, nickname, name + " parameter", "Params", "Primitive"))
        {
            _componentGuid = new Guid(guid);
        }

        public override Guid ComponentGuid => _componentGuid;
    }

    public class Param_GenericObject : GH_SimpleParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "Data", "E8CD55D7-8FF1-4FB0-9736-9C4662D1885E") { }

        public override string TypeName => "Data";
    }

    public class Param_String : GH_SimpleParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "2719D159-35C8-4BDF-A2A0-3AD79D488268") { }
    }

    public class Param_Number : GH_SimpleParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "5298D787-5A24-4DCD-A874-88C676B59941") { }
    }

    public class Param_Integer : GH_SimpleParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "EC3FBD41-9A42-41EC-8242-F518F1A56477") { }
    }

    public class Param_Boolean : GH_SimpleParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "B4BC2D78-2885-423A-ADD5-8278884494A4") { }
    }

    public class Param_Colour : GH_SimpleParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "004433C2-713C-48B7-9B13-C664210033ED") { }
    }

    public class Param_Guid : GH_SimpleParam<GH_Guid>
    {
        public Param_Guid() : base("Guid", "ID", "F814B590-4A5B-489D-A8D9-3BF076963597") { }
    }

    public class Param_StructurePath : GH_SimpleParam<GH_StructurePath>
    {
        public Param_StructurePath() : base("Path", "Path", "4C7D19C8-484B-4EBB-86FF-E48F5115D4B1") { }
    }

    public class Param_Point : GH_SimpleParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "6C56A71A-B839-4593-8501-FCB8065EDBCE") { }
    }

    public class Param_Plane : GH_SimpleParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "767BE3D0-04EE-42E6-9E5D-E67973613F59") { }
    }



    public class Param_Transform : GH_SimpleParam<GH_Transform>
    {
        public Param_Transform() : base("Transform", "X", "4B1B6C02-9D44-4E0F-B8A3-6C2E7F815D90") { }
    }

    public class Param_Curve : GH_SimpleParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "D7A2E0B4-51F3-4C88-9E27-A4C1B6F03E5D") { }
    }

    /// <summary>
    /// Any geometry: geometry objects and value shapes become their goo.
    /// </summary>
    public class Param_Geometry : GH_SimpleParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "2F6E9C14-8A3B-4D5E-B7C1-0E9D4A6F2B83") { }

        public override string TypeName => "Geometry";

        /// <summary>
        /// A Guid names the referenced object, "x,y,z" a point; geometry becomes its goo.
        /// </summary>
        protected override IGH_GeometricGoo PreferredCast(object data)
        {
            if (GooText.TryReference(data, out var obj)) return GH_Convert.ObjRefToGeometry(new Rhino.DocObjects.ObjRef(obj));
            if (GooText.TryPoint(data, out var point)) return new GH_Point(point);
            return GH_Convert.ToGeometricGoo(GooText.Unwrap(data));
        }
    }

    /// <summary>
    /// A parameter that stands in for one whose type could not be loaded.
    /// </summary>
    public class GH_ProxyParameter : GH_SimpleParam<IGH_Goo>
    {
        public GH_ProxyParameter() : base("Proxy", "Proxy", "0B1C5D7E-3F2A-4E6B-9C8D-7A1F2E3D4C5B") { }
    }
}
