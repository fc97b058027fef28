using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Script.AnalyzingTools;
using UnityEngine;

/// <summary>
/// The part of Model3DManager that the model files use: the holders the models go under (shown
/// and hidden, per kind of model), the display contexts of a model's parts, showing, hiding and
/// colliding parts, the loading analyzer, and the actions that loading threads hand to the main
/// thread.
/// </summary>
public partial class Model3DManager
{
    private readonly ConcurrentQueue<Action> m_mainThreadActions = new ConcurrentQueue<Action>();
    private GameObject m_modelsRoot;

    /// <summary>Sets up the loading and key-plan part (Model3DManager.Project.cs) when it is built.</summary>
    partial void InitializeProjectPart();

    /// <summary>Measures the model loads.</summary>
    public Model3dLoaderAnalyzer Model3dLoaderAnalyzer { get; } = new Model3dLoaderAnalyzer();

    public GameObject VisibleWorldProjectModelsMainGo { get; private set; }
    public GameObject HiddenWorldProjectModelsMainGo { get; private set; }
    public GameObject VisibleWorldImportedModelsMainGo { get; private set; }
    public GameObject HiddenWorldImportedModelsMainGo { get; private set; }
    public GameObject VisibleWorldFormationModelsMainGo { get; private set; }
    public GameObject HiddenWorldFormationModelsMainGo { get; private set; }
    public GameObject LevelDesignImportedModelsMainGo { get; private set; }
    /// <summary>Where models received from other users go.</summary>
    public GameObject NetworkImportItem { get; private set; }

    /// <summary>
    /// Builds the holders under one "3D Models" root: a hidden holder is inactive, so what goes
    /// under it is not shown.
    /// </summary>
    private void CreateModelHolders()
    {
        if (m_modelsRoot) return;
        m_modelsRoot = new GameObject("3D Models");
        GameObject Holder(string name, bool visible)
        {
            GameObject holder = new GameObject(name);
            holder.transform.SetParent(m_modelsRoot.transform, false);
            holder.SetActive(visible);
            return holder;
        }
        VisibleWorldProjectModelsMainGo = Holder("Visible World Project Models", true);
        HiddenWorldProjectModelsMainGo = Holder("Hidden World Project Models", false);
        VisibleWorldImportedModelsMainGo = Holder("Visible World Imported Models", true);
        HiddenWorldImportedModelsMainGo = Holder("Hidden World Imported Models", false);
        VisibleWorldFormationModelsMainGo = Holder("Visible World Formation Models", true);
        HiddenWorldFormationModelsMainGo = Holder("Hidden World Formation Models", false);
        LevelDesignImportedModelsMainGo = Holder("Level Design Imported Models", true);
        NetworkImportItem = Holder("Network Imported Models", true);
    }

    /// <summary>Runs the action on the main thread, at the manager's next update.</summary>
    public void EnqueueMainThreadAction(Action action)
    {
        m_mainThreadActions.Enqueue(action);
    }

    /// <summary>Switches a model's colliders as it becomes visible or invisible, at the manager's next update.</summary>
    public void EnqueueActionOnVisibilitySwitch(Action action) => EnqueueMainThreadAction(action);

    /// <summary>Builds a model's real mesh the first time it is seen, at the manager's next update; true once queued.</summary>
    public bool EnqueueActionOnFirstBecameVisible(Action action)
    {
        EnqueueMainThreadAction(action);
        return true;
    }

    private void RunMainThreadActions()
    {
        while (m_mainThreadActions.TryDequeue(out Action action))
            action();
    }


    /// <summary>The context among contexts that represents element, or null.</summary>
    public static VSDisplayContext GetRepresentation(List<VSDisplayContext> contexts, VSDisplayable element)
    {
        return contexts.FirstOrDefault(context => context != null && context.target == element);
    }

    /// <summary>The contexts representing the elements, in the elements' order; missing ones are left out.</summary>
    public static List<VSDisplayContext> GetRepresentationsForList(List<VSDisplayContext> contexts, IEnumerable<VSDisplayable> elements)
    {
        return elements.Select(element => GetRepresentation(contexts, element)).Where(context => context != null).ToList();
    }

    /// <summary>The GameObjects representing the elements.</summary>
    public static List<GameObject> GetRepresentationsObjectsForList(List<VSDisplayContext> contexts, IEnumerable<VSDisplayable> elements)
    {
        return GetRepresentationsForList(contexts, elements).Select(context => context.Object).ToList();
    }

    /// <summary>Shows or hides a model part: its renderers are switched, the object stays.</summary>
    public static void SetModelVisibilityInApp(GameObject model, bool visible)
    {
        if (!model) return;
        foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            renderer.enabled = visible;
    }

    /// <summary>Makes a model part solid or not: its colliders are switched.</summary>
    public static void SetModelColliderInApp(GameObject model, bool collidable)
    {
        if (!model) return;
        foreach (Collider collider in model.GetComponentsInChildren<Collider>(true))
            collider.enabled = collidable;
    }
}
