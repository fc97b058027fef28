/*
 * Workspace variant that never counts ids itself: GetNextId returns the -2 set by Initialize, and
 * SetDirty and the rescan do nothing, so changes here never mark a parent dirty. When a parent is
 * set, AddNewApiObject still takes its ids from the parent.
 */
using System.Collections.Generic;
using Script.General.Managers;
using UnityEngine;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class NetworkApiWorkspace : ApiWorkspace
    {
        public override void Initialize(string name, ApiWorkspace parentApiWorkspace)
        {
            Name = name;
            ApiItems = new Dictionary<RvDEItemAPI, VSDisplayContext>();
            NonModelApiDictionary = new Dictionary<long, IApiObject>();
            SavableApiSubDictionary = new Dictionary<long, APISavableObject>();
            IsDictionaryDirty = false;
            LastReturnedId = -2;
            ParentApiWorkspaceV2 = parentApiWorkspace;
        }
        
        public override void SetDirty()
        {
        }

        public override long GetNextId()
        {
            return LastReturnedId;
        }

        public override void RecalculateLastReturnedId()
        {
        }
    }
}
