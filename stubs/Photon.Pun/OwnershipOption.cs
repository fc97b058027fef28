// Stand-in for Photon.Pun.OwnershipOption (the Photon PUN library is not here): whether a view's ownership may change.
namespace Photon.Pun
{
    public enum OwnershipOption
    {
        Fixed,
        Takeover,
        Request
    }
}
