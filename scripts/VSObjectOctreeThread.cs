/*
 * Starts a background thread on the given delegate as soon as it is constructed. It keeps fields
 * for a displayed-item counter, a readiness flag that isReady returns, and a profiler sampler.
 */
using UnityEngine;
using System.Threading;
using UnityEngine.Profiling;
using Script.General.Managers;
using static Script.General.Project.ProjectReader;
using ViSuSerializing;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.Segmentation;

public class VSObjectOctreeThread
{

    public VSObjectOctreeThread(VSGenericManager manager,ThreadStart Execute,string name)
    {
        m_manager = manager;
        m_name = name;
        Thread t = new Thread ( Execute ) ;
        t.IsBackground = true ;
        t.Start ( ) ;
        t.Name = m_name;
    }
    private string m_name = "";


    public bool isReady()
    {
        return m_bIsReady;
    }

    public long m_nbAlreadyDisplayed{get;private set;}

    private int      cpt = 0;

	private VSGenericManager m_manager;
    /// <summary>
    /// Named semaphore with initial and maximum count of 1, so only one holder at a time can have
    /// it.
    /// </summary>
    Semaphore semaphoreObject = new Semaphore (1, 1, "OctreeNodeListAccess");
    bool                        m_bIsReady = false ;
	CustomSampler               samplerList;
	private long                m_nbPointDisplayed = 0;
}
