/*
 * Exports chosen Rhino objects to any format Rhino can write by scripting the _-Export command.
 * SolveInstance runs when the Export button is active or the Export input is true, and builds the
 * target path from folder, name and extension. If an axis plane other than WorldXY is given, it
 * first makes transformed copies of the objects through orientToWorldXY. The chosen objects are
 * selected and exported, then the copies are purged and IsFileLocked checks the result. Messages
 * collect in a list that becomes the output.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Transform = Rhino.Geometry.Transform;
using Plane = Rhino.Geometry.Plane;

namespace SelreTo.Components.Files
{
    public class Component_ExportGeneric : SelreToComponent
    {
        /// <summary>
        /// Used to strip double quotes from user text before wrapping it in fresh quotes for the
        /// command line.
        /// </summary>
        const string quote = "\"";
        public Component_ExportGeneric() : base("Export Generic", "ExpGen", "Export to any file type that Rhino supports.", "selreTo", "09 Files")
        {
            AddToggleState("Overwrite", "Overwrite Files", "", "Overwrite", "When checked, component will automatically overwrite the specified file.", false);
            AddToggleState("networkMode", "Network Save", "", "Network Save", "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.", true);

        }
        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Export");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder Path", "F", "Folder to save exported objects", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "N", "Exported file name.", GH_ParamAccess.item);
            pManager.AddTextParameter("File Extension", "E", "Extension of file will determine the output file format", GH_ParamAccess.item, ".3dm");
            pManager.AddParameter(new Grasshopper.Kernel.Parameters.Param_Guid(), "Rhino Objects", "ID", "Rhino Objects to Export", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Axis System", "P", "Plane that defines Axis System. If omitted, worldXY will be used", GH_ParamAccess.item,Plane.WorldXY);
            pManager.AddTextParameter("Export Scheme", "S", "Export Scheme. If omitted, the last used scheme will be used", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);

            
            // Ids, plane and scheme may be left unconnected, but with no ids the solve still
            // returns before setting any output.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
         
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages", GH_ParamAccess.item);
                
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // An active button or a true Export input lets the export go ahead. Otherwise nothing
            // is read or written.
            if (!IsButtonActive) {

                bool trigger = false;
                if (!DA.GetData("Export", ref trigger)) return;
                if (!trigger) return; 


            }

            RhinoDoc doc = RhinoDoc.ActiveDoc;

            

            var contents = new List<string>();


            string folderPath = null;

            if (!DA.GetData("Folder Path", ref folderPath)) return;
            string fileName = null;

            if (!DA.GetData("File Name", ref fileName)) return;

            string theExtension = ".3dm";

            if (!DA.GetData("File Extension", ref theExtension)) return;

            // Stays null when no scheme is given; Enter at the scheme prompt below then keeps the
            // last used scheme.
            string scheme = null;
           DA.GetData("Export Scheme", ref scheme);

            var topguids = new List<Guid>();
                   
            if (!DA.GetDataList("Rhino Objects", topguids)) return;

            var gpln = new Grasshopper.Kernel.Types.GH_Plane();
            DA.GetData("Axis System", ref gpln);




            // An id list that is present but empty reports that no objects were found and stops.
            if (topguids.Count.Equals(0))
            {
                contents.Add("No objects were found");

                DA.SetDataList(0, contents);
                return;
            }

            var guids = new List<Guid>();
            var guids_temp = new List<Guid>();

            //Checking if we need to reorient to worldXY
            if (gpln.Value == default(Plane) || gpln.Value == Plane.WorldXY)
            {
                guids = topguids;
            }
            else
            {

                // Undo recording is off while the temporary copies are made, so making them
                // records no undo steps.
                doc.UndoRecordingEnabled = false;
                for (int i = 0; i <= topguids.Count - 1; i++)
                {
                    // An id of an object no longer in the document is left out.
                    if (doc.Objects.FindId(topguids[i]) == null) continue;




                    Plane orPln = new Plane();
                    orPln = gpln.Value;



                    // Each copy's id goes to guids, which is exported, and to guids_temp, which
                    // marks the copies to purge after the export. The originals stay where they
                    // are.
                    Guid g = orientToWorldXY(topguids[i], orPln, ref doc);
                    guids.Add(g);
                    guids_temp.Add(g);



                }
                doc.UndoRecordingEnabled = true;
            }

            string completeFilePath;
            completeFilePath = folderPath;

            // The folder always gets a trailing backslash, so folder "C:\out", name "a" and
            // extension "dwg" give the path "C:\out\a.dwg".
            completeFilePath += "\\";

            // The name loses its own extension, so "a.dwg" with ".dwg" gives "a.dwg".
            string filePathName = Path.ChangeExtension(fileName, null);
            contents.Add("name is: " + fileName);

            // All dots are removed and one is put back, so "dwg", ".dwg" and "..dwg" all become
            // ".dwg".
            theExtension = theExtension.Replace(".", "");
            theExtension = "." + theExtension;

            string filePath = completeFilePath + filePathName + theExtension;


            if (!string.IsNullOrEmpty(completeFilePath))
            {
                if (!Directory.Exists(completeFilePath))
                {
                    try
                    {
                        // A folder that cannot be created stops the export with a warning and
                        // outputs the messages gathered so far.
                        Directory.CreateDirectory(completeFilePath);
                    }
                    catch
                    {
                        string errorMessage = "folder " + completeFilePath + " could not be created. Try setting a local folder.";
                        contents.Add(errorMessage);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, errorMessage);
                        DA.SetDataList(0, contents);
                        return;
                    }


                }
            }
            // Clearing the selection first means _-Export sees only the objects selected next.
            doc.Objects.UnselectAll();

            //Refine the export string
            string theScheme = scheme == null ? "Enter" : "\"" + scheme.Replace(quote, "") + "\"";

            // Any quotes in the path are removed and the path is wrapped in quotes, so spaces in
            // it do not split the command-line answer.
            string filePath_native = "\"" + filePath.Replace(quote, "") + "\"";

            doc.Objects.Select(guids);


            if (guids.Count > 0)
            {
                foreach (var id in guids)
                {
                    // The Do_Not_Trigger_Update user string is removed from the exported objects,
                    // so the copies, which inherit it from their source in orientToWorldXY, are
                    // written without it.
                    doc.Objects.FindId(id)?.Attributes.DeleteUserString("Do_Not_Trigger_Update");
                }

                // STEP and SketchUp targets get two more Enter presses after the scheme answer.
                // Every other extension, dwg included, gets one.
                if (theExtension.Contains("stp") || theExtension.Contains("step") || theExtension.EndsWith("skp"))
                {
                    RhinoApp.RunScript(" _-Export " + filePath_native + " S " + theScheme + " Enter " + " " + " Enter ", false);

                }
                else if (theExtension.Contains("dwg"))
                {
                    RhinoApp.RunScript(" _-Export " + filePath_native + " S " + theScheme + " Enter ", false);

                }
                else
                {
                    RhinoApp.RunScript(" _-Export " + filePath_native + " S " + theScheme + " Enter ", false);


                }

                // The loop spins until Rhino reports no scripted command running, so the selection
                // is cleared and the file checked only after the export ends.
                while (Command.InScriptRunnerCommand()) { }
                doc.Objects.UnselectAll();

                foreach (var id in guids_temp)
                {
                    var obj = doc.Objects.FindId(id);
                    // Each temporary copy is unlocked, shown and marked with the user string
                    // before Purge removes it from the document.
                    doc.Objects.Unlock(id, true);
                    doc.Objects.Show(id, true);
                    obj.Attributes.SetUserString("Do_Not_Trigger_Update", "True");
                    doc.Objects.Purge(obj);
                }
                // A missing file is reported in the output as an error. A locked one raises only a
                // runtime warning and adds no output line.
                bool valid = File.Exists(filePath);
                // Opening with OpenOrCreate would create an empty file, so only a file that exists
                // is checked for a lock.
                if (valid && IsFileLocked(filePath))
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File Export Error. The file: " + filePath + " is locked or in use.");
                }

                else if (valid)
                {
                    contents.Add("File was successfully saved to: " + filePath);
                }
                else
                {
                    contents.Add("Error saving file: " + filePath + " it may be open in another application");
                }
            }
            else
            {
                contents.Add("No objects could be found for this export. Make sure they are selectable in Rhino before you export them");
            }

            DA.SetDataList(0, contents);


            RhinoApp.WriteLine("Passed");
        }
        /// <summary>
        /// Reports a file as locked when it cannot be opened for exclusive read-write access. Any
        /// exception counts, including a missing permission, not only a lock held by another
        /// process.
        /// </summary>
        public bool IsFileLocked(string filename)
        {
            bool Locked = false;
            try
            {
                FileStream fs = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                fs.Close();
            }
            catch (Exception ex)
            {
                Locked = true;
            }
            return Locked;
        }
        private Guid orientToWorldXY(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            // Built as the world XY plane: origin at zero, with X and Y axes along the world axes.
            Plane WXYPln = new Plane(new Rhino.Geometry.Point3d(0, 0, 0),
                new Rhino.Geometry.Vector3d(1, 0, 0), new Rhino.Geometry.Vector3d(0, 1, 0));

            // PlaneToPlane maps orPln onto world XY. With orPln at origin (10,0,0) and world axes,
            // a point at (12,0,0) lands at (2,0,0).
            Rhino.Geometry.Transform Xform_Plane = Rhino.Geometry.Transform.PlaneToPlane(orPln, WXYPln);

            var sourceObj = doc.Objects.FindId(objID);
            // The marker is set on the source before the transform so the copy carries it, then
            // removed from the source again.
            sourceObj.Attributes.SetUserString("Do_Not_Trigger_Update", "True");

            // With deleteOriginal false the transform adds a transformed copy and returns its new
            // id, leaving the source object unchanged.
            Guid newID = doc.Objects.Transform(objID, Xform_Plane, false);

            string test = doc.Objects.FindId(newID).Attributes.GetUserString("Do_Not_Trigger_Update");

            sourceObj.Attributes.DeleteUserString("Do_Not_Trigger_Update");

            return newID;


        }

        

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Export_to_File;
        public override Guid ComponentGuid => new Guid("5FC33391-2A7F-42FE-B0B4-349D239E32E0");

    
    }
}
