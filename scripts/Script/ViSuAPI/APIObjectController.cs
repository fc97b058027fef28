/*
 * Object controller for API objects whose gizmo also follows rotation.
 */
using Script.Tools.InfobulleNova;

namespace Script.ViSuAPI {
    public class APIObjectController : ObjectController {
        public override bool ApplyRotationToGizmo => true;
    }
}
