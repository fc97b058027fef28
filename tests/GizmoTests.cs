/*
 * Drives the move/rotate/scale gizmo and a hand gizmo with a VR hand in the main scene. A gizmo
 * prefab is assembled in code, and its handles are wired into the controller and the closest-arrow
 * and farthest-plane components by reflection. An object's controller then instantiates it. The
 * hand hovers a handle once it is activated there, and grips through the input manager's grab grip
 * state. Shown lists the active handle names, so hiding is read by comparing those sorted lists.
 * Frames are run after each move or press so hover, grip and the gizmo's updates happen before the
 * asserts.
 */
using System.Collections.Generic;
using System.Linq;
using Script;
using Script.General.Managers;
using Script.Interaction.Gizmo;
using Script.Tools.InfobulleNova;
using Script.ViSuAPI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;
using AxisType = Script.Tools.InfobulleNova.GizmoPart.AxisType;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The move/rotate/scale gizmos behind the licence gate, gripped by a VR hand.</summary>
    public class GizmoTests
    {
        /// <summary>The main scene's standing VR player (its head camera at <paramref name="head"/>) and its right hand, put away until the test brings it.</summary>
        private static Hand Scene(Vector3 head)
        {
            VSPlayer player = AvatarTests.StandingPlayer();
            // The head camera's position is where the closest arrow and farthest plane are
            // measured from, so each test picks it to fix which handle copies show.
            player.GetMainVrCamera().transform.position = head;
            Hand hand = player.rightHand;
            // Kept inactive so the hand hovers nothing until a test places it on a handle and
            // activates it.
            hand.gameObject.SetActive(false);
            return hand;
        }

        private static void Grip(Hand hand, bool pressed)
        {
            // Sets the grip's state for this hand's type directly, then runs two frames before the
            // caller reads the gizmo.
            InputManager.Instance.GrabGrip.SetStatePowerwall(hand.handType, pressed);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The tri-function gizmo prefab: each handle on both sides of the centre (the "_2" copies on the
        /// negative side), the tori and the uniform scale at the centre, and the local frame.</summary>
        private static (GameObject prefab, Dictionary<string, GameObject> parts) TriFunctionPrefab()
        {
            // Kept inactive while its parts are added, so the components are fully wired by the
            // time it is activated at the end.
            var prefab = new GameObject("TriFunctionGizmo");
            prefab.transform.position = new Vector3(100, 0, 0);
            prefab.SetActive(false);
            var gizmo = prefab.AddComponent<TriFuntionGizmoController>();
            var parts = new Dictionary<string, GameObject>();
            // Makes one handle: a child at the given local offset with a 0.1 box collider for the
            // hand to hover, an Interactable, and a GizmoPart whose private axis type and
            // controller are set by reflection; it is also recorded under its field name.
            GameObject Part(string field, AxisType axis, Vector3 position)
            {
                var go = new GameObject(field);
                go.transform.SetParent(prefab.transform, false);
                go.transform.localPosition = position;
                go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
                go.AddComponent<Interactable>();
                var part = go.AddComponent<GizmoPart>();
                Set(part, "m_axisType", axis);
                Set(part, "m_GizmoController", gizmo);
                return parts[field] = go;
            }
            // For each axis the arrow sits at 1 and the scale handle at 0.7 on the positive side,
            // with the "_2" copies mirrored. For example, Y fills m_yAxe, m_arrowY_2, m_yRescale
            // and m_scaleY_2 with parts named m_ArrowY_1, m_ArrowY_2, m_ScaleY_1 and m_ScaleY_2.
            foreach (var (axis, scale, name, dir) in new[] { (AxisType.X, AxisType.XS, "X", Vector3.right), (AxisType.Y, AxisType.YS, "Y", Vector3.up), (AxisType.Z, AxisType.ZS, "Z", Vector3.forward) })
            {
                Set(gizmo, "m_" + name.ToLower() + "Axe", Part("m_ArrowX_1".Replace("X", name), axis, dir).GetComponent<GizmoPart>());
                Set(gizmo, "m_arrow" + name + "_2", Part("m_ArrowX_2".Replace("X", name), axis, -dir).GetComponent<GizmoPart>());
                Set(gizmo, "m_" + name.ToLower() + "Rescale", Part("m_ScaleX_1".Replace("X", name), scale, dir * 0.7f).GetComponent<GizmoPart>());
                Set(gizmo, "m_scale" + name + "_2", Part("m_ScaleX_2".Replace("X", name), scale, -dir * 0.7f).GetComponent<GizmoPart>());
            }
            // Each plane sits 0.3 along the diagonal of its two axes. XY is at (0.3, 0.3, 0) and
            // its copy at (−0.3, −0.3, 0).
            foreach (var (axis, name, dir) in new[] { (AxisType.XY, "XY", new Vector3(1, 1, 0)), (AxisType.XZ, "XZ", new Vector3(1, 0, 1)), (AxisType.YZ, "YZ", new Vector3(0, 1, 1)) })
            {
                Set(gizmo, "m_" + name.ToLower() + "Plane", Part("m_plane" + name + "_1", axis, dir * 0.3f).GetComponent<GizmoPart>());
                Set(gizmo, "m_" + name.ToLower() + "Plane_2", Part("m_plane" + name + "_2", axis, -dir * 0.3f).GetComponent<GizmoPart>());
            }
            // The tori and the uniform scale share the centre and differ only by axis type: the yz
            // torus turns about X, the xz about Y, the xy about Z.
            Set(gizmo, "m_yzTorus", Part("m_yzTorus", AxisType.XR, Vector3.zero).GetComponent<GizmoPart>());
            Set(gizmo, "m_xzTorus", Part("m_xzTorus", AxisType.YR, Vector3.zero).GetComponent<GizmoPart>());
            Set(gizmo, "m_xyTorus", Part("m_xyTorus", AxisType.ZR, Vector3.zero).GetComponent<GizmoPart>());
            Set(gizmo, "m_uniformeRescale", Part("m_uniformeRescale", AxisType.Uniform, Vector3.zero).GetComponent<GizmoPart>());
            // Inactive at first; a grip is expected to show it and a release to hide it again.
            var frame = new GameObject("Local frame");
            frame.transform.SetParent(prefab.transform, false);
            frame.SetActive(false);
            Set(gizmo, "m_localReferenceFrameGO", frame);

            // The part names double as the private field names of these two components: every
            // arrow and scale handle goes to the closest-arrow chooser and every plane to the
            // farthest-plane chooser.
            var closest = prefab.AddComponent<GizmoShowClosestArrow>();
            var farthest = prefab.AddComponent<GizmoShowFarthestPlane>();
            foreach (var field in parts.Keys.Where(k => k.StartsWith("m_Arrow") || k.StartsWith("m_Scale")))
                Set(closest, field, parts[field].transform);
            foreach (var field in parts.Keys.Where(k => k.StartsWith("m_plane")))
                Set(farthest, field, parts[field].transform);
            Set(closest, "m_Gizmo", gizmo);
            Set(farthest, "m_Gizmo", gizmo);
            prefab.SetActive(true);
            return (prefab, parts);
        }

        /// <summary>An API object at the origin whose controller instantiates the gizmo, as its tooltip does.</summary>
        private static (APIObjectController valve, TriFuntionGizmoController gizmo) Controlled(GameObject prefab)
        {
            // The controller gets the prefab and its own game object in its private fields before
            // InitializeGizmo builds the gizmo from them.
            var valve = Make<APIObjectController>("valve", c =>
            {
                Set(c, "m_gizmoPrefab", prefab);
                Set(c, "m_chapeau", c.gameObject);
            });
            // One frame runs before the handles are read.
            valve.InitializeGizmo();
            EngineLoop.RunFrame();
            return (valve, (TriFuntionGizmoController)valve.Gizmo);
        }

        /// <summary>
        /// Names of the active transforms under the gizmo that start with m_.
        /// GetComponentsInChildren skips inactive objects by default, so hidden handles drop out.
        /// The ordinal sort puts "m_Arrow" before "m_Scale" before "m_plane" before "m_u…" and
        /// "m_x…", which is the order of the expected arrays.
        /// </summary>
        private static string[] Shown(TriFuntionGizmoController gizmo) =>
            gizmo.GetComponentsInChildren<Transform>().Select(t => t.name).Where(n => n.StartsWith("m_")).OrderBy(n => n, System.StringComparer.Ordinal).ToArray();

        [Fact]
        public void GrippingAnArrowHidesEveryOtherHandleShowsTheLocalFrameAndReleasingRestoresThem()
        {
            var hand = Scene(new Vector3(5, 4, 3));
            var (prefab, _) = TriFunctionPrefab();
            var (valve, gizmo) = Controlled(prefab);
            string[] before = Shown(gizmo);
            Assert.Contains("m_ArrowX_1", before);

            // With the object at the origin, (1, 0, 0) is where m_ArrowX_1 sits, one unit along
            // the gizmo's right.
            hand.transform.position = new Vector3(1, 0, 0);
            hand.gameObject.SetActive(true);
            // Two frames for the newly activated hand to register its hover before the grip.
            EngineLoop.RunFrames(2);
            Grip(hand, true);
            Assert.True(gizmo.IsGizmoInHand);
            // Holding an arrow leaves only that handle among the m_ names.
            Assert.Equal(new[] { "m_ArrowX_1" }, Shown(gizmo));
            Assert.True(gizmo.transform.Find("Local frame").gameObject.activeSelf);

            // The grip is the object's: the valve follows the hand along the arrow.
            hand.transform.position = new Vector3(1.5f, 0.2f, 0);
            EngineLoop.RunFrame();
            // The hand moved by (0.5, 0.2, 0), and only its part along the X arrow, 0.5, reaches
            // the valve. Vector3's == allows a tiny tolerance.
            Assert.True(valve.transform.position == new Vector3(0.5f, 0, 0));

            Grip(hand, false);
            Assert.False(gizmo.IsGizmoInHand);
            Assert.False(gizmo.transform.Find("Local frame").gameObject.activeSelf);
            // Releasing brings back exactly the sorted list seen before the grip.
            Assert.Equal(before, Shown(gizmo));
        }

        [Fact]
        public void InGlobalModeTheHeldGizmoStaysOnTheWorldAxesAndItsLocalFrameShowsTheObjectsAxes()
        {
            var hand = Scene(new Vector3(5, 4, 3));
            var (prefab, _) = TriFunctionPrefab();
            // The tooltip's interface, its reference-frame button unset: global.
            var panels = new GameObject("Tooltip interface");
            // Kept inactive so the interface's components are only wired here, never started.
            panels.SetActive(false);
            var ui = panels.AddComponent<InterfaceController>();
            Set(ui, "m_advancedTransformController", panels.AddComponent<AdvancedTransformController>());
            Set(ui, "m_advancedOptionsController", panels.AddComponent<AdvancedOptionsController>());
            // Built like the API object, but with the tooltip interface set so the reference-frame
            // mode is read from its unset button.
            var valve = Make<ObjectController>("valve", c =>
            {
                Set(c, "m_gizmoPrefab", prefab);
                Set(c, "m_chapeau", c.gameObject);
                Set(c, "m_interfaceController", ui);
            });
            // A 30° yaw makes the object's axes differ from the world's, so the two rotations
            // below can be told apart.
            valve.transform.rotation = Quaternion.Euler(0, 30, 0);
            valve.InitializeGizmo();
            EngineLoop.RunFrame();
            var gizmo = (TriFuntionGizmoController)valve.Gizmo;

            hand.transform.position = new Vector3(1, 0, 0);
            hand.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Grip(hand, true);
            Assert.True(gizmo.IsGizmoInHand);
            // In global mode the held gizmo keeps the identity rotation while the local frame
            // carries the object's 30° yaw.
            Assert.True(gizmo.transform.rotation == Quaternion.identity);
            Assert.True(gizmo.transform.Find("Local frame").rotation == valve.transform.rotation);
            Grip(hand, false);
        }

        [Fact]
        public void EachAxisShowsTheArrowNearestTheCameraAndThePlaneFarthestFromIt()
        {
            // The camera is on the +x, −y, +z side of the gizmo at the origin.
            Scene(new Vector3(5, -4, 3));
            var (prefab, _) = TriFunctionPrefab();
            var (_, gizmo) = Controlled(prefab);
            // Arrows and scale handles show on the camera's side: _1 for x and z, _2 for y. Planes
            // show on the far side. For YZ, _1 at (0, 0.3, 0.3) is √50.78 from the camera against
            // √49.58 for _2 at (0, −0.3, −0.3), so _1 is kept.
            Assert.Equal(new[] { "m_ArrowX_1", "m_ArrowY_2", "m_ArrowZ_1", "m_ScaleX_1", "m_ScaleY_2", "m_ScaleZ_1",
                    "m_planeXY_2", "m_planeXZ_2", "m_planeYZ_1", "m_uniformeRescale", "m_xyTorus", "m_xzTorus", "m_yzTorus" },
                Shown(gizmo));

            // Moving the player's current camera to (−5, 4, 3) flips the x and y sides and leaves
            // z alone, and one frame updates the choice.
            VSPlayer.Instance.GetCurrentCameraTransform().position = new Vector3(-5, 4, 3);
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "m_ArrowX_2", "m_ArrowY_1", "m_ArrowZ_1", "m_ScaleX_2", "m_ScaleY_1", "m_ScaleZ_1",
                    "m_planeXY_1", "m_planeXZ_1", "m_planeYZ_2", "m_uniformeRescale", "m_xyTorus", "m_xzTorus", "m_yzTorus" },
                Shown(gizmo));
        }

        [Fact]
        public void TheHandGizmoMovesItsTargetAlongTheGrippedArrowAndTurnsItAroundItsCentreWithTheGrippedRing()
        {
            // The head stands back from the gizmo at the origin.
            var hand = Scene(new Vector3(0, 1.7f, -2));
            // The target is a child at the gizmo's centre, so it shows where the gizmo's drags
            // move and turn it.
            var gizmo = new GameObject("Gizmo").AddComponent<VsGizmo>();
            var target = new GameObject("target").transform;
            target.SetParent(gizmo.transform, false);
            // Each handle is a child at a local offset with a 0.1 box collider and an
            // Interactable, and its gizmo and axis are set by reflection.
            VsGizmoPart Part(global::AdvancedGizmo.Gizmo.GizmoAxis axis, Vector3 position) => Make<VsGizmoPart>(axis.ToString(), part =>
            {
                part.transform.SetParent(gizmo.transform, false);
                part.transform.localPosition = position;
                part.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
                part.gameObject.AddComponent<Interactable>();
                Set(part, "m_vsGizmo", gizmo);
                Set(part, "m_axisType", axis);
            });
            // The X arrow sits at (0, 0.5, 0) and the up-rotation ring at (0.5, 0, 0), half a
            // metre from the centre.
            var arrow = Part(global::AdvancedGizmo.Gizmo.GizmoAxis.AxisDirX, new Vector3(0, 0.5f, 0));
            var ring = Part(global::AdvancedGizmo.Gizmo.GizmoAxis.AxisRotUp, new Vector3(0.5f, 0, 0));

            // The arrow drag keeps the direction of the gizmo's axis and the length of the hand's travel.
            hand.transform.position = arrow.transform.position;
            hand.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Grip(hand, true);
            // The hand's travel (0.3, 0.4, 0) is √(0.09 + 0.16) = 0.5 long, the length the target
            // is then found shifted by.
            hand.transform.position += new Vector3(0.3f, 0.4f, 0);
            EngineLoop.RunFrame();
            Assert.True(target.position == new Vector3(0, 0.5f, 0));
            Grip(hand, false);

            // A tenth of a metre around a half-metre ring turns the gizmo by a fifth of a radian.
            hand.transform.position = ring.transform.position;
            EngineLoop.RunFrames(7);
            Grip(hand, true);
            // 0.1 of travel along z at a ring 0.5 from the centre gives 0.1 / 0.5 = 0.2 rad, about
            // 11.46°.
            hand.transform.position += new Vector3(0, 0, 0.1f);
            EngineLoop.RunFrame();
            Grip(hand, false);
            // After the release the gizmo is still at the scene's root.
            Assert.Null(gizmo.transform.parent);
            // The turn is negative about up, so the target's yaw reads 360 − 11.46 ≈ 348.54
            // degrees.
            Assert.Equal(360f - 0.2f * Mathf.Rad2Deg, target.eulerAngles.y, 2);
            // Turning about the centre leaves the target where the arrow drag put it.
            Assert.True(target.position == new Vector3(0, 0.5f, 0));
        }
    }
}
