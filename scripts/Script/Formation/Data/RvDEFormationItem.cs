/*
 * Saves a FormationUnit and its steps as one binary record, and rebuilds them when the record is
 * read back. Writing takes the name, description, deroule and each step's start point and app
 * state from the unit's m_steps. Reading creates a new FormationUnit, builds a fresh list of
 * FormationStep objects and hands it to the unit. When a record is older than version 1.1, reading
 * also creates the unit's InternalDocuments folder and registers it in the unit's resource file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ViSuSerializing;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.General;
using Script.Util;
using static Script.General.AppState;

namespace Script.Formation.Data
{
    public class RvDEFormationItem : RvDEItem
    {
        public const int CLASS_ID = 2004;
        protected const string CURRENT_VERSION = "1.1";
        protected const string TYPE_IDENTIFIER = "FormationItem";

        /// <summary>
        /// Set by the source constructor, or replaced by a new unit on every read.
        /// </summary>
        private  FormationUnit               m_formationUnit;
        /// <summary>
        /// Filled only while reading, and then handed to the unit. Writing uses the unit's own
        /// m_steps instead.
        /// </summary>
        private List<FormationStep>          m_formationSteps = new();

        public RvDEFormationItem(FormationUnit source) 
        {
            m_formationUnit = source;
        }

        public RvDEFormationItem () { }
        
        public override int getClassId()
        {
            return CLASS_ID;
        }

        public override string type()
        {
            return TYPE_IDENTIFIER;
        }

        public void SetName(string s)
        {
            Name = s;
        }

        public void CreateRoot()
        {
        }

        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
            
        }
        
        /// <summary>
        /// Field order must match readBinarySpecificData: version, three unit strings, step count,
        /// then five fields per step.
        /// </summary>
        protected override int  writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
        {
            int len = 0;

            len += w.Write(CURRENT_VERSION);
            len += w.Write(m_formationUnit.GetName());
            len += w.Write(m_formationUnit.GetDescription());
            len += w.Write(m_formationUnit.GetDeroule());
            // The count is written before the steps so the reader knows how many step records
            // follow.
            len += w.Write(m_formationUnit.m_steps.Count);
            foreach (var step in m_formationUnit.m_steps)
            {
                len += w.Write(step.GetName());
                len += w.Write(step.GetDescription());
                len += w.Write(step.GetDeroule());
                // The point is written here with the writer's Vector3 overload, but read back with
                // RvIoBinaryRV3D.readCoordinatesBinary. The two must keep the same layout.
                len += w.Write(step.GetPointDeDepartPosition().ToSystem());
                len += w.Write((byte)step.GetPointDeDepartAppState());
            }

            return len;
        }
        
        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format,
                                                    bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            string currentVersion = dis.ReadString();
            string formationUnitName = dis.ReadString();
            string formationUnitDescription = dis.ReadString();
            string formationUnitDeroule = dis.ReadString();
            m_formationUnit = new FormationUnit(formationUnitName, formationUnitDescription, formationUnitDeroule);

            // This is a version comparison, not string equality. For example, a record tagged
            // "1.0" fails the check against "1.1" and gets the folder, while "1.1" or later skips
            // it.
            if (!FileVersionning.IsVersionSuperiorOrEqualTo(currentVersion, CURRENT_VERSION))
            {
                AddInternalDocumentsFolderOnReloading();
            }

            int stepsCount = dis.ReadInt32();
            // The list is pre-sized to the stored count. Each step is tied to the new unit and
            // takes its text and start point from the record.
            m_formationSteps = new List<FormationStep>(stepsCount);
            for (int i = 0; i < stepsCount; i++)
            {
                string name = dis.ReadString();
                string description = dis.ReadString();
                string deroule = dis.ReadString();
                Vector3 pointPosition = RvIoBinaryRV3D.readCoordinatesBinary(dis, "valueDoesntMatter").ToUnity();
                // The app state is read as a byte, cast to PossibleStates and then back to a byte
                // for SetTextFormationStep.
                PossibleStates appState = (PossibleStates)dis.ReadByte();

                FormationStep step = new FormationStep(m_formationUnit, name);
                step.SetTextFormationStep(name, description, deroule, pointPosition, (byte)appState);
                
                m_formationSteps.Add(step);
            }
            // The unit receives the rebuilt steps only after all of them have been read.
            m_formationUnit.SetFormationSteps(m_formationSteps);
        }

        //From V1.1, we force all Formation items to have an InternalDocuments folder
        private void AddInternalDocumentsFolderOnReloading()
        {
            // The folder sits directly under the unit's directory. If it already exists, nothing
            // is created or registered, so reloading the same file twice does not add a second
            // entry.
            string internalDocumentsPath = Path.Combine(m_formationUnit.DirPath.FullName, "InternalDocuments");
            if (!Directory.Exists(internalDocumentsPath))
            {
                Directory.CreateDirectory(internalDocumentsPath);
                m_formationUnit.InternalResourceFile.AddInternalObjects(Script._3DModelDisplay.VsImportItem.VsResourcesFile.DataType.InternalDocuments, "InternalDocuments");
                m_formationUnit.InternalResourceFile.WriteFile(m_formationUnit.DirPath.FullName);
            }
        }
        
        public FormationUnit GetFormationUnit()
        {
            return m_formationUnit;
        }
    }
}
