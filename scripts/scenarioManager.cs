/*
 * Slides the object along world X from its start position in proportion to elapsed time, for
 * timeOut milliseconds; while toggleMovement is set, the object is held at its start.
 */
using UnityEngine;

public class scenarioManager : MonoBehaviour
{
	public float timeOut = 5000f;

	private long m_lastTime = System.DateTime.Now.Ticks;

	private long m_actualTime = System.DateTime.Now.Ticks;

	public float move = 30f;

	private float timer;

	public bool toggleMovement;

	public static bool controlTruckStop;

	private Vector3 initPos;

	private void Start()
	{
		initPos = base.gameObject.transform.position;
		m_lastTime = System.DateTime.Now.Ticks;
	}

	private void Update()
	{
		if (toggleMovement)
		{
			// Restarts the clock on every frame, so the object stays at its start while this is
			// set.
			base.gameObject.transform.position = initPos;
			m_lastTime = System.DateTime.Now.Ticks;
		}
		m_actualTime = System.DateTime.Now.Ticks;
		// Ticks are 100 ns units; with move 30 and timeOut 5000, 2500 ms elapsed gives an offset
		// of 15, and after timeOut the object stays where it last was.
		System.TimeSpan timeSpan = new System.TimeSpan(m_actualTime - m_lastTime);
		if (!(timeSpan.TotalMilliseconds > timeOut))
		{
			float offset = (float)(move * timeSpan.TotalMilliseconds) / timeOut;
			base.gameObject.transform.position = new Vector3(initPos.x + offset, initPos.y, initPos.z);
		}
	}
}
