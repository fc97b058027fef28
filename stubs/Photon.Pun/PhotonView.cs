// Stand-in for Photon.Pun.PhotonView (the Photon PUN library is not here): identifies a networked object
// by its view id, knows its owner, finds its observed components and sends RPCs. With the single offline
// client, an RPC runs at once on this object's scripts when its target includes this client (All,
// AllBuffered, MasterClient as master, or the local player); to Others it reaches no one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public enum ObservableSearch
        {
            Manual,
            AutoFindActive,
            AutoFindAll
        }

        private static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();

        [SerializeField] private int viewIdField;

        public ObservableSearch observableSearch = ObservableSearch.Manual;
        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public List<Component> ObservedComponents = new List<Component>();

        /// <summary>The actor that owns this view; 0 for an object of the scene, which the master client controls.</summary>
        public int OwnerActorNr { get; private set; }
        public int CreatorActorNr { get; private set; }

        public int ViewID
        {
            get => viewIdField;
            set
            {
                if (viewIdField != 0 && s_views.TryGetValue(viewIdField, out PhotonView registered) && ReferenceEquals(registered, this))
                    s_views.Remove(viewIdField);
                viewIdField = value;
                if (value != 0) s_views[value] = this;
            }
        }

        public int ControllerActorNr
        {
            get
            {
                if (OwnerActorNr != 0) return OwnerActorNr;
                Room room = PhotonNetwork.CurrentRoom;
                return room != null ? room.MasterClientId : 0;
            }
        }

        public Player Owner => PhotonNetwork.CurrentRoom?.GetPlayer(ControllerActorNr);

        public Player Controller => Owner;

        /// <summary>Outside a room, the only client has every object; in a room, the one that controls it.</summary>
        public bool IsMine => !PhotonNetwork.InRoom || ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public bool AmOwner => IsMine;

        public bool IsOwnerActive => Owner != null;

        private void Awake()
        {
            if (viewIdField != 0) s_views[viewIdField] = this;
        }

        private void OnDestroy()
        {
            if (s_views.TryGetValue(viewIdField, out PhotonView registered) && ReferenceEquals(registered, this))
                s_views.Remove(viewIdField);
        }

        internal void SetCreator(int actorNumber)
        {
            CreatorActorNr = actorNumber;
            OwnerActorNr = actorNumber;
        }

        public static PhotonView Find(int viewID) =>
            s_views.TryGetValue(viewID, out PhotonView view) && view ? view : null;

        public static PhotonView Get(Component component) => component ? component.GetComponentInParent<PhotonView>(true) : null;

        public static PhotonView Get(GameObject gameObj) => gameObj ? gameObj.GetComponentInParent<PhotonView>(true) : null;

        /// <summary>Fills ObservedComponents with the IPunObservable scripts of this object and its
        /// children (the inactive ones too for AutoFindAll); a Manual view keeps its list unless forced.</summary>
        public void FindObservables(bool force = false)
        {
            if (!force && observableSearch == ObservableSearch.Manual) return;
            ObservedComponents.Clear();
            foreach (Component component in GetComponentsInChildren<Component>(observableSearch == ObservableSearch.AutoFindAll))
                if (component is IPunObservable && !ObservedComponents.Contains(component))
                    ObservedComponents.Add(component);
        }

        /// <summary>Gives the view to another player; a Fixed view keeps its owner.</summary>
        public void TransferOwnership(Player newOwner) => TransferOwnership(newOwner?.ActorNumber ?? 0);

        public void TransferOwnership(int newOwnerId)
        {
            if (OwnershipTransfer == OwnershipOption.Fixed)
            {
                Debug.LogWarning($"Ownership of view {ViewID} is Fixed: the transfer to {newOwnerId} is ignored.");
                return;
            }
            OwnerActorNr = newOwnerId;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError($"RPC '{methodName}' can't be sent: the client is not in a room.");
                return;
            }
            bool reachesThisClient = target == RpcTarget.All || target == RpcTarget.AllBuffered
                || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            if (reachesThisClient) ExecuteRpc(methodName, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError($"RPC '{methodName}' can't be sent: the client is not in a room.");
                return;
            }
            if (targetPlayer != null && targetPlayer.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber)
                ExecuteRpc(methodName, parameters);
        }

        /// <summary>Calls the [PunRPC] methods of that name on this object's scripts whose parameters
        /// take the arguments, with the message info as a last parameter when they ask for it.</summary>
        private void ExecuteRpc(string methodName, object[] parameters)
        {
            parameters ??= new object[0];
            var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.Time, this);
            bool found = false;
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo method in FindRpcMethods(script.GetType(), methodName))
                {
                    ParameterInfo[] formal = method.GetParameters();
                    object[] arguments = parameters;
                    if (formal.Length == parameters.Length + 1 && formal[formal.Length - 1].ParameterType == typeof(PhotonMessageInfo))
                        arguments = parameters.Concat(new object[] { info }).ToArray();
                    if (!Accepts(formal, arguments)) continue;
                    found = true;
                    method.Invoke(script, arguments);
                    break;
                }
            }
            if (!found)
                Debug.LogError($"PhotonView with ID {ViewID} has no [PunRPC] method '{methodName}' that takes {parameters.Length} argument(s).");
        }

        private static IEnumerable<MethodInfo> FindRpcMethods(Type type, string methodName)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.Name == methodName && method.IsDefined(typeof(PunRPC), true))
                        yield return method;
        }

        private static bool Accepts(ParameterInfo[] formal, object[] arguments)
        {
            if (formal.Length != arguments.Length) return false;
            for (int i = 0; i < formal.Length; i++)
            {
                Type type = formal[i].ParameterType;
                if (arguments[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(arguments[i]))
                    return false;
            }
            return true;
        }
    }
}
