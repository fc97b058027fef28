using System;
using UnityEngine;

using VS.Util;

/// <summary>
/// Class for all VSSerializable objects that needs to be visually represented (Node , Edge , Mesh...)
/// </summary>
public abstract class VSDisplayable
{
    private static byte LOADED_FLAG_ADRESS = 0;
    private static byte DISPLAYED_FLAG_ADRESS = 1;
    private static byte DIRTY_FLAG_ADRESS = 2;

    /// <summary>
    /// LAST marks the end of the base flags so that derived classes can add their own; they then
    /// override GetLockFlagNumber to widen the field.
    /// </summary>
    protected enum LockFlags
    {
        NONE,
        READING,
        READ,
        LOADING,
        LAST
    }

    /// <summary>
    /// Read/load progress flags, shared by all display types.
    /// </summary>
    private readonly AtomicBitField m_locks;
    /// <summary>
    /// Per display type state bits, see the constructor for the layout.
    /// </summary>
    private readonly AtomicBitField m_contextStates;

    protected VSDisplayable()
    {
        //Create the atomic bit fields
        m_locks = new AtomicBitField(GetLockFlagNumber());
        int typeCount = Enum.GetValues(typeof(VSDisplayContext.DisplayType)).Length;
        // Each display type gets three consecutive bits (loaded, displayed, dirty), so the field
        // needs three bits per DisplayType value.
        m_contextStates = new AtomicBitField((byte)(3 * typeCount));
    }

    #region Methods of Field management

    /// <summary>
    /// Method to set a flag status
    /// </summary>
    protected void SetFlag<T>(T flag, bool value) where T : struct, Enum, IConvertible
    {
        m_locks.Set(flag, value);
    }

    /// <summary>
    /// Method to check the value of a flag
    /// </summary>
    protected bool IsFlagSet<T>(T flag) where T : struct, Enum, IConvertible
    {
        return m_locks.IsSet(flag);
    }

    /// <summary>
    /// Method that give a lock (Lock as giving exclusive access to a flag )
    /// </summary>
    protected IDisposable GetLockForFlag<T>(T flag) where T : struct, Enum, IConvertible
    {
        // The caller must dispose the returned object to give up exclusive access to the flag.
        return m_locks.GetLock(flag);
    }

    /// <summary>
    /// Method that return the number of flag used in the bitmap
    /// </summary>
    protected virtual byte GetLockFlagNumber()
    {
        // Counts every LockFlags member, including NONE and LAST, so the field is sized by the
        // enum length rather than the highest flag used.
        return (byte)Enum.GetValues(typeof(LockFlags)).Length;
    }

    /// <summary>
    /// Method to check if current VSSerializable is reading
    /// </summary>
    public virtual bool IsReading()
    {
        return IsFlagSet(LockFlags.READING);
    }
    #endregion

    #region LockFlags Methods
    /// <summary>
    /// Set if this node done with the reading.
    /// </summary>
    protected virtual void SetHasBeenReadFlag(bool flag)
    {
        SetFlag(LockFlags.READ, flag);
    }
    /// <summary>
    /// Check if one node has been fully read by VSNodeReader.
    /// </summary>
    public virtual bool IsHasBeenRead()
    {
        return IsFlagSet(LockFlags.READ);
    }

    /// <summary>
    /// Method to check if current VSSerializable is loading
    /// </summary>
    public virtual bool IsLoading()
    {
        return IsFlagSet(LockFlags.LOADING);
    }
    #endregion

    #region ContextStates methods
    /// <summary>
    /// Set/Unset Loaded state bit
    /// </summary>
    protected virtual void SetLoadedFlag(bool flag, VSDisplayContext.DisplayType type)
    {
        // Bit index is type * 3 + offset; for a type with value 2 the loaded bit is 6, displayed
        // 7, dirty 8. This assumes DisplayType values run from zero without gaps, otherwise the
        // index can pass the field size.
        int adress = (byte)type * 3 + LOADED_FLAG_ADRESS;
        m_contextStates.Set<int>(adress, flag);
    }

