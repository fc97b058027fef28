// Stand-in for Photon.Pun.PunRPC (the Photon PUN library is not here): marks a method that PhotonView.RPC may call by name.
using System;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }
}
