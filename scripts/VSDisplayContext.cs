using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One visual representation of a VSDisplayable: the element (target), how it is shown
/// (displayType), the holder it goes under and the GameObject built for it. LoadElement and
/// DisplayElement run the element's own loading and GameObject creation; Destroy releases the
/// GameObject. Contexts of a duplicated model form a tree (AddDisplayContextChild) whose nodes
/// carry nested id ranges (LowerId..GreaterId).
/// </summary>
public class VSDisplayContext
{
    /// <summary>
    /// How an element is shown. VSDisplayable keeps three state bits per value, so the values run
    /// from zero without gaps.
    /// </summary>
    public enum DisplayType
    {
        DEFAULT,
        Full,
        MODEL_3D,
        IMPORT_ITEM,
        MainWorldDisplay,
        FormationMain,
        PREVIEW,
        MINIATURE,
        LIBRARY,
        API_LIBRARY,
        APIModels,
        GameObject,
        ContextualMenu,
        MainLayout,
        SpatialLayout,
        Segment,
        SEGMENTATION_ITEM,
        _ForceMeshCreation,
        SKYBOX,
        POV_SKYBOX = SKYBOX,
        POV_W_TEXTURE,
        POV_WO_TEXTURE,
        POV_KEYPLAN,
        POI_WORLD,
        POI_KEYPLAN
    }

    public readonly VSDisplayable target;
    public readonly DisplayType displayType;
    private readonly GameObject m_holder;
    private readonly List<Action> m_onDisplayOnce = new List<Action>();
    private bool m_displayed;

    public VSDisplayContext(VSDisplayable target, DisplayType displayType, GameObject holder = null)
    {
        this.target = target;
        this.displayType = displayType;
        m_holder = holder;
    }

    public VSDisplayContext(VSDisplayable target) : this(target, DisplayType.DEFAULT) { }

    /// <summary>A context below another one: same display type, under the parent's object.</summary>
    public VSDisplayContext(VSDisplayable target, VSDisplayContext parent) : this(target, parent.displayType, parent.Object)
    {
        ParentDisplayContext = parent;
    }

    /// <summary>The GameObject that represents the element, null until displayed.</summary>
    public GameObject Object { get; private set; }

    public bool IsVisible { get; set; } = true;
    public bool IsCollidable { get; set; } = true;

    /// <summary>Whether the represented GameObject is active.</summary>
    public bool Active
    {
        get => Object && Object.activeSelf;
        set { if (Object) Object.SetActive(value); }
    }

    public bool IsDisplayed => m_displayed && Object;

    /// <summary>Set by Cancel: a canceled context neither loads nor displays any more.</summary>
    public bool canceled { get; private set; }

    public VSDisplayContext ParentDisplayContext { get; private set; }
    public List<VSDisplayContext> ChildrenDisplayContext { get; } = new List<VSDisplayContext>();

    public long LowerId { get; private set; }
    public long GreaterId { get; private set; }

    public static implicit operator bool(VSDisplayContext context) => context != null;

    /// <summary>Loads the element for this display type (textures, meshes…).</summary>
    public bool LoadElement()
    {
        return !canceled && target.LoadElement(displayType);
    }

    /// <summary>
    /// Builds the element's GameObject, puts it under the holder, fills it, then runs the actions
    /// waiting for the display.
    /// </summary>
    public bool DisplayElement()
    {
        if (canceled) return false;
        GameObject go = target.CreateGameObjectFor(this);
        if (!go) return false;
        if (m_holder && go.transform.parent == null)
            go.transform.SetParent(m_holder.transform, false);
        Object = go;
        target.FillGameObjectFor(this, go);
        target.SetDisplayedFlag(true, displayType);
        m_displayed = true;
        RunOnDisplayActions();
        return true;
    }

    /// <summary>Runs the action once the context is displayed, or now if it already is.</summary>
    public void AddOnDisplayOnce(Action onDisplay)
    {
        if (IsDisplayed)
        {
            onDisplay();
            return;
        }
        lock (m_onDisplayOnce) m_onDisplayOnce.Add(onDisplay);
    }

    /// <summary>Same, handing the action the displayed object.</summary>
    public void AddOnDisplayOnce(Action<GameObject> onDisplay)
    {
        AddOnDisplayOnce(() => onDisplay(Object));
    }

    private void RunOnDisplayActions()
    {
        Action[] actions;
        lock (m_onDisplayOnce)
        {
            actions = m_onDisplayOnce.ToArray();
            m_onDisplayOnce.Clear();
        }
        foreach (Action action in actions) action();
    }

    public void Cancel()
    {
        canceled = true;
    }

    /// <summary>Releases the GameObject through the element and marks it as not displayed.</summary>
    public void Destroy()
    {
        if (Object) target.ReleaseGameObject(Object);
        Object = null;
        m_displayed = false;
        target.SetDisplayedFlag(false, displayType);
    }

    /// <summary>Uses a GameObject built elsewhere (a duplicated model) as this context's one.</summary>
    public void SetGameObject(GameObject go)
    {
        Object = go;
        m_displayed = go;
        if (m_displayed) RunOnDisplayActions();
    }

    public void AddDisplayContextChild(VSDisplayContext child)
    {
        if (child == null) return;
        ChildrenDisplayContext.Add(child);
        child.ParentDisplayContext ??= this;
    }

    /// <summary>Sets the first id of this context's range and registers the context under it.</summary>
    public void SetLowerId(long id, Dictionary<long, VSDisplayContext> registry)
    {
        LowerId = id;
        if (registry != null) registry[id] = this;
    }

    public void SetGreaterId(long id)
    {
        GreaterId = id;
    }
}
