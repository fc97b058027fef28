namespace Script.Network.Photon
{
    /// <summary>
    /// The hand a networked raycast comes from, sent as one byte. The values follow the receivers
    /// (OtherUserBehaviour.OnNetworkedRaycast*): 0 the right hand, 1 the left hand, 2 the desktop
    /// pointer, which has no hand.
    /// </summary>
    public enum HandType : byte
    {
        RightHand,
        LeftHand,
        None
    }
}
