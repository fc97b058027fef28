/*
 * Builds a wheel in Awake: a ring of handle instances spread over an angle and chained with fixed
 * joints, then a ring of display instances facing the center. Displays can be rebuilt later with a
 * new count, which destroys the old ones first. isReady becomes true once both rings exist. Update
 * switches this object's Rigidbody between kinematic and non-kinematic from the stop flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoigneeAndDisplays : MonoBehaviour
{
    public GameObject centerOfRotation;

    public Transform poigneeAnchor;
    public Transform displayAnchor;

    public GameObject poigneePrefab;
    public GameObject displayPrefab;

    public bool stop = false;
    private bool hasStopped = false;

    public int m_nombreDePoignees = 16;
    public int m_nombreDeDisplay = 8;

    public int m_angleOfPoignees = 360;
    public int m_angleOfDisplay = 360;

    public List<GameObject> displays = new List<GameObject>(8);

    public bool isReady = false;

    void Awake()
    {
        InitializeWheel();


    }

    private void InitializeWheel()
    {
        // Example: 360 / 16 = 22.5 degrees between handles. The cast keeps the fraction.
        float angleIncrement_poignee = (float)m_angleOfPoignees / m_nombreDePoignees;

        // Starting at 0 leaves the first handle at the anchor position.
        float angle = 0;
        GameObject prevGameObject = null;

        // on configure les poignées
        for (int i = 0; i < m_nombreDePoignees; i++)
        {
            var poignee = Instantiate(poigneePrefab, poigneeAnchor.position, Quaternion.identity, transform);
            // Turns each instance about this object's position around the center object's forward
            // axis.
            poignee.transform.RotateAround(transform.position, centerOfRotation.transform.forward, angle);

            angle += angleIncrement_poignee;

            var joint = poignee.AddComponent<FixedJoint>();

            // The first handle joins the center's body and each later handle joins the one before
            // it, so all handles reach the center through one chain.
            if (!prevGameObject)
            {
                joint.connectedBody = centerOfRotation.gameObject.GetComponent<Rigidbody>();
            }
            else
            {
                joint.connectedBody = prevGameObject.GetComponent<Rigidbody>();
            }

            prevGameObject = poignee;
        }

        // on configure les displays
        InitializeDisplays(m_nombreDeDisplay);

        isReady = true;
    }

    public void InitializeDisplays(int length)
    {
        // Example: 360 / 8 = 45 degrees. With length 0 the float division gives infinity, but the
        // loop below does not run, so the list ends up empty.
        float angleIncrement_display = (float)m_angleOfDisplay / length;

        if (displays.Count > 0)
        {
            foreach (var display in displays)
            {
                // Unity defers Destroy to the end of the frame.
                Destroy(display);
            }
        }

        displays.Clear();

        displays = new List<GameObject>(length);
        var angle = 0f;

        for (int i = 0; i < length; i++)
        {
            var display = Instantiate(displayPrefab, displayAnchor.position, Quaternion.identity, transform);

            // Displays turn about the world Z axis, while handles turn about the center object's
            // forward axis.
            display.transform.RotateAround(transform.position, new Vector3(0, 0, 1), angle);

            Vector3 direction = centerOfRotation.transform.position - display.transform.position;
            // Points each display's up axis at the center.
            display.transform.up = direction;

            angle += angleIncrement_display;

            displays.Add(display);
        }
    }

    void Update()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        // hasStopped makes the kinematic switch happen once per stop; while stop is false, the
        // body is made non-kinematic every frame.
        if (stop && !hasStopped)
        {
            rb.isKinematic = true;
            hasStopped = true;
        }

        if (!stop)
        {
            rb.isKinematic = false;
            hasStopped = false;
        }

    }
}
