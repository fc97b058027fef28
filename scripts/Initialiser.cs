using Script.My4D;
using UnityEngine;
using ViSuSerializing;

public class Initialiser : MonoBehaviour
{
    public string m_sourcepath = "";
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    public void Update()
    {
    }

    public void importBinaryVR(
        BinaryReaderFromJava dis,
        string format)
    {
        // The kinematic is built, filled and then discarded; only what ImportBinaryVR changes
        // outside it remains.
        My4DDynKinematic kinematic = new My4DDynKinematic();
        kinematic.ImportBinaryVR(dis, format);
    }
}
