/*
 * Mission start states; the default value, zero, is Created.
 */
namespace Script.Dosimetry.Mission
{
    public enum MissionInitialState {Created, Loaded}
}
