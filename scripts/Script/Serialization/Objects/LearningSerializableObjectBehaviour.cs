/*
 * Declares a subclass of SerializableObjectBehaviour that adds no members.
 */
using Photon.Pun;
using Script.Network.Photon;
using Script.Serialization.Objects;

namespace Script.Serialization.Objects
{
    public class LearningSerializableObjectBehaviour : SerializableObjectBehaviour
    {
    }
}
