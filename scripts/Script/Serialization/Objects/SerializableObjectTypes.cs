namespace Script.Serialization.Objects
{
    /// <summary>
    /// Entries of the spawnable prefab list ("SpawnableList") that the networked objects are made
    /// from; SpawnablePrefab.Instantiate takes them. The 3D model's networked object is entry 17
    /// (VsImportItem), the formation's follows it.
    /// </summary>
    public static class SerializableObjectTypes
    {
        public const int Formation = 18;
    }
}
