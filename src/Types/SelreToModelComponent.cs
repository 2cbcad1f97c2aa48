/*
 * Generic Grasshopper wrapper around a Rhino ModelComponent, giving it a display string, a
 * validity check and type names taken from the component. SyncToDocument writes the component into
 * a document and records it in that document's SelreToModel. This base version handles only
 * materials; SelreToLayer supplies its own override for layers.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using System;
using System.Linq;

#nullable disable
namespace SelreTo.Types
{
    public class SelreToModelComponent<T> : GH_Goo<T> where T : ModelComponent
    {
        public SelreToModelComponent() { }

        public SelreToModelComponent(T modelComponent)
        {
            m_value = modelComponent;
        }

        /// <summary>
        /// The duplicate wraps the same component instance; the component itself is not copied.
        /// </summary>
        public override IGH_Goo Duplicate() => new SelreToModelComponent<T>(Value);

        public override string ToString()
        {
            return Value.ComponentType.ToString() + ":" +
                   (Value.Name.EndsWith("*")
                       ? Value.Name.Substring(0, Value.Name.Length - 2)
                       : Value.Name);
        }

        public override bool IsValid => Value.IsValid;

        /// <summary>
        /// Type names follow the component kind, so a material gives "SelreTo Material".
        /// </summary>
        public override string TypeName => "SelreTo " + Value.ComponentType.ToString();

        public override string TypeDescription => "SelreTo " + Value.ComponentType.ToString();

        internal virtual int SyncToDocument(RhinoDoc rhinoDoc, BakeSettings bakeSettings)
        {
            SelreToModel model = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc, false);
            // Only materials are synced here; a material already in the model's table returns its
            // stored index, and a newly added one its index in the document.
            switch (Value.ComponentType)
            {
                case ModelComponentType.Material:
                    SelreToModelComponent<ModelComponent> materialThis = (SelreToModelComponent<ModelComponent>)(object)this;
                    if (model.MaterialTable.Contains(materialThis))
                        return model.MaterialTable.GetIndex(materialThis);
                    // The material is added to the document before it is recorded, so the returned
                    // value is its index in the document's material table.
                    var materialIndex = rhinoDoc.Materials.Add(Value as Material);
                    model.MaterialTable.AddOrUpdate(Value, materialThis, true);
                    return materialIndex;
                // Layers and instance definitions throw here, so they can be synced only through a
                // subclass override.
                case ModelComponentType.Layer:
                    throw new MissingMethodException("If you're seeing this, something went wrong in selreTo with baking Layer " + Value.Name);
                case ModelComponentType.InstanceDefinition:
                    throw new MissingMethodException("If you're seeing this, something went wrong in selreTo with pushing Definition " + Value.Name);
                // Any other component type is not written to the document, and the method returns
                // -1.
                default:
                    return -1;
            }
        }
    }
}
