/*
 * Desktop variant whose ray origin and direction are pushed in from outside instead of taken from
 * a parent hand, with VR mode off so clicks come from the mouse. Start replaces the base Start and
 * OnEnable is empty, so the base detection setup and the layer and offset caching do not run.
 * Until SetOrigin and SetDirection are called, both values are zero vectors.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using VS.Util;
using VS.Interaction;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Player = Script.VSPlayer;
using Script.Interaction.UI;

public class LaserPointerDesktop : LaserPointer
{
    //laserpointer desktop
    private Vector3 m_direction;
    private Vector3 m_origin;
    private Ray m_ray;

    private Transform m_parentTransform;

    [SerializeField] public DesktopToolBar m_desktopToolbar;

    protected override void Start()
    {
        lr = GetComponent<LineRenderer>();
        m_pickMask = new(PickingMask.PickingMode.All);
        m_isVRMode = false;
        if (!m_desktopToolbar)
        {
            m_desktopToolbar = Player.Instance.GetDesktopToolbar();
        }
        m_userManager = GlobalManager.Instance.UserManager;
    }

    protected override void OnEnable()
    {
    }

    /// <summary>
    /// Only takes the given object if no hit sphere is assigned yet.
    /// </summary>
    public void SetPointer(GameObject pointer)
    {
        if (!m_hitSpherePointer)
        {
            m_hitSpherePointer = pointer;
        }
    }

    public void SetRay(Ray newRay)
    {
        m_ray = newRay;
    }

    public void SetOrigin(Vector3 newOrigin)
    {
        m_origin = newOrigin;
    }

    protected override Vector3 GetOrigin()
    {
        return m_origin;
    }

    public void SetDirection(Vector3 newDirection)
    {
        m_direction = newDirection;
    }

    protected override Vector3 GetDirection()
    {
        return m_direction;
    }

    /// <summary>
    /// Suppresses tooltips while the desktop toolbar is hovered.
    /// </summary>
    protected override bool CheckIfDisplayToolTip(Vector3 pickedPoint3DDumInWorldCoord, Vector3 hitNormal, ModelItemInfo iDisplayable)
    {
        if (m_desktopToolbar.IsHovering)
        {
            return false;
        }
        return base.CheckIfDisplayToolTip(pickedPoint3DDumInWorldCoord, hitNormal, iDisplayable);
    }
}
