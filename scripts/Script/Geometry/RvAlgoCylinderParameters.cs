using UnityEngine;

namespace Script.Geometry
{
    /**
     * Creates a <b>game object</b> of a cylinder with the given diameter between two points of coordinates.
     * Result will be standard if pointA and pointB are virtually perpendicular with the plan represented by [X ; Z],
     * otherwise the tool does not give an accurate cylinder
    */
    public static class RvAlgoCylinderParameters
    {
        public static GameObject CreateCylinder(float diameter, Vector3 pointA, Vector3 pointB)
        {
            // The primitive cylinder is 2 units tall, so a y scale of half the distance gives the
            // full length.
            float height = Vector3.Distance(pointA, pointB);
            // The cross product of two positions is zero when they are parallel to the origin, and
            // then the look direction is zero.
            Vector3 direction = Vector3.Cross(pointA, pointB).normalized;
            GameObject cylinder =  GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            cylinder.transform.localScale = new Vector3(diameter, height / 2f, diameter);
            cylinder.transform.position = (pointB + pointA) / 2f;
            // The up vector points along B to A, which lines the cylinder's axis up between the
            // two points.
            cylinder.transform.rotation = Quaternion.LookRotation(direction, pointA - pointB);
            return cylinder;
        }
    }
}
