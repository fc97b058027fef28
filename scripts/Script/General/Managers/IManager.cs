/*
 * Abstract manager base requiring Initialize and Destroy. GetName returns the runtime type name
 * without namespace, so "A.B.Foo" gives "Foo".
 */
using UnityEngine;


namespace Script.General.Managers
{
	[System.Serializable]
	public abstract class IManager
	{
		protected bool Initialized;
		protected abstract void Initialize	();
		public abstract void Destroy		();

		public virtual string GetName()
		{
			string name = GetType().ToString();
			int i = name.LastIndexOf(".");
			return name.Substring(i+1);
		}
	}
}
