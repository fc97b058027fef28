// Stand-in for Photon.Realtime.LoadBalancingClient (the Photon client library is not here): the client
// behind PhotonNetwork; events raised to this client reach the EventReceived handlers.
using System;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();

        public SerializationProtocol SerializationProtocol
        {
            get => LoadBalancingPeer.SerializationProtocolType;
            set => LoadBalancingPeer.SerializationProtocolType = value;
        }

        public event Action<EventData> EventReceived;

        internal void ReceiveEvent(EventData photonEvent) => EventReceived?.Invoke(photonEvent);
    }
}
