/*
 * Builds interaction groups for the active scene from a JSON file named after it, resolving each
 * saved name to an actionnable found in the scene. It then gives every target in a group that
 * group's interacters as drivers. The constructor's order matters, because DispatchRelationships
 * reads the groups Load fills. PrepareSaving does the reverse mapping, turning groups into lists
 * of names for serialisation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Script.Interaction.InteractiveSystem.Scenario;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Script.Interaction.InteractiveSystem.Unitary_Group_editor
{
    /// <summary>
    /// A named set of interacters and the targets they drive, keeping the scene actionnable list it
    /// was built from.
    /// </summary>
    [System.Serializable]
    public class InteractionGroup
    {
        [SerializeField] public string name;

        public List<GeneralActionnable> Interacters = new List<GeneralActionnable>();
        public List<GeneralActionnable> Targets = new List<GeneralActionnable>();

        private IList<GeneralActionnable> m_allActionnables;

        public InteractionGroup(string name, IList<GeneralActionnable> actionnables)
        {
            this.name = name;
            m_allActionnables = actionnables;
        }

        private bool m_showInteracterAddButton = true;
        private bool m_showTargetAddButton = true;
        
        // manages select of a drivenItem
        private void CustomRemoveTarget(GeneralActionnable actionnable)
        {
            // Once at most one target remains, the interacter add button is shown again; with two
            // or more it stays hidden.
            Targets.Remove(actionnable);
            m_showInteracterAddButton = Targets.Count <= 1;
        }

        // manages select of a main driver
        private void CustomRemoveInteracters(GeneralActionnable actionnable)
        {
            // Same rule in reverse: at most one interacter re-enables the target add button.
            Interacters.Remove(actionnable);
            m_showTargetAddButton = Interacters.Count <= 1;
        }
    }

    public class ItemLinkerManager
    {
        private IList<GeneralActionnable> m_allActionnables
        {
            get;
            set;
        } = new List<GeneralActionnable>();


        public ItemLinkerManager(IList<GeneralActionnable> listOfActionnables)
        {
            m_allActionnables = listOfActionnables;

            Load(GetInteractionsFilePath(ScenarioProject.NORRINO));

            DispatchRelationships();
        }
        
        private IList<InteractionGroup> m_listOfGroups = new List<InteractionGroup>();

        private void Load(string path)
        {
            // delete all pre-existing interactiongroups
            m_listOfGroups?.Clear();
            
            // check if resource corresponding to that project exists
            if (!File.Exists(path))
            {
                // The group list was cleared above, so a missing file leaves no groups and
                // DispatchRelationships does nothing.
                UnityEngine.Debug.Log($"No interactions file here: {path}");
                return;
            }

            // JsonUtility maps the file's fields onto the serializer, and FinishLoading then swaps
            // the saved names for scene objects.
            InteractionGroupsListSerializer serializer = JsonUtility.FromJson<InteractionGroupsListSerializer>(
                        File.ReadAllText(path));
            m_listOfGroups = FinishLoading(serializer, m_allActionnables);        
        }

        private void DispatchRelationships()
        {
            foreach (var ig in m_listOfGroups)
            {
                // Groups with no targets are skipped with an error, since they would drive
                // nothing.
                if (ig == null || ig.Targets.IsNullOrEmpty())
                {
                    DebugUtil.Log(LogType.Error, "[ItemLinkerManager] interactionGroup is null or Targets is a null or empty list");
                    continue;
                }
                ig.Targets.ForEach(actionnable =>
                {
                    if (actionnable)
                    {
                        // Every non-null target receives the whole interacter list, including
                        // nulls from unresolved names. SetDrivers appends, so a target listed in
                        // several groups gathers the drivers of each.
                        actionnable.SetDrivers(ig.Interacters);
                    }
                    else
                    {
                        // Null targets come from names FinishLoading could not match in the scene.
                        DebugUtil.Log(LogType.Error, "[ItemLinkerManager] actionnable of " + ig.name + " is null");
                    }
                });
            }
        }

        public static string GetInteractionsFilePath(ScenarioProject project)
        {
            switch (project)
            {
                case ScenarioProject.NORRINO:
                    // The path is streaming assets/NORRINO/NORRINOInteractions/ followed by the
                    // trimmed scene name and the interaction file extension.
                    return Path.Combine(Application.streamingAssetsPath,"NORRINO", "NORRINOInteractions"
                        , $"{SceneManager.GetActiveScene().name.Trim()}" + ExtensionUtil.InteractionFile);
                default:
                    // Only one project has a path; any other value throws.
                    throw new ArgumentOutOfRangeException(nameof(project), project, null);
            }
        }
        
        
        
        /// <summary>
        /// Turns each group into its name plus the game object names of its interacters and
        /// targets, keeping list order. List capacities are preset from the group sizes.
        /// </summary>
        public static InteractionGroupsListSerializer PrepareSaving(IList<InteractionGroup> groups)
        {
            var serializer = new InteractionGroupsListSerializer();
            var list = new List<InteractionGroupSerializer>();
            foreach (var group in groups)
            {
                var igs = new InteractionGroupSerializer()
                {
                    InteractersName = new List<string>(group.Interacters.Count),
                    TargetsName = new List<string>(group.Targets.Count)
                };
                igs.name = group.name;
                group.Interacters.ForEach(item =>
                {
                    igs.InteractersName.Add(item.Name);
                });
                group.Targets.ForEach(item =>
                {
                    igs.TargetsName.Add(item.Name);
                });
                list.Add(igs);
            }
            
            serializer.IGSlist = list;
            return serializer;
        }

        /// <summary>
        /// Resolves each saved name to the first scene actionnable with that name, since a
        /// component's name is its game object's name. A name with no match adds null at that
        /// position, so list order and length mirror the file. When names are duplicated in the
        /// scene, the first one found wins.
        /// </summary>
        public static IList<InteractionGroup> FinishLoading(InteractionGroupsListSerializer serializer
            , IList<GeneralActionnable> allActionnablesInScene)
        {
            IList<InteractionGroup> toReturn = new List<InteractionGroup>();
            foreach (var item in serializer.IGSlist)
            {
                var group = new InteractionGroup(item.name, allActionnablesInScene)
                {
                    Interacters = new List<GeneralActionnable>(item.InteractersName.Count),
                    Targets = new List<GeneralActionnable>(item.TargetsName.Count)
                };
                
                item.InteractersName.ForEach(name =>
                {
                    group.Interacters.Add(allActionnablesInScene.FirstOrDefault(actionnable => name == actionnable.name));
                });
                item.TargetsName.ForEach(name =>
                {
                    group.Targets.Add(allActionnablesInScene.FirstOrDefault(actionnable => name == actionnable.name));
                });
                
                toReturn.Add(group);
            }

            return toReturn;
        }
    }

}
