// The main scene's values for the managers that GlobalManager creates, as the scene file holds them in GlobalManager's
// serialized managers (not here): the prefabs and materials their code clones or reads (the dosimetry's hotspots and
// protection zones, the tablet's tiles, the restored segmentation envelope, the other users' prefab that the network
// spawns by name) and the UserManager's events; the spawnable prefabs list that the build packs in its Resources. The
// art is not here: each prefab is a blank placeholder carrying the components and references the code reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using Script;
using Script.Dosimetry.Radiations;
using Script.General.Managers;
using Script.Network.Photon;
using Script.Segmentation;
using Script.Serialization.Objects;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public static partial class MainScene
{
    /// <summary> The other users' prefab that the room's network instance spawns by name, for every user. </summary>
    public const string NetworkUserPrefabName = "Network user";

    private static void ManagerPrefabs(GlobalManager manager)
    {
        foreach (FieldInfo field in typeof(UserManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (field.FieldType == typeof(UnityEvent) && field.GetValue(manager.UserManager) == null)
                field.SetValue(manager.UserManager, new UnityEvent());

        RadiationManager radiations = manager.DosimetryModuleManager.RadiationManager;
        Set(radiations, "m_hotSpotPrefab", WithParts(Prefab("Hotspot").AddComponent<HotspotBehaviour>()).gameObject);
        Set(radiations, "m_alaraZonePrefab", Prefab("ALARA zone", typeof(AlaraZoneBehaviour)));
        var doseCell = Prefab("Punctual dose", typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider)); // a cube the dosimeter walks into
        doseCell.GetComponent<MeshFilter>().sharedMesh = manager.GetResources().m_primitivesTab[(int)PrimitiveType.Cube];
        doseCell.GetComponent<BoxCollider>().isTrigger = true;
        Set(radiations, "m_punctualDosePrefab", doseCell);
        Set(manager.DosimetryModuleManager, "m_mat2DFill", new Material(Shader.Find("Standard")) { name = "2D fill" });
        manager.RoomManager.m_originalReelMaterial = new Material(Shader.Find("Standard")) { name = "Room" };
        manager.PointcloudManager.LineMaterial = new Material(Shader.Find("Standard")) { name = "Scoring line" };
        Set(manager.AvatarManager, "m_vrRuntimeAnimatorController", new RuntimeAnimatorController { name = "VR avatar" });
        Set(manager.AvatarManager, "m_mainReadyPlayerMeUiPrefab", Prefab("Avatar picker", typeof(RectTransform)));

        // The tablet's tiles, one prefab a kind of tile, each with its vignette's parts and its delete's question.
        foreach (var (field, vignette) in new (string, Type)[]
                 {
                     ("Library3D", typeof(Script.Library3d.Library3dModelVignette)), ("InfoActions", typeof(Script.InfoActions.InfoActionsVignette)),
                     ("SharedFolders", typeof(Script.IHM.SharedFolders.SharedFoldersVignette)), ("Library3dPartage", typeof(Script.Library3d.Library3dPartageVignette)),
                     ("FormationPartage", typeof(Script.Formation.IHM.FormationPartageVignette)), ("APIObjectInstance", typeof(Script.Vignettes.APIObjectInstanceVignette)),
                     ("APIGameObject", typeof(Script.ViSuAPI.APIGameObjectVignette)), ("SegmentationItem", typeof(SegmentationItemVignette)),
                     ("SegmentationModel", typeof(SegmentationModelVignette)), ("SegmentationCloud", typeof(SegmentationCloudVignette)),
                     ("Formation", typeof(Script.Formation.IHM.FormationVignette)), ("Episode", typeof(Script.Formation.IHM.EpisodeVignette)),
                     ("FormationElement", typeof(Script.Formation.IHM.FormationElementVignette)), ("FormationUser", typeof(Script.Formation.IHM.FormationUserVignette)),
                 })
            Set(manager.VignetteGestionManager, "m_prefabVignetteOfGestion" + field, Tile(field, vignette));
        s_prefabs.transform.Find("Library3D tile/m_failedImportGo").gameObject.SetActive(false); // shown when its model's import fails
        // The formation element tile's "in this episode" toggle is its switch, which slides its handle on its background.
        var element = s_prefabs.transform.Find("FormationElement tile").GetComponent<Script.Formation.IHM.FormationElementVignette>();
        SwitchToggle inEpisode = element.GetComponentInChildren<SwitchToggle>(true);
        inEpisode.gameObject.AddComponent<UnityEngine.UI.Image>();
        Set(inEpisode, "m_uiHandleRectTransform", NewChild("Handle", inEpisode.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform);
        Set(element, "m_toggleInEpisode", inEpisode.Toggle);
        Set(element, "m_toggleInEpisodeGO", inEpisode.gameObject);
        Set(manager.VignetteGestionManager, "m_prefabVignetteImportDocument", Tile("ImportDocument", typeof(Script.Tools.Import.ImportedDocumentVignette)));
        Set(manager.VignetteGestionManager, "m_prefabVignetteAnnotationImportedDocument", Tile("AnnotationImportedDocument", typeof(Script.Tools.Import.AnnotationImportedDocumentVignette)));
        Set(manager.VignetteGestionManager, "m_prefabVignetteOfCreationObjectVignette", Tile("CreationObject", typeof(Script.Creation.CreationObjectVignette)));

        manager.GetResources().SegmentationItemPrefab = SegmentationItem(manager.GetResources().m_primitivesTab);
        Resources.Add("SpawnableList", SpawnableList());
        PhotonNetwork.PrefabPool.ResourceCache[NetworkUserPrefabName] = NetworkUser(manager.GetResources());
    }

    /// <summary> The segmentation item: its three envelopes (each with its primitive's mesh), its holders, and the prefab
    /// of a model's cut (a group of pieces). </summary>
    private static GameObject SegmentationItem(List<Mesh> primitives)
    {
        var piece = Prefab("Segmented piece", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<SegmentationChildItemBehaviour>();
        piece.m_meshFilter = piece.GetComponent<MeshFilter>();
        piece.m_meshRenderer = piece.GetComponent<MeshRenderer>();
        WithParts(piece);
        var group = Prefab("Segmented model").AddComponent<SegmentationGroupItemBehaviour>();
        group.m_subItemPrefab = piece.gameObject;
        var item = Prefab("Segmentation item").AddComponent<SegmentationItemBehaviour>();
        Set(item, "m_duplicatedMeshPrefab", group.gameObject);
        foreach (var (field, collider, shape) in new[] { ("m_sphereEnvelope", typeof(SphereCollider), PrimitiveType.Sphere),
                     ("m_cubeEnvelope", typeof(BoxCollider), PrimitiveType.Cube), ("m_cylinderEnvelope", typeof(BoxCollider), PrimitiveType.Cylinder) })
        {
            var envelope = new GameObject(field.Substring(2), collider, typeof(MeshFilter), typeof(MeshRenderer));
            envelope.transform.SetParent(item.transform, false);
            envelope.layer = LayerMask.NameToLayer("3D_Models_World"); // with the models, where the hands hover them
            envelope.GetComponent<MeshFilter>().sharedMesh = primitives[(int)shape];
            envelope.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            Set(item, field, envelope.GetComponent(collider));
        }
        UnityEngine.Object.DestroyImmediate(WithParts(item).CloudVignette.gameObject); // the tile of its cloud's cut, linked when the cut makes one
        item.CloudVignette = null;
        return item.gameObject;
    }

    /// <summary> The network's spawnable prefabs, in the order their indices name them; an imported model's networked
    /// part is the 18th, a formation's the 19th. </summary>
    private static SpawnablePrefab SpawnableList()
    {
        var list = ScriptableObject.CreateInstance<SpawnablePrefab>();
        list.allowedPrefabs = new List<GameObject>();
        for (int i = 0; i < 17; i++)
            list.allowedPrefabs.Add(Prefab("Spawnable " + i));
        var model = Prefab("Networked model", typeof(Model3dNetworkedBehaviour)).AddComponent<Model3dSerializableObjectBehaviour>();
        Set(model, "m_prefabToSpawnIndex", 17);
        list.allowedPrefabs.Add(model.gameObject);
        var formation = Prefab("Networked formation").AddComponent<FormationUnitSerializableObjectBehaviour>();
        Set(formation, "m_prefabToSpawnIndex", SerializableObjectTypes.Formation);
        list.allowedPrefabs.Add(formation.gameObject);
        return list;
    }

    /// <summary> A user as the others see it: its body (the root), its head frame under the local frame with the name
    /// tags, the key-plan hint and the head target (what an avatar swap keeps there), the speaker beside the head frame,
    /// the hands with their networked pointers, and its API camera. </summary>
    private static GameObject NetworkUser(GlobalResources resources)
    {
        var user = Prefab(NetworkUserPrefabName, typeof(PhotonView)).AddComponent<NetworkOtherUserBehaviour>();
        Transform localFrame = NewChild("Local frame", user.transform).transform;
        Transform headFrame = NewChild("Head frame", localFrame).transform;
        Set(user, "m_localFrame", localFrame);
        Set(user, "m_headRotationLocalFrame", headFrame);
        foreach (var (field, part) in new[] { ("m_realHead", "Real head"), ("m_realLeftHand", "Real left hand"), ("m_realRightHand", "Real right hand"),
                     ("m_riggingLeftHandTarget", "Left hand target"), ("m_riggingRightHandTarget", "Right hand target") })
            Set(user, field, NewChild(part, user.transform).transform);
        Set(user, "m_riggingHeadTarget", NewChild("Head target", headFrame).transform);
        Set(user, "m_nameTextMesh", NewChild("Name", headFrame, typeof(TextMeshPro)).GetComponent<TextMeshPro>());
        Set(user, "m_companyNameTextMesh", NewChild("Company", headFrame, typeof(TextMeshPro)).GetComponent<TextMeshPro>());
        FloorInteraction hint = NewChild("Key plan hint", headFrame, typeof(FloorInteraction)).GetComponent<FloorInteraction>();
        Set(hint, "m_keyPlanHintSpriteRenderer", NewChild("Icon", hint.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
        Set(user, "m_keyplanHint", hint);
        Animator speaker = NewChild("Speaker", localFrame, typeof(Animator)).GetComponent<Animator>();
        speaker.gameObject.SetActive(false);
        Set(user, "m_speakerInWorldAnimator", speaker);
        var pointer = Prefab("Raycast pointer", typeof(MeshRenderer));
        pointer.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        foreach (var (hand, field, holder) in new[] { ("Left hand", "m_photonNetworkLeftHand", "m_leftHandHolder"),
                     ("Right hand", "m_photonNetworkRightHand", "m_rightHandHolder"), ("Desktop hand", "m_photonNetworkDesktopHand", null) })
        {
            var networked = NewChild(hand, user.transform, typeof(PhotonNetworkHand)).GetComponent<PhotonNetworkHand>();
            Set(networked, "m_raycastForUiPrefab", pointer);
            Set(networked, "m_contactSpherePrefab", Prefab("Raycast contact sphere", typeof(MeshRenderer)));
            Set(user, field, networked);
            if (holder != null) Set(user, holder, networked.transform);
        }
        var message = Prefab("Interaction message").AddComponent<InteractionMessageBehaviour>();
        Set(user, "m_interactionMessagePrefab", WithParts(message).gameObject);
        var camera = UnityEngine.Object.Instantiate(resources.APICamera, user.transform);
        camera.name = "API camera";
        Set(user, "m_myApiCamera", camera.GetComponent<Script.ViSuAPI.APICamera>());
        return user.gameObject;
    }

    private static GameObject Tile(string kind, Type vignette)
    {
        var tile = WithParts((Script.AbstractClasses.ViewportVignettes)Prefab(kind + " tile").AddComponent(vignette));
        Set(tile, "m_deleteLocaleID", "SupprimerItem"); // its delete's question, as the formation tile's
        return tile.gameObject;
    }

    /// <summary> A prefab's component with the parts its serialized fields name built under it, blank: a child for each
    /// object or component, an empty list, an event, a material (a field already set is kept). </summary>
    private static T WithParts<T>(T component) where T : MonoBehaviour
    {
        for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(component);
                if ((value != null && !(value is UnityEngine.Object o && !o)) || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)) continue;
                Type fieldType = field.FieldType;
                if (fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract))
                {
                    var part = new GameObject(field.Name, fieldType == typeof(RectTransform) ? new[] { fieldType } : Type.EmptyTypes);
                    part.transform.SetParent(component.transform, false);
                    field.SetValue(component, fieldType == typeof(GameObject) ? part : (part.GetComponent(fieldType) ?? part.AddComponent(fieldType)));
                }
                else if (typeof(UnityEventBase).IsAssignableFrom(fieldType) && !fieldType.IsAbstract) field.SetValue(component, Activator.CreateInstance(fieldType));
                else if (fieldType == typeof(Material)) field.SetValue(component, new Material(Shader.Find("Standard")) { name = field.Name });
                else if (typeof(IList).IsAssignableFrom(fieldType) && !fieldType.IsArray && !fieldType.IsAbstract && !fieldType.IsInterface) field.SetValue(component, Activator.CreateInstance(fieldType));
            }
        return component;
    }
}
