/*
 * Keeps one SelreToModel per open Rhino document and one per imported file path, building each on
 * first request by copying from a document. It forwards Rhino table and render-content events to
 * the model of the document that raised them. The nested handler subscribes to Rhino events when
 * Initialize runs. Events raised during a command, worksession layer additions and active-document
 * changes are held and replayed from the Idle event, with a queue collecting anything that arrives
 * while one is already waiting. Reference models are rebuilt from a headless document when the
 * file is newer than the model's read time or cached geometry is newly requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Render;


namespace SelreTo.Types
{
    /// <summary>
    /// Static state shared by all callers; lookups work without Initialize, but event forwarding
    /// starts only once it has run.
    /// </summary>
    internal static class GlobalModelReference
    {
        /// <summary>
        /// Keyed by document instance; AddLiveModel uses Add, which throws on a duplicate key, so
        /// callers check ContainsKey first.
        /// </summary>
        static Dictionary<RhinoDoc, SelreToModel> liveDictionary = new Dictionary<RhinoDoc, SelreToModel>();
        /// <summary>
        /// Keyed by the path string exactly as passed, so two spellings of one file get separate
        /// models.
        /// </summary>
        static Dictionary<string, SelreToModel> referenceDictionary = new Dictionary<string, SelreToModel>();
        /// <summary>
        /// Set by Initialize; keeps the subscribed handler object reachable.
        /// </summary>
        static SelreToEventHandler selreToEventHandler;

        internal class SelreToEventHandler
        {
            EventHandler<DimStyleTableEventArgs> m_dimStyleEvent;
            EventHandler<MaterialTableEventArgs> m_materialEvent;
            EventHandler<LayerTableEventArgs> m_layerTableEvent;
            EventHandler<InstanceDefinitionTableEventArgs> m_instanceDefinitionTableEvent;
            EventHandler<DocumentEventArgs> m_activeDocumentChanged;
            EventHandler m_idle;
            EventHandler<DocumentEventArgs> m_DocClosed;
            EventHandler m_renderContent;
            /// <summary>
            /// The single deferred event that the Idle subscription will replay; None means nothing
            /// is waiting in the slot.
            /// </summary>
            EventType m_EventType = EventType.None;
            EventArgs m_EventArgs = null;
            /// <summary>
            /// Holds events that arrive while Idle is already hooked; OnIdle's finally block drains
            /// it first-in first-out.
            /// </summary>
            readonly Queue<(EventType, EventArgs)> m_pendingEvents = new Queue<(EventType, EventArgs)>();

            internal SelreToEventHandler()
            {
                HookRhinoEvents();
            }

            void HookRhinoEvents()
            {
                // Assigning the handler to the field stores the delegate so UnHookRhinoEvents can
                // later remove that same delegate.
                if (m_activeDocumentChanged == null)
                    RhinoDoc.ActiveDocumentChanged += m_activeDocumentChanged = OnDocumentChanged;
                if (m_dimStyleEvent == null )
                    RhinoDoc.DimensionStyleTableEvent += OnDimStyleEvent;
                if (m_materialEvent == null)
                    RhinoDoc.MaterialTableEvent += OnMaterialEvent;
                // All four render-content events go to one handler, which forwards them to the
                // document's model.
                if (m_renderContent == null)
                {
                    RenderContent.ContentAdded += OnRenderMaterialEvent;
                    RenderContent.ContentDeleted += OnRenderMaterialEvent;
                    RenderContent.ContentChanged += OnRenderMaterialEvent;
                    RenderContent.ContentRenamed += OnRenderMaterialEvent;
                }
                if (m_layerTableEvent == null)
                    RhinoDoc.LayerTableEvent += OnLayerEvent;
                if (m_instanceDefinitionTableEvent == null)
                    RhinoDoc.InstanceDefinitionTableEvent += OnInstanceDefinitionTableEvent;

                // Subscribes to application closing, not to each document closing, so DisposeAll
                // runs once at shutdown.
                if (m_DocClosed == null)
                    RhinoApp.Closing += OnDocumentClosed;
            }

            internal void OnInstanceDefinitionTableEvent(object sender, InstanceDefinitionTableEventArgs e) 
            {
                // Table changes made while a file is being read are skipped; a model built later
                // copies from the finished document.
                if (e.Document.IsOpening) return;
                // Returns after deferring, so the model receives this event once, from OnIdle, not
                // twice.
                if (e.Document.IsCommandRunning)
                {
                    HookRhinoIdle(EventType.InstanceDefinition, e);
                    return;
                }
                GetOrLoadSelreToModel(e.Document).OnInstanceDefinitionEvent(sender, e);
            }

            internal void OnLayerEvent(object sender, LayerTableEventArgs e)
            {
                if (e.Document.IsOpening) return;
                // A reference layer whose full path ends in .3dm marks an attached worksession
                // model. Only the Added case is deferred, and the layer event is still forwarded
                // immediately below.
                if (e.NewState.FullPath != null && e.NewState.FullPath.EndsWith(".3dm") && e.NewState.IsReference)
                {
                    if (e.EventType.Equals(LayerTableEventType.Added))
                        HookRhinoIdle(EventType.WorksessionModelAdded, e);
                }
                GetOrLoadSelreToModel(e.Document).OnLayerEvent(sender, e);
            }

            internal void OnMaterialEvent(object sender, MaterialTableEventArgs e)
            {
                if (e.Document.IsOpening) return;
                if (e.Document.IsCommandRunning)
                {
                    HookRhinoIdle(EventType.Material, e);
                    return;
                }
                GetOrLoadSelreToModel(e.Document).OnMaterialEvent(sender, e);
            }

            /// <summary>
            /// Render content changes are forwarded immediately, even while a command is running.
            /// </summary>
            internal void OnRenderMaterialEvent(object sender, RenderContentEventArgs e)
            {
                if (e.Document.IsOpening) return;
                GetOrLoadSelreToModel(e.Document).OnRenderMaterialEvent(sender, e);
            }

            internal void OnDimStyleEvent(object sender, DimStyleTableEventArgs e)
            {
                if (e.Document.IsOpening) return;
                if (e.Document.IsCommandRunning)
                {
                    HookRhinoIdle(EventType.DimStyle, e);
                    return;
                }
                GetOrLoadSelreToModel(e.Document).OnDimStyleTableEvent(sender, e);
            }

            /// <summary>
            /// Always deferred, so a newly activated document's model is built on Idle; OnIdle
            /// skips documents that already have one.
            /// </summary>
            void OnDocumentChanged(object sender, DocumentEventArgs e)
            {
                HookRhinoIdle(EventType.DocumentChanged, e);
            }

            void OnDocumentClosed(object sender, EventArgs eventArgs)
            {
                DisposeAll();
            }

            void UnHookRhinoEvents()
            {
                if (m_activeDocumentChanged != null)
                {
                    RhinoDoc.ActiveDocumentChanged -= m_activeDocumentChanged;
                    m_activeDocumentChanged = null;
                }
                
                if (m_dimStyleEvent != null)
                {
                    RhinoDoc.DimensionStyleTableEvent -= m_dimStyleEvent;
                    m_dimStyleEvent = null;
                }

                if (m_materialEvent != null)
                {
                    RhinoDoc.MaterialTableEvent -= m_materialEvent;
                    m_materialEvent = null;
                }


                if (m_layerTableEvent != null)
                {
                    RhinoDoc.LayerTableEvent -= m_layerTableEvent;
                    m_layerTableEvent = null;
                }
                if (m_instanceDefinitionTableEvent != null)
                {
                    RhinoDoc.InstanceDefinitionTableEvent -= m_instanceDefinitionTableEvent;
                    m_instanceDefinitionTableEvent = null;
                }
            }

            // Defer all event handling to the idle function.
            // This prevents an application crash that occurs
            // when these events are handled from within a plugin command.
            void HookRhinoIdle(EventType eventType, EventArgs e)
            {
                // One Idle subscription exists at a time: the first event fills the slot and hooks
                // Idle, and later ones queue. Example: Material then DimStyle during one command
                // leaves Material in the slot and DimStyle queued, and both run on the next Idle
                // in that order.
                if (m_idle == null)
                {
                    m_EventType = eventType;
                    m_EventArgs = e;
                    RhinoApp.Idle += m_idle = OnIdle;
                }
                else
                    m_pendingEvents.Enqueue((eventType, e));
            }

            void UnhookRhinoIdle()
            {
                // Clearing the slot means a replay that finds None returns without doing any work.
                m_EventType = EventType.None;
                if (m_idle != null)
                {
                    RhinoApp.Idle -= m_idle;
                    m_idle = null;
                }
            }

            /// <summary>
            /// Runs the pending event once, then always unhooks in the finally block, even on early
            /// return or exception; events that came in while it waited run after it.
            /// </summary>
            void OnIdle(object sender, EventArgs e)
            {
                try
                {
                    switch (m_EventType)
                    {
                        case EventType.DocumentChanged:
                            DocumentEventArgs args = (DocumentEventArgs)m_EventArgs;
                            // A null document, or one that already has a model, needs nothing; the
                            // finally block still unhooks and drains the queue.
                            if (args.Document == null || liveDictionary.ContainsKey(args.Document))
                                return;
                            // Models created through document activation do not cache geometry.
                            AddLiveModel(args.Document, false);
                            break;
                        case EventType.Material:
                            MaterialTableEventArgs materialTableArgs = (MaterialTableEventArgs)m_EventArgs;
                            GetOrLoadSelreToModel(materialTableArgs.Document).OnMaterialEvent(sender, materialTableArgs);
                            break;
                        case EventType.Layer:
                            LayerTableEventArgs layerTableArgs = (LayerTableEventArgs)m_EventArgs;
                            GetOrLoadSelreToModel(layerTableArgs.Document).OnLayerEvent(sender, layerTableArgs);
                            break;
                        case EventType.DimStyle:
                            DimStyleTableEventArgs dimStyleTableArgs = (DimStyleTableEventArgs)m_EventArgs;
                            GetOrLoadSelreToModel(dimStyleTableArgs.Document).OnDimStyleTableEvent(sender, dimStyleTableArgs);
                            break;
                        case EventType.InstanceDefinition:
                            InstanceDefinitionTableEventArgs instDefTableArgs = (InstanceDefinitionTableEventArgs)m_EventArgs;
                            GetOrLoadSelreToModel(instDefTableArgs.Document).OnInstanceDefinitionEvent(sender, instDefTableArgs);
                            break;
                        case EventType.WorksessionModelAdded:
                            // Uses the active document at replay time, not the document carried by
                            // the original layer event.
                            ActiveModel.UpdateAfterAddingWorksession(RhinoDoc.ActiveDoc);
                            break;
                        case EventType.None:
                            return;
                        default:
                            // Any EventType without a case throws, but the finally block still
                            // unhooks and drains the queue before the exception leaves OnIdle.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                finally
                {
                    UnhookRhinoIdle();
                    if (m_pendingEvents.Count > 0)
                    {
                        (m_EventType, m_EventArgs) = m_pendingEvents.Dequeue();
                        // Each queued event is replayed by a recursive call within the same Idle
                        // tick, so the call depth grows with the queue length.
                        OnIdle(sender, e);
                    }
                }
            }
        }

        public static void Initialize()
        {
            selreToEventHandler = new SelreToEventHandler();
        }

        /// <summary>
        /// Looks up RhinoDoc.ActiveDoc on every read and creates a live model for it on first
        /// access.
        /// </summary>
        public static SelreToModel ActiveModel => GetOrLoadSelreToModel(RhinoDoc.ActiveDoc);

        internal static SelreToModel AddLiveModel(RhinoDoc rhinoDoc, bool cacheGeometry)
        {
            var model = new SelreToModel();
            // The entry is added before copying, so a nested lookup for this document during
            // CopyFromReference finds this model instead of adding a second one, which Add would
            // reject.
            liveDictionary.Add(rhinoDoc, model);
            model.CopyFromReference(rhinoDoc, cacheGeometry);
            return model;
        }

        /// <summary>
        /// cacheGeometry matters only when this call creates the model; an existing model is
        /// returned unchanged even if it was built without cached geometry.
        /// </summary>
        internal static SelreToModel GetOrLoadSelreToModel(RhinoDoc rhinoDoc, bool cacheGeometry = false)
        {
            if (!liveDictionary.ContainsKey(rhinoDoc))
            {
                AddLiveModel(rhinoDoc, cacheGeometry);
            }
            return liveDictionary[rhinoDoc];
        }

        /// <summary> Store models loaded from worksessions and references.</summary>
        internal static SelreToModel GetReferenceModel(string filepath, bool cacheGeometry = false)
        {
            // A missing file throws before the cache is consulted, so no cached model is returned
            // for a deleted path.
            if (!File.Exists(filepath))
                throw new FileNotFoundException();
            if (!referenceDictionary.ContainsKey(filepath))
            {
                // First read: imports the file into a windowless document set to the active
                // document's unit system with scaling, copies it into a new model, then disposes
                // the document.
                RhinoDoc sessionDoc = RhinoDoc.CreateHeadless(null);
                if (RhinoDoc.ActiveDoc != null)
                    sessionDoc.AdjustModelUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem, true);
                sessionDoc.Import(filepath);
                var model = new SelreToModel();
                model.CopyFromReference(sessionDoc, cacheGeometry);
                referenceDictionary[filepath] = model;
                sessionDoc.Dispose();
                return model;
            }

            // Read the session file only when it is modified afterwards
            var readTime = referenceDictionary[filepath].readTime;
            // The cached model is returned only when the file has not been written since readTime
            // and, if cached geometry is requested, the model already has it. Example: a model
            // read without geometry and then requested with cacheGeometry true is re-imported even
            // though the file is unchanged.
            if (File.GetLastWriteTimeUtc(filepath) <= readTime)
                if (!cacheGeometry || referenceDictionary[filepath].isCached)
                    return referenceDictionary[filepath];
            {

                // Rebuilds through the constructor that takes the document and replaces the
                // previous entry for this path.
                RhinoDoc sessionDoc = RhinoDoc.CreateHeadless(null);
                if (RhinoDoc.ActiveDoc != null)
                    sessionDoc.AdjustModelUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem, true);
                sessionDoc.Import(filepath);
                var model = new SelreToModel(sessionDoc, cacheGeometry);
                referenceDictionary[filepath] = model;
                sessionDoc.Dispose();
                return model;
            }
        }

        internal static void DisposeAll()
        {
        }

        /// <summary>
        /// With ActiveOnly, only the active model's names are returned. Otherwise every live
        /// model's names are added as well, so the active model's names appear twice before the set
        /// removes the duplicates.
        /// </summary>
        internal static List<string> GetAllComponentNames(ModelComponentType componentType, bool ActiveOnly = false)
        {
            var ret_names = new HashSet<string>();
            var all_names = new List<string>();

            switch (componentType)
            {
                // These types are recognised but unsupported and throw NotImplementedException;
                // any value not listed falls to the default and throws
                // ArgumentOutOfRangeException.
                case ModelComponentType.Unset:
                case ModelComponentType.Image:
                case ModelComponentType.TextureMapping:
                case ModelComponentType.LinePattern:
                case ModelComponentType.Layer:
                case ModelComponentType.Group:
                case ModelComponentType.TextStyle:
                case ModelComponentType.DimStyle:
                case ModelComponentType.RenderLight:
                case ModelComponentType.HatchPattern:
                case ModelComponentType.ModelGeometry:
                case ModelComponentType.HistoryRecord:
                case ModelComponentType.Mixed:
                    throw new NotImplementedException($"Component type '{componentType}' has not been implemented.");

                case ModelComponentType.Material:
                    // Reading ActiveModel may create a live model for the active document as a
                    // side effect.
                    all_names.AddRange(ActiveModel.MaterialTable.GetNames(ModelComponentType.Material));
                    if (ActiveOnly)
                        break;
                    foreach (var model in liveDictionary.Values)
                        all_names.AddRange(model.MaterialTable.GetNames(ModelComponentType.Material));
                    break;

                case ModelComponentType.InstanceDefinition:
                    all_names.AddRange(ActiveModel.InstanceDefinitionTable.GetNames(ModelComponentType.InstanceDefinition));
                    if (ActiveOnly)
                        break;
                    foreach (var model in liveDictionary.Values)
                        all_names.AddRange(model.InstanceDefinitionTable.GetNames(ModelComponentType.InstanceDefinition));
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(componentType), componentType, null);
            }

            // The HashSet drops names repeated across models; the returned list has no guaranteed
            // order.
            foreach (var name in all_names)
                ret_names.Add(name);
            return ret_names.ToList();
        }
    }
}
