/*
 * Holds the start point of a recording zone, either as a stored position or as the position of a
 * scene object that represents it. The representation's live position takes precedence over the
 * stored one, and SaveRepresentationPosition copies it back into the stored value. Two zones are
 * equal when their start points are equal, and the hash follows the same point, so zones behave
 * consistently as dictionary keys.
 */
using System;
using UnityEngine;

namespace Script.Learning
{
    public class RecordingZone
    {
        /// <summary>
        /// Infinity marks an empty zone, so a zone built with Vector3.positiveInfinity reports
        /// IsEmpty.
        /// </summary>
        private Vector3 m_startPosition = Vector3.positiveInfinity;
        public GameObject Representation { get; private set; }
        /// <summary>
        /// Once the representation is destroyed, Unity's bool check on it fails and StartPoint
        /// falls back to the last saved position.
        /// </summary>
        public Vector3 StartPoint => Representation ? Representation.transform.position : m_startPosition;
        public bool IsEmpty => StartPoint.Equals(Vector3.positiveInfinity) || StartPoint.Equals(Vector3.negativeInfinity);

        public RecordingZone(Vector3 pos)
        {
            m_startPosition = pos;
        }
        
        public RecordingZone(GameObject representation)
        {
            Representation = representation;
            m_startPosition = Representation.transform.position;
        }

        /// <summary>
        /// Replaces the representation with the given object, placed at the current start point. An
        /// empty zone ignores the call and leaves the given object untouched.
        /// </summary>
        public void ShowStartPoint(GameObject representation)
        {
            if (IsEmpty)
            {
                return;
            }

            if (Representation)
            {
                UnityEngine.Object.Destroy(Representation);
            }
            
            // The start point is read before Representation is reassigned; otherwise StartPoint
            // would return the new object's own position.
            Vector3 startPoint = StartPoint;
            Representation = representation;
            Representation.transform.position = startPoint;
        }

        public void SaveRepresentationPosition()
        {
            if (!Representation)
            {
                return;
            }
            m_startPosition = Representation.transform.position;
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(Representation);
        }

        protected bool Equals(RecordingZone other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            
            // Vector3.Equals compares components exactly, so zones at (1,2,3) and (1,2,3.0001) are
            // not equal.
            return StartPoint.Equals(other.StartPoint);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            
            if (obj.GetType() != GetType())
            {
                return false;
            }
             
            return Equals((RecordingZone) obj);
        }

        public override int GetHashCode()
        {
            return StartPoint.GetHashCode();
        }

        public static bool operator ==(RecordingZone person1, RecordingZone person2)
        {
            // Two null zones are equal; a null left side is equal only to a null right side.
            return person1?.Equals(person2) ?? person2 is null;
        }
        
        public static bool operator !=(RecordingZone person1,RecordingZone person2)
        {
            return !(person1 == person2);
        }

        /// <summary>
        /// Lets a zone be used directly as a condition; it is true for any non-null zone.
        /// </summary>
        public static implicit operator bool(RecordingZone man)
        {
            return man != null;
        }
    }
    
}