    /// <summary>
    /// Return true if Node has been loaded in Unity env
    /// </summary>
    public virtual bool IsLoaded(VSDisplayContext.DisplayType displayType)
    {
        int adress = (byte)displayType * 3 + LOADED_FLAG_ADRESS;
        return m_contextStates.IsSet(adress);
    }

    /// <summary>
    /// Set/Unset Displayed state bit
    /// </summary>
    public void SetDisplayedFlag(bool flag, VSDisplayContext.DisplayType type)
    {
        int adress = (byte)type * 3 + DISPLAYED_FLAG_ADRESS;
        m_contextStates.Set<int>(adress, flag);
    }

    /// <summary>
    /// Return true if Node has been attached to the parent Game Object
    /// </summary>
    public virtual bool IsDisplayed(VSDisplayContext.DisplayType type)
    {
        int adress = (byte)type * 3 + DISPLAYED_FLAG_ADRESS;
        return m_contextStates.IsSet(adress);
    }

    /// <summary>
    /// Method to set dirty flag
    /// </summary>
    /// <param name="flag">flag to set. False as new.</param>
    public virtual void SetDirtyFlag(bool flag, VSDisplayContext.DisplayType type)
    {
        int adress = (byte)type * 3 + DIRTY_FLAG_ADRESS;
        m_contextStates.Set<int>(adress, flag);
    }

    /// <summary>
    /// Return true if Node have moved since the last rendering 
    /// </summary>
    public virtual bool IsDirty(VSDisplayContext.DisplayType type)
    {
        int adress = (byte)type * 3 + DIRTY_FLAG_ADRESS;
        return m_contextStates.IsSet(adress);
    }
    #endregion

    /// <summary>
    /// Read the current element
    /// </summary>
    public virtual void ReadElement()
    {
        SetHasBeenReadFlag(true);
    }

    /// <summary>
    /// Load current element in Unity environement
    /// </summary>
    public virtual bool LoadElement(VSDisplayContext.DisplayType displayType)
    {
        // The base version only marks the state; overrides that do real loading should still set
        // this flag so IsLoaded stays correct.
        SetLoadedFlag(true, displayType);
        return true;
    }

    /// <summary>
    /// Create the GameObject that represents this element for a display context.
    /// ReleaseGameObject should be called when the gameObject returned is not used anymore.
    /// </summary>
    /// <param name="theRepresentation">The representation this element have.</param>
    /// <returns>The GameObject that represents this element.</returns>
    public virtual GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
    {
        return new GameObject();
    }
    /// <summary>
    /// Fill an empty GameObject for a display context.
    /// </summary>
    /// <param name="theRepresentation">The representation this element have.</param>
    /// <param name="toSet">The GameObject to fill.</param>
    public abstract void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet);
    /// <summary>
    /// Destroy the GameObject of this element.
    /// </summary>
    /// <param name="releasedGO">The GameObject to release</param>
    public virtual void ReleaseGameObject(GameObject releasedGO)
    {
        // Overrides that allocate extra resources in CreateGameObjectFor should release them here
        // before the object is destroyed.
        GameObjectUtil.Destroy(releasedGO);
    }

    /// <summary>
    /// Unload current element in Unity environement
    /// </summary>
    public virtual bool Unload(VSDisplayContext.DisplayType displayType)
    {
        // Clears only the loaded bit; the displayed and dirty bits for this type keep their
        // values.
        SetLoadedFlag(false, displayType);
        return true;
    }

    /// <summary>
    /// Load and Display an element.
    /// </summary>
    /// <returns>The gameObject of the displayed element.</returns>
    public GameObject DisplayImmediate(VSDisplayContext.DisplayType displayType, GameObject parent = null)
    {
        // A new context is built on each call, so repeated calls produce separate objects for the
        // same element.
        VSDisplayContext defaultDC = new VSDisplayContext(this, displayType, parent);
        // The && short-circuits, so DisplayElement only runs when loading succeeded; either
        // failure returns null.
        if (defaultDC.LoadElement() && defaultDC.DisplayElement())
        {
            return defaultDC.Object;       
        }
        return null;
    }

}
