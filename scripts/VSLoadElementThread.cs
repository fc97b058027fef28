/*
 * Starts a background thread on the given delegate, under the given name, as soon as it is
 * constructed. Being a background thread, it does not keep the process alive. The manager is only
 * stored.
 */
using UnityEngine;
using System.Threading;
using Script.AnalyzingTools;
using Script.General.Managers;


public class VSLoadElementThread
{
    private string m_name = "";
    public VSLoadElementThread(VSGenericManager manager,ThreadStart Execute,string name)
    {
        m_manager = manager;
        Thread t = new Thread( Execute );
        t.IsBackground = true;
        m_name = name;
        t.Name = m_name;
        t.Start();
    }
    private int      cpt = 0;
	private VSGenericManager m_manager;
}
