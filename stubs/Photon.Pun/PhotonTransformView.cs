// Stand-in for Photon.Pun.PhotonTransformView (the Photon PUN library is not here): an observed component
// that writes its transform (position and its move, rotation, scale, as chosen) and, on the views it does
// not own, moves the transform toward the values it read.
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonTransformView : MonoBehaviour, IPunObservable
    {
        protected float m_Distance;
        protected float m_Angle;
        protected Vector3 m_Direction;
        protected Vector3 m_NetworkPosition;
        protected Vector3 m_StoredPosition;
        protected Quaternion m_NetworkRotation;
        protected bool m_firstTake;

        public bool m_SynchronizePosition = true;
        public bool m_SynchronizeRotation = true;
        public bool m_SynchronizeScale;
        public bool m_UseLocal;

        private PhotonView m_view;

        protected virtual void Awake()
        {
            m_view = GetComponent<PhotonView>();
            m_StoredPosition = m_NetworkPosition = m_UseLocal ? transform.localPosition : transform.position;
            m_NetworkRotation = m_UseLocal ? transform.localRotation : transform.rotation;
        }

        protected virtual void OnEnable()
        {
            m_firstTake = true;
        }

        protected virtual void Update()
        {
            if (!m_view || m_view.IsMine) return;
            // The step here is 1 / SerializationRate, with no Time.deltaTime. PUN's own
            // PhotonTransformView multiplies m_Distance and m_Angle by Time.deltaTime *
            // SerializationRate. So in this stub each frame moves the same amount, however long
            // the frame took.
            float step = 1f / PhotonNetwork.SerializationRate;
            if (m_UseLocal)
            {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, m_NetworkPosition, m_Distance * step);
                transform.localRotation = Quaternion.RotateTowards(transform.localRotation, m_NetworkRotation, m_Angle * step);
            }
            else
            {
                transform.position = Vector3.MoveTowards(transform.position, m_NetworkPosition, m_Distance * step);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, m_NetworkRotation, m_Angle * step);
            }
        }

        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            Transform t = transform;
            if (stream.IsWriting)
            {
                if (m_SynchronizePosition)
                {
                    Vector3 position = m_UseLocal ? t.localPosition : t.position;
                    m_Direction = position - m_StoredPosition;
                    m_StoredPosition = position;
                    stream.SendNext(position);
                    stream.SendNext(m_Direction);
                }
                if (m_SynchronizeRotation) stream.SendNext(m_UseLocal ? t.localRotation : t.rotation);
                if (m_SynchronizeScale) stream.SendNext(t.localScale);
                return;
            }
            if (m_SynchronizePosition)
            {
                // info is ignored, so the position is used as it was sent. PUN's own component,
                // after the first take, moves m_NetworkPosition ahead by m_Direction times the lag
                // it gets from info.SentServerTime.
                m_NetworkPosition = (Vector3)stream.ReceiveNext();
                m_Direction = (Vector3)stream.ReceiveNext();
                Vector3 current = m_UseLocal ? t.localPosition : t.position;
                m_Distance = m_firstTake ? 0f : Vector3.Distance(current, m_NetworkPosition);
                if (m_firstTake)
                {
                    if (m_UseLocal) t.localPosition = m_NetworkPosition;
                    else t.position = m_NetworkPosition;
                }
            }
            if (m_SynchronizeRotation)
            {
                m_NetworkRotation = (Quaternion)stream.ReceiveNext();
                m_Angle = m_firstTake ? 0f : Quaternion.Angle(m_UseLocal ? t.localRotation : t.rotation, m_NetworkRotation);
                if (m_firstTake)
                {
                    if (m_UseLocal) t.localRotation = m_NetworkRotation;
                    else t.rotation = m_NetworkRotation;
                }
            }
            if (m_SynchronizeScale) t.localScale = (Vector3)stream.ReceiveNext();
            m_firstTake = false;
        }
    }
}
