/*
 * Represents one imported 3D model in the session, from loading its file to building, editing,
 * saving and removing its parts. LoadElement starts the model import on a background task,
 * SetGroup links the parsed group and raises OnEndLoading, CreateGameObjectFor makes a visible and
 * a hidden main holder, and FillGameObjectFor walks the group so each built part is linked back
 * through LinkModelInfoToImportItem. Once the last expected part is linked, a coroutine shifts the
 * origin, reapplies the stored per-element states and marks the item Ended. Per-element states and
 * named saved states are keyed by inner file id, written in a versioned binary layout and upgraded
 * when older data is read. Visibility and collision go through display contexts and group holders
 * built on demand, while changes are sent over the network by the photon view owner and gravity,
 * highlights and clean-up act on every part.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Script.AnalyzingTools;
using Script.Formation.Data;
using Script.General;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.PhysicsScripts;
using Script.Interaction.UI;
using Script.Interfaces;
using Script.Library3d;
using Script.Pov.IO;
using Script.Segmentation;
using Script.Serialization.Objects;
using Script.UserMovement;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using VS;
using VS.Util;
using ViSuSerializing;
using WebSocketSharp;
using Debug = UnityEngine.Debug;


namespace Script._3DModelDisplay.VsImportItem
{
    /// <summary>
    /// All state maps below are keyed by inner file id, the last number of a reference path such as
    /// "5/3/12". Two parts that share an inner file id therefore share one entry in each map.
    /// </summary>
    public class VsImportItem : RvDEItem, IItemVignettable
    {
        /// <summary>
        /// Stored as a single byte, and only in files of version 2.4 or later. UpgradeVersion sets
        /// it back to Default for older data.
        /// </summary>
        public enum InteractionLevel : int
        {
            Default = 0,
            Environment = 1
        }

        /// <summary>
        /// The life cycle runs Default, then Loading (set by LoadElement), then Creating (set by
        /// FillGameObjectFor), then Ended (set at the end of EndOfCreationEnumerator). Failed is
        /// set by FailedLoading or when a main holder is missing at the end of creation.
        /// DestroyRepresentations sets the state back to Default or Loading so the model can be
        /// built again.
        /// </summary>
        public enum LiveState : int
        {
            Default = 0,
            Loading = 1,
            Creating = 2,
            Ended = 3,
            Failed = 4,
        }

        /// <summary>
        /// Cast to and from a single byte in the binary stream, so the numeric values must not
        /// change. The type decides where the holders are parented, whether ModelPath is made
        /// absolute, whether changes are saved to the session and how AppState is reported.
        /// </summary>
        public enum VSItemDataType : int
        {
            User = 0,
            Project = 1,
            LevelDesign = 2,
            LevelDesignAssetBundle = 3,
            Library3d = 4,
            Formation = 5,
        }

        /// <summary>
        /// Each field holds either a real value or the "not set" marker given by the Default values
        /// below. The apply code checks each field on its own, so one state can change only a
        /// part's colour and leave its transform, visibility and collision as they are.
        /// </summary>
        [Serializable]
        public struct VsItemState
        {
            //TYPE 1 Byte
            public const byte TYPE = 1;

            /// <summary>
            /// A w of negative infinity makes the quaternion invalid, which is how
            /// IsRotDefaultValue tells "not set" apart from any real rotation.
            /// </summary>
            public static readonly Quaternion DefaultQuaternion = new Quaternion(0f, 0f, 0f, Single.NegativeInfinity);
            /// <summary>
            /// Marker for positions and scales. IsPosDefaultValue and IsScaleDefaultValue count any
            /// vector that fails ExtendingVector3.IsValid as not set.
            /// </summary>
            public static readonly Vector3 DefaultVector3 = Vector3.negativeInfinity;
            /// <summary>
            /// Visibility and collision use 1 for true, 0 for false and 2 for "not set"; only 1
            /// reads as true.
            /// </summary>
            public static readonly byte DefaultByte = 2;
            /// <summary>
            /// Negative channels mark "not set": rgb below zero means no colour change, alpha below
            /// zero means no transparency change, and the two are checked apart.
            /// </summary>
            public static readonly Color DefaultColor = new Color(-1f, -1f, -1f, -1f);

            /// <summary>
            /// Path of inner file ids from the main group down to the element, joined by "/" as
            /// GetReferenceFromElement builds it. A null reference is what makes IsDefault return
            /// true.
            /// </summary>
            public string Reference;
            public Vector3 DeltaPosition; //Local Space or Raw
            public Quaternion DeltaRotation; //Local Space or Raw
            public Vector3 DeltaScale; //Local Space or Raw
            public Vector3 GlobalPosition; //Global Space
            public Quaternion GlobalRotation; //Global Space
            public Vector3 LossyScale; //Global Space
            /// <summary>
            /// Stored as a byte rather than a bool so it can also carry the DefaultByte marker. The
            /// same applies to Collision below.
            /// </summary>
            public byte Visibility;
            public byte Collision;
            public Color Color;

            /// <summary>
            /// Used by SavedState.GetLength. The result depends only on the reference length, not
            /// on which fields a given version writes.
            /// </summary>
            public short GetSize()
            {
                // A fixed base plus the reference length and two 2-byte fields; for a reference of
                // length 5 this gives 97 + 5 + 4 = 106.
                return (short)(
                    97 + (Reference.IsNullOrEmpty() ? 0 : Reference.Length) + 2 + 2
                    );
            }

            public static short GetDefaultSize()
            {
                return 613;
            }

            /// <summary>
            /// The flag is never read; any value gives the all-"not set" state with a null
            /// reference, which IsDefault reports as default. InterpolateBetween and the readers
            /// use it as a blank to fill in.
            /// </summary>
            public VsItemState(Boolean isDefault)
            {
                Reference = null;
                GlobalPosition = DefaultVector3;
                GlobalRotation = DefaultQuaternion;
                LossyScale = DefaultVector3;
                DeltaPosition = DefaultVector3;
                DeltaRotation = DefaultQuaternion;
                DeltaScale = DefaultVector3;
                Collision = DefaultByte;
                Visibility = DefaultByte;
                Color = DefaultColor;
            }

            /// <summary>
            /// Uses the same markers as the default constructor but carries the element's
            /// reference. The state therefore points at an element while asking for no change on
            /// it; CalculateNewPosAndRotInFrontOfUser starts from this.
            /// </summary>
            public VsItemState(IVSBrowsingElement element)
            {
                Reference = GetReferenceFromElement(element);
                GlobalPosition = DefaultVector3;
                GlobalRotation = DefaultQuaternion;
                LossyScale = DefaultVector3;
                DeltaPosition = DefaultVector3;
                DeltaRotation = DefaultQuaternion;
                DeltaScale = DefaultVector3;
                Collision = DefaultByte;
                Visibility = DefaultByte;
                Color = DefaultColor;
            }

            /// <summary>
            /// Captures a built part as it stands now: both world and local transforms come from
            /// its Transform, and visibility and collision come from its representation when it has
            /// one.
            /// </summary>
            public VsItemState(Model3DInfo model3DInfo)
            {
                Reference = GetReferenceFromElement(model3DInfo.Item);

                Transform mTr = model3DInfo.transform;
                GlobalPosition = mTr.position;
                GlobalRotation = mTr.rotation;
                LossyScale = mTr.lossyScale;
                DeltaPosition = mTr.localPosition;
                DeltaRotation = mTr.localRotation;
                DeltaScale = mTr.localScale;
                // Without a representation, visibility is read from the renderer's enabled flag
                // and collision is recorded as off (0), never as the marker.
                if (model3DInfo.Representation)
                {
                    Visibility = (byte)(model3DInfo.Representation.IsVisible ? 1 : 0);
                    Collision = (byte)(model3DInfo.Representation.IsCollidable ? 1 : 0);
                }
                else
                {
                    Visibility = (byte)(model3DInfo.Renderer.enabled ? 1 : 0);
                    Collision = 0;
                }

                // The colour comes from the part itself. The group constructor below instead
                // leaves Color at the marker.
                Color = model3DInfo.GetCurrentColor();
            }

            /// <summary>
            /// A group snapshot keeps Color at DefaultColor, so applying it through
            /// ApplyDirectSubOperation never recolours the group or its parts. It does carry
            /// transforms, collision and visibility.
            /// </summary>
            public VsItemState(GroupModel3dInfo groupModel3DInfo)
            {
                Reference = GetReferenceFromElement(groupModel3DInfo.Group);

                Transform mTr = groupModel3DInfo.transform;
                GlobalPosition = mTr.position;
                GlobalRotation = mTr.rotation;
                LossyScale = mTr.lossyScale;
                DeltaPosition = mTr.localPosition;
                DeltaRotation = mTr.localRotation;
                DeltaScale = mTr.localScale;
                Collision = groupModel3DInfo.IsCollision() ? (byte)1 : (byte)0;
                Visibility = groupModel3DInfo.IsVisible() ? (byte)1 : (byte)0;
                Color = DefaultColor;
            }

            /**
             * IT IS POSSIBLE THAT THE VALUE CHANGE ON THE READ REQUEST BECAUSE
             * THE READER VALUE IS BOXED BECAUSE OF THE DYNAMIC REQUEST ORDER USE
             * THE BINARY SERIALIZER VALUE INSTEAD
             */
            public int ReadOrWrite(BinarySerializer.BinarySerializer serializer, string versionId, string format, bool bSkip, string version)
            {
                // Running total of the byte counts the serializer reports for each field it
                // handles. In SavedState.Read and writeBinarySpecificData this total is sometimes
                // discarded.
                int length = 0;
                // Each field is read or written in the same order for both directions; changing
                // this order or the set of fields for a version makes files of that version
                // unreadable.
                length += serializer.ReadOrWrite(ref Reference, bSkip);

                // Unity vectors and quaternions are copied into System.Numerics values because the
                // serializer takes those by ref. After each branch the copies are converted back
                // into the fields, so in the reading direction the read values end up on the
                // struct.
                System.Numerics.Vector3 globalPos = Script.Util.ExtendingVector3.ToSystem(GlobalPosition);
                System.Numerics.Quaternion globalRot = Script.Util.ExtendingQuaternion.ToSystem(GlobalRotation);
                System.Numerics.Vector3 lossyScale = Script.Util.ExtendingVector3.ToSystem(LossyScale);
                System.Numerics.Vector3 deltaPos = Script.Util.ExtendingVector3.ToSystem(DeltaPosition);
                System.Numerics.Quaternion deltaRot = ExtendingQuaternion.ToSystem(DeltaRotation);
                System.Numerics.Vector3 deltaScale = Script.Util.ExtendingVector3.ToSystem(DeltaScale);

                // The colour goes through the serializer's own Color type in the same way as the
                // vectors.
                BinarySerializer.Color color = ExtendingColor.ToSystem(Color);

                // Version 1.0 carries only global transforms, 2.0 to 2.4 add local transforms,
                // visibility and colour, and the current version adds collision; an unknown
                // version is treated like the current one.
                switch (version)
                {
                    case "1.0":
                        length += serializer.ReadOrWrite(ref globalPos, bSkip);
                        length += serializer.ReadOrWrite(ref globalRot, bSkip);
                        length += serializer.ReadOrWrite(ref lossyScale, bSkip);
                        GlobalPosition = Script.Util.ExtendingVector3.ToUnity(globalPos);
                        GlobalRotation = ExtendingQuaternion.ToUnity(globalRot);
                        LossyScale = Script.Util.ExtendingVector3.ToUnity(lossyScale);
                        // Local values are set to the "not set" markers so the apply step skips
                        // them for files that never stored them.
                        DeltaPosition = DefaultVector3;
                        DeltaRotation = DefaultQuaternion;
                        DeltaScale = DefaultVector3;
                        break;
                    case "2.0":
                    case "2.1":
                    case "2.2":
                    case "2.3":
                    case "2.4":
                        length += serializer.ReadOrWrite(ref globalPos, bSkip);
                        length += serializer.ReadOrWrite(ref globalRot, bSkip);
                        length += serializer.ReadOrWrite(ref lossyScale, bSkip);
                        length += serializer.ReadOrWrite(ref deltaPos, bSkip);
                        length += serializer.ReadOrWrite(ref deltaRot, bSkip);
                        length += serializer.ReadOrWrite(ref deltaScale, bSkip);
                        // Visibility is a byte and is passed by ref straight into the field, so
                        // unlike the vectors it needs no conversion back. Collision works the same
                        // way in the current-version branch.
                        length += serializer.ReadOrWrite(ref Visibility, bSkip);
                        length += serializer.ReadOrWrite(ref color, bSkip);
                        GlobalPosition = Script.Util.ExtendingVector3.ToUnity(globalPos);
                        GlobalRotation = ExtendingQuaternion.ToUnity(globalRot);
                        LossyScale = Script.Util.ExtendingVector3.ToUnity(lossyScale);
                        DeltaPosition = Script.Util.ExtendingVector3.ToUnity(deltaPos);
                        DeltaRotation = ExtendingQuaternion.ToUnity(deltaRot);
                        DeltaScale = Script.Util.ExtendingVector3.ToUnity(deltaScale);
                        Color = ExtendingColor.ToUnity(color);
                        // Versions before collision was stored get the "not set" marker so the
                        // apply step leaves colliders as they are.
                        Collision = DefaultByte;
                        break;
                    case CURRENT_VERSION:
                    default:
                        length += serializer.ReadOrWrite(ref globalPos, bSkip);
                        length += serializer.ReadOrWrite(ref globalRot, bSkip);
                        length += serializer.ReadOrWrite(ref lossyScale, bSkip);
                        length += serializer.ReadOrWrite(ref deltaPos, bSkip);
                        length += serializer.ReadOrWrite(ref deltaRot, bSkip);
                        length += serializer.ReadOrWrite(ref deltaScale, bSkip);
                        length += serializer.ReadOrWrite(ref Visibility, bSkip);
                        length += serializer.ReadOrWrite(ref color, bSkip);
                        length += serializer.ReadOrWrite(ref Collision, bSkip);
                        GlobalPosition = Script.Util.ExtendingVector3.ToUnity(globalPos);
                        GlobalRotation = ExtendingQuaternion.ToUnity(globalRot);
                        LossyScale = Script.Util.ExtendingVector3.ToUnity(lossyScale);
                        DeltaPosition = Script.Util.ExtendingVector3.ToUnity(deltaPos);
                        DeltaRotation = ExtendingQuaternion.ToUnity(deltaRot);
                        DeltaScale = Script.Util.ExtendingVector3.ToUnity(deltaScale);
                        Color = ExtendingColor.ToUnity(color);
                        break;
                }

                return length;
            }

            /// <summary>
            /// The global flag picks which set of values is checked: true checks the world values,
            /// false checks the local Delta values. The other set is not looked at.
            /// </summary>
            public bool IsPosDefaultValue(bool global = true)
            {
                return global
                    ? !Script.Util.ExtendingVector3.IsValid(GlobalPosition)
                    : !Script.Util.ExtendingVector3.IsValid(DeltaPosition);
            }

            public bool IsRotDefaultValue(bool global = true)
            {
                return global
                    ? !ExtendingQuaternion.IsValid(GlobalRotation)
                    : !ExtendingQuaternion.IsValid(DeltaRotation);
            }

            public bool IsScaleDefaultValue(bool global = true)
            {
                return global
                    ? !Script.Util.ExtendingVector3.IsValid(LossyScale)
                    : !Script.Util.ExtendingVector3.IsValid(DeltaScale);
            }

            /// <summary>
            /// Only the exact byte 2 is the marker. A value such as 3 therefore counts as set, and
            /// IsVisible reads it as hidden.
            /// </summary>
            public bool IsVisibleDefaultValue()
            {
                return Visibility == DefaultByte;
            }

            public bool IsVisible()
            {
                return Visibility == 1;
            }

            public bool IsCollisionDefaultValue()
            {
                return Collision == DefaultByte;
            }

            public bool IsCollision()
            {
                return Collision == 1;
            }

            /// <summary>
            /// All three channels must be negative; a colour with only one negative channel counts
            /// as set.
            /// </summary>
            public bool IsColorDefaultValue()
            {
                return Color.r < 0 && Color.g < 0 && Color.b < 0;
            }

            /// <summary>
            /// Alpha is checked on its own. A state with rgb at the marker but a real alpha makes
            /// ApplyDirectSubOperation change only the transparency.
            /// </summary>
            public bool IsTransparencyDefaultValue()
            {
                return Color.a < 0;
            }

            /// <summary>
            /// Only the reference decides this, so a state with a reference and all "not set"
            /// values is still not default.
            /// </summary>
            public bool IsDefault()
            {
                return Reference == null;
            }

            /// <summary>
            /// Local values are read relative to the given parent, not the current one. Setting
            /// transform.parent keeps the world pose. For example, a part at world (3,0,0) measured
            /// against a parent at the origin with identity rotation and unit scale gets
            /// DeltaPosition (3,0,0), whatever parent it currently sits under.
            /// </summary>
            public void SetLocalTransform(Transform transform, Transform parent)
            {
                Transform previousParent = transform.parent;
                int previousSiblingIndex = transform.GetSiblingIndex();

                // The transform is parented to the given parent only for the reading of local
                // values and then put back under its old parent at its old sibling index, so the
                // hierarchy looks untouched afterwards.
                transform.parent = parent;
                SetLocalTransform(transform);

                transform.parent = previousParent;
                transform.SetSiblingIndex(previousSiblingIndex);
            }

            /// <summary>
            /// Copies the local values as they are under the transform's current parent, with no
            /// reparenting.
            /// </summary>
            public void SetLocalTransform(Transform transform)
            {
                DeltaPosition = transform.localPosition;
                DeltaRotation = transform.localRotation;
                DeltaScale = transform.localScale;
            }

            /// <summary>
            /// World values. lossyScale is Unity's approximate world scale, which cannot be exact
            /// under rotated parents with non-uniform scale.
            /// </summary>
            public void SetGlobalTransform(Transform transform)
            {
                GlobalPosition = transform.position;
                GlobalRotation = transform.rotation;
                LossyScale = transform.lossyScale;
            }

            /// <summary>
            /// Unity's Vector3.Lerp and Quaternion.Lerp clamp the factor to the range 0 to 1, so a
            /// deltaTime above 1 gives exactly the latest transform values. Quaternion.Lerp also
            /// returns a normalised rotation.
            /// </summary>
            public static VsItemState InterpolateBetween(VsItemState previousItemState, VsItemState latestItemState,
                float deltaTime)
            {
                // Visibility, collision, colour and reference are taken from the latest state as
                // they are, since only transform values can be blended; deltaTime is used as the
                // blend factor, 0 giving the previous state and 1 the latest.
                return new VsItemState(true)
                {
                    Reference = latestItemState.Reference,
                    Visibility = latestItemState.Visibility,
                    Collision = latestItemState.Collision,
                    DeltaPosition = Vector3.Lerp(previousItemState.DeltaPosition,
                        latestItemState.DeltaPosition, deltaTime),
                    DeltaRotation = Quaternion.Lerp(previousItemState.DeltaRotation,
                        latestItemState.DeltaRotation, deltaTime),
                    DeltaScale = Vector3.Lerp(previousItemState.DeltaScale,
                        latestItemState.DeltaScale, deltaTime),
                    LossyScale = Vector3.Lerp(previousItemState.LossyScale,
                        latestItemState.LossyScale, deltaTime),
                    GlobalPosition = Vector3.Lerp(previousItemState.GlobalPosition,
                        latestItemState.GlobalPosition, deltaTime),
                    GlobalRotation = Quaternion.Lerp(previousItemState.GlobalRotation,
                        latestItemState.GlobalRotation, deltaTime),
                    Color = latestItemState.Color
                };
            }

            /// <summary>
            /// The comparison is field by field with exact equality, so a value that differs only
            /// by float rounding counts as a different state. GetHashCode is not overridden.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is VsItemState state)
                {
                    {
                        if (state.Visibility != Visibility)
                        {
                            return false;
                        }

                        if (state.Collision != Collision)
                        {
                            return false;
                        }

                        if (state.Color != Color)
                        {
                            return false;
                        }

                        // String == compares values in C#, so equal paths match even when they are
                        // different string instances. Two null references also match.
                        if (state.Reference != Reference)
                        {
                            return false;
                        }

                        if (state.DeltaPosition != DeltaPosition)
                        {
                            return false;
                        }

                        if (state.DeltaRotation != DeltaRotation)
                        {
                            return false;
                        }

                        if (state.DeltaScale != DeltaScale)
                        {
                            return false;
                        }

                        if (state.GlobalPosition != GlobalPosition)
                        {
                            return false;
                        }

                        if (state.GlobalRotation != GlobalRotation)
                        {
                            return false;
                        }

                        if (state.LossyScale != LossyScale)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A named snapshot of one element. For an item it holds a single (id, state) pair. For a
        /// group it holds one pair for each part and subgroup, gathered from both holders.
        /// LinkedElementId is the key the snapshot is filed under in the saved-state dictionary.
        /// </summary>
        [Serializable]
        public struct SavedState
        {
            //TYPE Byte
            public const byte TYPE = 2;

            /// <summary>
            /// GetLatestDefaultName looks for names that start with this prefix to find the next
            /// free number.
            /// </summary>
            public static readonly String DEFAULT_NAME_BASE = "State ";

            public string Name;
            /// <summary>
            /// Pairs of inner file id and state. The id equals the last segment of the state's
            /// Reference, which is how Read rebuilds it.
            /// </summary>
            public List<(int, VsItemState)> States;
            public int LinkedElementId;

            /// <summary>
            /// The states list is stored as given, not copied, so later changes to the caller's
            /// list also show up in this saved state. Elements that are neither items nor groups
            /// get -1 as their id.
            /// </summary>
            public SavedState(IVSBrowsingElement element, string name, List<(int, VsItemState)> states)
            {
                Name = name;
                LinkedElementId = element is RvDEItem item
                    ? item.InnerFileId
                    : (element is RvDEItemGroup itemGroup ? itemGroup.InnerFileId : -1);
                States = states;
            }

            /// <summary>
            /// Reading needs the count before it can size the list, while writing takes the count
            /// from the list. The two directions are therefore split into Read and Write, chosen
            /// from the serializer's concrete type.
            /// </summary>
            public int ReadOrWrite(BinarySerializer.BinarySerializer serializer, string versionId, string format, bool bSkip = false,
                string version = "")
            {
                int length = 0;
                // Version 1.0 has no saved states, so nothing is read or written and length stays
                // 0.
                if (version == "1.0")
                {
                    return length;
                }

                // Which way the data moves is chosen by the serializer type; any other serializer
                // reads and writes nothing.
                if (serializer is BinaryReaderFromJava reader)
                {
                    length += Read(reader, versionId, format, bSkip, version);
                }
                else if (serializer is RvBinaryWriterToJava writer)
                {
                    length += Write(writer, versionId, format, bSkip, version);
                }

                return length;
            }


            /// <summary>
            /// States is replaced by a new list sized to the stored count. LinkedElementId is not
            /// touched here; readBinarySpecificData sets it before calling.
            /// </summary>
            private int Read(BinarySerializer.BinarySerializer serializer, string versionId, string format, bool bSkip = false,
                string version = "")
            {
                int length = 0;

                // Names exist from 2.1; older saved states start with an empty name, and
                // UpgradeVersion later gives them default names.
                if (version.IsVersionSuperiorOrEqualTo("2.1"))
                {
                    length += serializer.ReadOrWrite(ref Name, bSkip);
                }
                else
                {
                    Name = "";
                }

                int statesCount = 0;
                // Only the count's length is counted here; the length of each item state is not
                // added to the total.
                length += serializer.ReadOrWrite(ref statesCount, bSkip);
                States = new List<(int, VsItemState)>(statesCount);
                for (int i = 0; i < statesCount; i++)
                {
                    var itemState = new VsItemState(true);
                    itemState.ReadOrWrite(serializer, versionId, format, bSkip, version);
                    // The key comes from the last id in the reference, so a reference that fails
                    // to parse gives int.MinValue or 0.
                    var tuple = (GetInnerIdFromReference(itemState.Reference), itemState);
                    States.Add(tuple);
                }

                return length;
            }

            /// <summary>
            /// The name is written only for 2.1 and later, matching the Read branch. The version
            /// passed in must therefore be the one the reader will later use.
            /// </summary>
            private int Write(BinarySerializer.BinarySerializer serializer, string versionId, string format, bool bSkip = false,
                string version = "")
            {
                int length = 0;

                if (version.IsVersionSuperiorOrEqualTo("2.1"))
                {
                    length += serializer.ReadOrWrite(ref Name, bSkip);
                }

                // Writing stops before the count when there are no states, so the stream for this
                // entry ends after the name and a reader will go out of step; saved states must
                // keep at least one item state.
                if (States.IsNullOrEmpty())
                {
                    Debug.LogError(
                        $"[VsItemState][SavedStates] The item states of a saved state should never be null or empty. Name is {Name}");
                    return length;
                }

                int statesCount = States.Count;
                length += serializer.ReadOrWrite(ref statesCount, bSkip);
                for (int i = 0; i < statesCount; i++)
                {
                    var tuple = States[i];
                    // Only the item states are written, not their integer keys. Read rebuilds each
                    // key from the state's reference through GetInnerIdFromReference.
                    tuple.Item2.ReadOrWrite(serializer, versionId, format, bSkip, version);
                }

                return length;
            }

            /// <summary>
            /// For example, index 3 gives "State 3".
            /// </summary>
            public static string GetDefaultName(int index)
            {
                return DEFAULT_NAME_BASE + index;
            }

            public int GetLength()
            {
                int statesLength = 0;
                if (!States.IsNullOrEmpty())
                {
                    for (int i = 0; i < States.Count; i++)
                    {
                        var tuple = States[i];
                        statesLength += tuple.Item2.GetSize();
                    }
                }

                // Name length plus 2, a 4-byte count, each item's size, then 2 + 4 more; with name
                // "State 1", one item of size 106: 7 + 2 + 4 + 106 + 6 = 125.
                return (Name.IsNullOrEmpty() ? 0 : Name.Length) + 2 + 4 +
                       (States.IsNullOrEmpty() ? 0 : statesLength) +
                       2 + 4;
            }
        }

        public const int CLASS_ID = 2001;
        /// <summary>
        /// Written as the first field of every save and matched in both read switches. Moving to a
        /// new version means listing the old value as its own case in VsItemState.ReadOrWrite and
        /// readBinarySpecificData. The value also decides whether the gravity byte is read.
        /// </summary>
        protected const string CURRENT_VERSION = "2.5";

        protected const string TYPE_IDENTIFIER = "ImportItem";
        
        /// <summary>
        /// Folder that LoadElement combines with ModelPath to find the model file. LoadElement sets
        /// it for Formation items, and for User items only when it is still null.
        /// </summary>
        public string DirectoryPath
        {
            get { return m_directoryPath; }
            set { m_directoryPath = value; }
        }
        
        #region Serialization

        /// <summary>
        /// Network behaviour spawned by CreateNetworkComponent. It carries states and saved states
        /// to other users, and it is null until that spawn and again after DestroyItems or
        /// DestroyRepresentations.
        /// </summary>
        private Model3dNetworkedBehaviour m_model3dNetworkedBehaviour;

        /// <summary>
        /// Reads from the spawned network object, so it needs CreateNetworkComponent to have run
        /// first.
        /// </summary>
        public bool IsControlledByUser => m_model3dSerializableObjectBehaviour.IsControlledByUser;

        public bool IsEditable
        {
            // Editing is allowed only for Formation items, so for any other type the getter always
            // returns false and the setter does nothing.
            get => m_itemDataType == VSItemDataType.Formation && m_isEditable;
            set
            {
                if (m_itemDataType != VSItemDataType.Formation)
                {
                    return;
                }

                m_isEditable = value;
            }
        }

        /// <summary>
        /// Like IsEditable, this property depends on the Formation type. SetFormationData and
        /// GetCurrentFormationData further down reach the same field for any type.
        /// </summary>
        public FormationData FormationData
        {
            get => m_itemDataType == VSItemDataType.Formation ? m_formationData : null;
            set
            {
                if (m_itemDataType != VSItemDataType.Formation)
                {
                    return;
                }

                m_formationData = value;
            }
        }

        /// <summary>
        /// The serializable side of the same spawned object. It tells whether this user owns the
        /// photon view, and it raises the message flag after each change that is sent.
        /// </summary>
        private Model3dSerializableObjectBehaviour m_model3dSerializableObjectBehaviour;
        /// <summary>
        /// Holds CreateNetworkComponent until that runs once. PrepareNetworkComponentCreation fills
        /// it and CreateNetworkComponent clears it, which limits the spawn to one per build.
        /// </summary>
        private UnityAction m_networkComponentCreationAction;
        private string m_directoryPath;
        /// <summary>
        /// The running group visibility coroutine. It is kept so the next SetGroupVisible call can
        /// stop it before starting another.
        /// </summary>
        private IEnumerator m_coroutine;
        private FormationData m_formationData;
        /// <summary>
        /// Version the item's data was read or created with. It decides whether
        /// ApplyOperationsAsEnumerator applies states in local space and whether UpgradeVersion
        /// runs.
        /// </summary>
        protected string m_version;

        #endregion

        #region Old Import Menu Variables

        /// <summary>
        /// If Asset Bundle => the Asset Bundle file path
        /// </summary>
        private string m_pathToModelItem = "";

        /// <summary>
        /// Path of the source file, relative to the project in two of the constructors.
        /// CreateCheckSum turns it back into an absolute path and hashes that file.
        /// </summary>
        private string m_pathToOriginItem = "";

        #endregion

        #region Library3d Management

        /// <summary>
        /// Changed through ToggleKeyplanVisibility, which also updates the item's layer for the
        /// current floor.
        /// </summary>
        public bool IsVisibleInKeyplan = true;

        #endregion

        #region Management Of All Operations Made (applies and saves)

        /// <summary>
        /// Latest applied state of each element, keyed by inner file id. This is what
        /// writeBinarySpecificData stores and what EndOfCreationEnumerator reapplies after a build.
        /// </summary>
        protected Dictionary<int, VsItemState> m_itemStatesDictionary = new Dictionary<int, VsItemState>();
        /// <summary>
        /// Named saved states, filed under the inner file id of the item or group they were taken
        /// from. Each list keeps its states in the order they were added.
        /// </summary>
        protected Dictionary<int, List<SavedState>> m_savedItemStatesDictionary = new Dictionary<int, List<SavedState>>();

        #endregion

        #region Management Of All Representation parts of the import item

        /// <summary>
        /// Filled by Create3DModelsForImportItem during the walk, which runs inside Task.Run, and
        /// passed by ref so the callee adds to this very queue. WalkAndCreateGo then copies it into
        /// the dictionary and empties it.
        /// </summary>
        public ConcurrentQueue<VSDisplayContext> m_loadingItemsDisplayContextsQueue = new ConcurrentQueue<VSDisplayContext>();
        /// <summary>
        /// Display contexts whose move between the visible and hidden holders is postponed.
        /// HandleQueueOfHierarchyChange adds each context only once.
        /// </summary>
        protected List<VSDisplayContext> m_listOfHierarchyChanges = new List<VSDisplayContext>();
        /// <summary>
        /// Maps each built part's displayable to its display context. Lookups by item try this
        /// first and fall back to a search over all values through Model3DManager.
        /// </summary>
        protected Dictionary<VSDisplayable, VSDisplayContext> m_itemsDisplayContextsDictionary = new Dictionary<VSDisplayable, VSDisplayContext>();
        /// <summary>
        /// One pair of visible and hidden holders for each group that has been built, starting with
        /// the main group. GetExistingGroupModelInfosFor searches it item by item.
        /// </summary>
        private List<(GroupModel3dInfo visible, GroupModel3dInfo hidden)> m_groupsGameObjects = new List<(GroupModel3dInfo visible, GroupModel3dInfo hidden)>();

        #endregion

        #region Segmentation

        /// <summary>
        /// Segmentation items tied to this import. AddNewSegmentationItem adds each one only once.
        /// </summary>
        private readonly List<VsDeSegmentationItem> m_segmentation3dItems = new List<VsDeSegmentationItem>();
        /// <summary>
        /// Read only through IsEditable, which also requires the Formation type. It starts as true.
        /// </summary>
        private bool m_isEditable = true;
        public string Sha256CheckSum => m_sha256CheckSum;

        #endregion

        #region New Importer Menu Variables

        protected VSItemDataType m_itemDataType;
        /// <summary>
        /// Passed to the model import call in LoadElement.
        /// </summary>
        protected bool m_keepOpen;
        protected VSDisplayContext m_mainDisplayContext;
        protected RvDEItemGroup m_itemGroupLinked;
        /// <summary>
        /// Stored as a byte and cast to PossibleStates by the AppState getter.
        /// </summary>
        protected byte m_appState;
        /// <summary>
        /// Set from the app state byte on read and by SetAppState, but not by UpdateAppState. It
        /// therefore keeps the state the item was first placed in.
        /// </summary>
        protected byte m_originLocationState;
        private string m_uuid;
        /// <summary>
        /// Hash of the origin file. CreateCheckSum fills it off the main thread, and it stays empty
        /// until then.
        /// </summary>
        private string m_sha256CheckSum = "";
        /// <summary>
        /// Root of the visible part tree. For asset bundles it is set by SetRootForAssetBundle, and
        /// the visibility switch can swap it with the hidden root or set it to null.
        /// </summary>
        protected GameObject m_mainHolderVisible;
        protected GameObject m_mainHolderHidden;
        /// <summary>
        /// Kept so CancelImportFormation can stop the end-of-creation work before it marks the item
        /// Ended.
        /// </summary>
        protected IEnumerator m_endOfCreationCoroutine;

        public VSItemDataType ItemDataType
        {
            get => m_itemDataType;
            set => m_itemDataType = value;
        }

        public VSDisplayContext MainDisplayContext => m_mainDisplayContext;

        public RvDEItemGroup ItemGroupLinked => m_itemGroupLinked;

        public string ModelPath
        {
            get
            {
                // User and Formation paths are kept as given; every other type is stored relative
                // to the internal objects folder and is made absolute here.
                return m_itemDataType is not (VSItemDataType.User or VSItemDataType.Formation)
                    ? FileUtil.GetAbsolutePath(m_pathToModelItem,
                        GlobalManager.Instance.SessionManager.GetInternalObjectsFolderPath())
                    : m_pathToModelItem;
            }
            set => m_pathToModelItem = value;
        }

        public string OriginPath => m_pathToOriginItem;

        /// <summary> The model file on disk: the model path, in the item's folder when it has one. </summary>
        public string FilePath => m_directoryPath == null ? ModelPath : Path.Combine(m_directoryPath, ModelPath);

        /// <summary>
        /// Resource pack entry for this item. The constructors and FillGameObjectFor fall back to
        /// the session's default entry when none is given.
        /// </summary>
        private VsResourcesFile m_resourcesFile;

        public void SetResFile(VsResourcesFile res)
        {
            m_resourcesFile = res;
        }
        public VsResourcesFile GetResFile()
        {
            return m_resourcesFile;
        }

        /// <summary>
        /// The setter stores the byte for every type, including the types whose getter ignores it.
        /// </summary>
        public PossibleStates AppState
        {
            get
            {
                // Project and level design items always report point-cloud mode, whatever byte was
                // stored.
                return m_itemDataType is VSItemDataType.Project or VSItemDataType.LevelDesign
                    or VSItemDataType.LevelDesignAssetBundle
                    ? PossibleStates.POINT_CLOUD_MODE
                    : (PossibleStates)m_appState;
            }
            set => m_appState = (byte)value;
        }

        /// <summary>
        /// Uses the same override as AppState for project and level design items.
        /// </summary>
        public PossibleStates OriginLocationState
        {
            get
            {
                return m_itemDataType is VSItemDataType.Project or VSItemDataType.LevelDesign
                    or VSItemDataType.LevelDesignAssetBundle
                    ? PossibleStates.POINT_CLOUD_MODE
                    : (PossibleStates)m_originLocationState;
            }
        }

        /// <summary>
        /// Returns a new list on each call, in the dictionary's enumeration order.
        /// </summary>
        public List<VSDisplayContext> ItemsDisplayContextsAsList => m_itemsDisplayContextsDictionary.Values.ToList();

        /// <summary>
        /// WalkAndCreateGo passes this as the parent of the walk, so new parts start under the
        /// holder that matches the main context's visibility.
        /// </summary>
        public GameObject Holder
        {
            get
            {
                if (!m_mainDisplayContext)
                {
                    return null;
                }

                // When the main context is hidden its parts live under the hidden holder, so that
                // holder is returned.
                return !m_mainDisplayContext.IsVisible ? m_mainHolderHidden : m_mainHolderVisible;
            }
        }

        protected float GoCreationPercentage
        {
            // Progress of game object creation in percent; without a linked group the divisor is
            // 1, so with 3 processed parts this gives 300.
            get =>
                100 * m_currentNbOfProcessedItem /
                (m_itemGroupLinked != null ? m_maxNbOfItems : 1f);
        }

        #endregion

        #region Management Of Loading of model + creation of gameObjects (used to only have direct loading, now we use queue to create all + life cycle management)

        protected LiveState m_liveState = LiveState.Default;

        public LiveState CurrentLiveState
        {
            get => m_liveState;
        }

        public InteractionLevel CurrentInteractionLevel
        {
            get => m_interactionLevel;
            set
            {
                m_interactionLevel = value;
                // Changing the level is saved straight away, so it also runs for items that are
                // not User or editable Formation types, where the save is skipped.
                SaveUpdatedImportItem(true);
            }
        }

        /// <summary>
        /// Set once in CreateGameObjectFor to the GroupModel3dInfo pair of the main holders. The
        /// same pair is the first entry of m_groupsGameObjects.
        /// </summary>
        public (GroupModel3dInfo, GroupModel3dInfo) MainGroupModelInfos { get; private set; }

        /// <summary>
        /// Task returned by the model import. The cancel and failure paths wait for it before they
        /// clean up.
        /// </summary>
        private Task m_loadingTask;
        private Task m_creatingTask;
        /// <summary>
        /// Shared by loading and creation. FillGameObjectFor replaces it and DestroyRepresentations
        /// renews it, so a cancel reaches only the phase that is running.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;
        private InteractionLevel m_interactionLevel;

        /// <summary>
        /// used to destroy segmentation + remove from in memory list of ImportItem
        /// </summary>
        public UnityAction OnImportCancelled;

        /// <summary>
        /// Invoked on the main thread by SetGroup once the parsed group is linked. The import
        /// constructor and the time logger both subscribe to it.
        /// </summary>
        public UnityAction OnEndLoading;
        public UnityAction OnNewImportEndOfCreating;
        /// <summary>
        /// Invoked on the main thread after the walk has moved all contexts into the dictionary.
        /// </summary>
        public UnityAction OnEndCreatingDisplayCtx;
        /// <summary>
        /// Invoked at the end of EndOfCreationEnumerator, after the state has turned Ended.
        /// UpgradeVersion subscribes to it when it has to wait for the built parts.
        /// </summary>
        public UnityAction OnEndFullyCreating;
        /// <summary>
        /// Raised from several failure points, some of them off the main thread through
        /// EnqueueMainThreadAction. Every constructor subscribes FailedLoading to it.
        /// </summary>
        public UnityAction OnFailedLoading;
        /// <summary>
        /// Invoked by DestroyItems after the holders and the network object have been destroyed.
        /// </summary>
        public UnityAction OnCleared;

        /// <summary>
        /// Number of parts linked so far. The end-of-creation step starts when it reaches
        /// m_maxNbOfItems, and it is reset to zero when that step finishes and in
        /// DestroyRepresentations.
        /// </summary>
        protected int m_currentNbOfProcessedItem;
        /// <summary>
        /// Expected number of parts, taken from the group's transient data in SetGroup and again in
        /// FillGameObjectFor.
        /// </summary>
        protected int m_maxNbOfItems;
        /// <summary>
        /// Loader progress scaled from 0–1 to 0–100 by the Progress callback in LoadElement.
        /// </summary>
        protected float m_parsingPercentage;

        public float GetLoadingPercentage()
        {
            if (m_liveState == LiveState.Ended)
            {
                return 100;
            }

            // Parsing weighs 90% and creation 10%; with parsing at 100 and creation at 50 this
            // gives 95.
            return m_parsingPercentage * 0.9f + GoCreationPercentage * 0.1f;
        }

        #endregion

        /// <summary>
        /// Show and hide runs are kept in separate fields so ChangeLevelDesignObjectsVisibility can
        /// stop both before starting the next one.
        /// </summary>
        IEnumerator m_showLevelDesignVisibilityCoroutine, m_hideLevelDesignVisibilityCoroutine;

        #region Level Design Asset Bundles Specific

        public UnityAction OnFormationElementModelUnload;

        IEnumerator m_showLevelDesignAssetBundleVisibilityCoroutine,
            m_hideLevelDesignAssetBundleVisibilityCoroutine;

        /// <summary>
        /// World bounds of every part's renderer at the moment it was linked. They size the level
        /// design trigger boxes and offset CalculateNewPosAndRotInFrontOfUser, and are reset to
        /// default when the representations are destroyed.
        /// </summary>
        protected Bounds m_initialItemBounds;

        #endregion

        #region Library3d

        private Library3dModelVignette m_library3dVignette;

        #endregion

        #region SmartMovement

        /// <summary>
        /// Set together with gravity in ApplyGravity. While it is true, highlights go to the whole
        /// model.
        /// </summary>
        public bool IsCompacted = false;

        #endregion

        public VsImportItem()
        {
            // Every constructor subscribes FailedLoading so that any failure raised through
            // OnFailedLoading sets the failed state and hides the holders.
            OnFailedLoading += FailedLoading;
        }

        public Library3dModelVignette GetVignette()
        {
            return m_library3dVignette;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by callers are written with the
        /// item.
        /// </summary>
        public Dictionary<int, VsItemState> GetItemStateDictionary()
        {
            return m_itemStatesDictionary;
        }

        public Dictionary<int, List<SavedState>> GetSaveItemDictionary()
        {
            return m_savedItemStatesDictionary;
        }

        /// <summary>
        /// Replaces the dictionary outright; the old one is no longer referenced by this item.
        /// </summary>
        public void SetItemStateDictionary(Dictionary<int, VsItemState> dic)
        {
            m_itemStatesDictionary = dic;
        }

        public void SetSaveItemDictionary(Dictionary<int, List<SavedState>> dic)
        {
            m_savedItemStatesDictionary = dic;
        }

        /// <summary>
        /// Import Menu Creation
        /// </summary>
        /// <param name="pathToModelItem"></param>
        /// <param name="pathToOriginItem"></param>
        /// <param name="linkedGroup"></param>
        public VsImportItem(string pathToModelItem, string pathToOriginItem, RvDEItemGroup linkedGroup,
            VSItemDataType itemDataType = VSItemDataType.User, VsResourcesFile resourcesFile = null)
        {
            // The group is known from the start here, so this constructor sets the name and uuid
            // at once and finishes initialisation without waiting for a load.
            if(resourcesFile == null)
            {
                m_resourcesFile = GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes();

            }
            else
            {
                m_resourcesFile = resourcesFile;
            }

            OnFailedLoading += FailedLoading;
            // The model path is stored relative to the internal objects folder so the session can
            // be moved.
            m_pathToModelItem = FileUtil.GetRelativePath(GlobalManager.Instance.SessionManager.GetInternalObjectsFolderPath(), pathToModelItem);
            // Kept relative to the project; CreateCheckSum turns it back into an absolute path
            // when hashing.
            m_pathToOriginItem = GlobalManager.Instance.GetRelativePathToProject(pathToOriginItem);

            m_itemGroupLinked = linkedGroup;
            // The name is read from linkedGroup, so this constructor requires a non-null group.
            Name = linkedGroup.Name;
            CreateUuid();
            m_itemDataType = itemDataType;
            m_version = CURRENT_VERSION;
            // The item is added to the session without saving, then the checksum is computed and
            // the item is reported as changed.
            StartInitialize(false);
            EndInitialize();
        }

        /// <summary>
        /// Import Menu Import
        /// </summary>
        /// <param name="pathToModelItem"></param>
        /// <param name="pathToOriginItem"></param>
        public VsImportItem(string pathToModelItem, string pathToOriginItem,
            VSItemDataType vsItemDataType = VSItemDataType.User, bool addToModelDB = true, bool keepOpen = true, VsResourcesFile resourcesFile = null)
        {
            // Unlike the constructor above, this one stores the model path exactly as given, with
            // no conversion to a relative path.
            OnFailedLoading += FailedLoading;
            m_pathToModelItem = pathToModelItem;
            m_pathToOriginItem = GlobalManager.Instance.GetRelativePathToProject(pathToOriginItem);
            m_keepOpen = keepOpen;
            m_itemDataType = vsItemDataType;
            m_version = CURRENT_VERSION;
            if(resourcesFile == null)
            {
                VsResourcesFile defaultResourcesFile = GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes();
                // The resources file is told about the new item before it is added to the session.
                defaultResourcesFile.OnNewImportItemRead(this, overrideCreation: false, reset: false);

                m_resourcesFile = defaultResourcesFile;
            }
            else
            {
                resourcesFile.OnNewImportItemRead(this, overrideCreation: false, reset: false);
                m_resourcesFile = resourcesFile;
            }


            // With addToModelDB false, this constructor never adds the item to the session or
            // updates it there, neither now nor when loading ends.
            if (addToModelDB)
            {
                StartInitialize();
            }

            // Name, uuid and the final session update wait until loading ends, because the linked
            // group holding the name exists only from then on.
            OnEndLoading += () =>
            {
                Name = m_itemGroupLinked?.Name;
                CreateUuid();
                if (addToModelDB)
                {
                    EndInitialize();
                }
            };
        }

        /// <summary>
        /// Sets both the origin state and the current state, while UpdateAppState below changes
        /// only the current one.
        /// </summary>
        public void SetAppState(PossibleStates state, bool needToUpdate = true)
        {
            m_originLocationState = (byte)state;
            UpdateAppState(state, needToUpdate);
        }

        public string GetUuid()
        {
            return m_uuid;
        }

        public void SetUuid(string uuid)
        {
            m_uuid = uuid;
        }

        /// <summary>
        /// The byte is stored for every type, but the save only happens for the types
        /// SaveUpdatedImportItem accepts.
        /// </summary>
        public void UpdateAppState(PossibleStates state, bool needToUpdate = true)
        {
            m_appState = (byte)state;
            if (needToUpdate)
            {
                SaveUpdatedImportItem(true);
            }
        }

        public VsImportItem(string originPath, VSItemDataType itemDataType = VSItemDataType.User)
        {
            // Here the origin path is stored as given, not made relative to the project as in the
            // other constructors. No model path, group or resources file is set.
            OnFailedLoading += FailedLoading;
            m_pathToOriginItem = originPath;

            CreateUuid();
            m_itemDataType = itemDataType;
            // This constructor builds nothing, so the item starts in the ended state and counts as
            // created.
            m_liveState = LiveState.Ended;
            GlobalManager.Instance.Library3dManager.RefreshTablette();
        }

        /// <summary>
        /// This is async void, so the constructor that calls it returns before the hash is computed
        /// and cannot wait for it. Until the hash is done, Sha256CheckSum reads as empty.
        /// </summary>
        protected async void EndInitialize()
        {
            // Get pour éviter les NullReferenceException
            SessionManager currentSessionManager = GlobalManager.Instance?.SessionManager;

            // The SHA-256 of the origin file is computed off the main thread; the session is told
            // of the change only after it is done.
            await Task.Run(CreateCheckSum);
            currentSessionManager?.OnEditableUpdateVsImport(this, SessionManager.ActionType.CHANGE);
        }

        /// <summary>
        /// Registers the item with the session as an ADD. saveChanges is passed through, so the
        /// first constructor adds the item without saving.
        /// </summary>
        protected void StartInitialize(bool saveChanges = true)
        {
            // Get pour éviter les NullReferenceException
            SessionManager currentSessionManager = GlobalManager.Instance?.SessionManager;
            currentSessionManager?.OnEditableUpdateVsImport(this, SessionManager.ActionType.ADD,
                saveChanges);
        }

        /// <summary>
        /// Runs inside Task.Run from EndInitialize. It therefore only deals with paths and the
        /// file, not with Unity objects.
        /// </summary>
        protected void CreateCheckSum()
        {
            string absPath = GlobalManager.Instance.GetAbsolutePathFromProject(m_pathToOriginItem);
            m_sha256CheckSum = FileUtil.CreateSha256Checksum(absPath);
        }

        private void CreateUuid()
        {
            // An existing uuid is kept; CreateNewUuid is the way to replace one.
            if (m_uuid.IsNullOrEmpty())
            {
                m_uuid = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Always replaces the uuid, unlike CreateUuid. The network object made by the next
        /// CreateNetworkComponent is named with the new value.
        /// </summary>
        public void CreateNewUuid()
        {
            m_uuid = Guid.NewGuid().ToString();
        }

        public override int getClassId()
        {
            return CLASS_ID;
        }

        public override String type()
        {
            return TYPE_IDENTIFIER;
        }

        /// <summary>
        /// Both outcomes are queued on the main thread, so OnEndLoading and OnFailedLoading run
        /// there whichever thread calls this.
        /// </summary>
        public void SetGroup(RvDEItemGroup group)
        {
            // A group can be linked only once; linking a second time throws.
            if (m_itemGroupLinked != null)
                throw new NotImplementedException();

            m_itemGroupLinked = group;
            // The expected part count is later the target that m_currentNbOfProcessedItem must
            // reach before creation ends.
            m_maxNbOfItems = m_itemGroupLinked.relatedTransiantData().NbItems;

            // The flat list must match the expected item count; if it does not, loading fails on
            // the main thread instead of ending.
            if (m_itemGroupLinked.getItemFlatList().IsNullOrEmpty() ||
                m_maxNbOfItems != m_itemGroupLinked.getItemFlatList().Count)
            {
                GlobalManager.Instance.Manager3D.EnqueueMainThreadAction(() =>
                {
                    Debug.LogError("[VsImportItem] Failed : Max Nb of Items diff m_itemGroupLinkedItemFlatList");
                    OnFailedLoading?.Invoke();
                });
                return;
            }

            GlobalManager.Instance.Manager3D.EnqueueMainThreadAction(() =>
            {
                OnEndLoading?.Invoke();
            });
        }

        /// <summary>
        /// Always writes the current layout, whatever version the item was read with, so saving an
        /// item converts its data to CURRENT_VERSION.
        /// </summary>
        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            int length = 0;

            // The version string is written first so the reader can pick its branch before it
            // reads anything else; everything after it must keep the same order as
            // readBinarySpecificData.
            length += w.Write(CURRENT_VERSION);
            length += w.Write(Name);
            length += w.Write(m_uuid);
            length += w.Write(m_pathToOriginItem);
            length += w.Write(m_pathToModelItem);
            length += w.Write(m_sha256CheckSum);
            // Enum values are written as single bytes, so each enum must stay within 0–255.
            length += w.Write((byte)m_itemDataType);
            length += w.Write(m_appState);
            length += w.Write((byte)m_interactionLevel);
            length += w.Write((byte)(m_useGravity ? 1 : 0));

            // Dictionary keys are not written. On read, each key is rebuilt from the state's
            // reference as the last id in the path.
            length += w.Write(m_itemStatesDictionary.Count);

            foreach (VsItemState itemState in m_itemStatesDictionary.Values)
            {
                length += itemState.ReadOrWrite(w, versionId, format, false, CURRENT_VERSION);
            }

            // Each saved-state block is written as the element id, then the list count, then the
            // saved states themselves.
            length += w.Write(m_savedItemStatesDictionary.Count);

            foreach (KeyValuePair<int, List<SavedState>> keyValuePair in m_savedItemStatesDictionary)
            {
                length += w.Write(keyValuePair.Key);
                length += w.Write(keyValuePair.Value.Count);
                foreach (SavedState savedState in keyValuePair.Value)
                {
                    // The value returned by the saved state is not added to length, so the total
                    // returned here leaves out the saved-state bytes.
                    savedState.ReadOrWrite(w, versionId, format, false, CURRENT_VERSION);
                }
            }

            return length;
        }

        /// <summary>
        /// Sets m_version from the stream, which later lets ApplyOperationsAsEnumerator decide
        /// whether UpgradeVersion has to run.
        /// </summary>
        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format,
            bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            model3dLoaderAnalyzer?.StartCounting(Analyzable.VsImportItemSpecificDateTime);

            // Fields are read in exactly the order writeBinarySpecificData writes them; the uuid
            // is present only from 2.2 and the interaction level only from 2.4, so reordering or
            // adding a field breaks every older file.
            m_version = dis.ReadString();
            Name = dis.ReadString();
            if (FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.2"))
            {
                m_uuid = dis.ReadString();
            }

            m_pathToOriginItem = dis.ReadString();
            m_pathToModelItem = dis.ReadString();
            m_sha256CheckSum = dis.ReadString();
            m_itemDataType = (VSItemDataType)dis.ReadByte();
            m_appState = dis.ReadByte();
            // The origin location state is not stored on its own, so it starts equal to the app
            // state read here.
            m_originLocationState = m_appState;

            if(FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.4"))
            {
                m_interactionLevel = (InteractionLevel)dis.ReadByte();
            }
            // The gravity byte is read only when the file version is at least the current one; an
            // older file leaves gravity off, so this read has to stay after the interaction-level
            // byte to match the write order.
            m_useGravity = FileVersionning.IsVersionSuperiorOrEqualTo(m_version, CURRENT_VERSION) ? dis.ReadByte() == 1 : false;

            // Any version string not listed falls to the default branch and reads no item states
            // or saved states, so each new version must be added here as well as in
            // VsItemState.ReadOrWrite.
            switch (m_version)
            {
                case "1.0":
                    int state1Count = dis.ReadInt32();
                    for (int i = 0; i < state1Count; i++)
                    {
                        var itemState = new VsItemState(true);
                        itemState.ReadOrWrite(dis, versionId, format, bSkip, m_version);
                        // Version 1.0 files carried no colour, visibility or collision, so those
                        // are forced to the "not set" markers to keep them from being applied.
                        itemState.Color = VsItemState.DefaultColor;
                        itemState.Visibility = VsItemState.DefaultByte;
                        itemState.Collision = VsItemState.DefaultByte;
                        int id = GetInnerIdFromReference(itemState.Reference);
                        // Add throws if two states resolve to the same last id, which happens when
                        // references fail to parse or two parts share an inner file id.
                        m_itemStatesDictionary.Add(id, itemState);
                    }

                    break;
                case "2.0":
                case "2.1":
                case "2.2":
                case "2.3":
                case "2.4":
                case CURRENT_VERSION:
                    int state2Count = dis.ReadInt32();
                    for (int i = 0; i < state2Count; i++)
                    {
                        var itemState = new VsItemState(true);
                        itemState.ReadOrWrite(dis, versionId, format, bSkip, m_version);
                        // Unlike the 1.0 branch, the colour, visibility and collision read here
                        // are kept.
                        int id = GetInnerIdFromReference(itemState.Reference);
                        m_itemStatesDictionary.Add(id, itemState);
                    }

                    // Saved states exist only from 2.0 on. Each block holds an element id, a list
                    // count and that many saved states.
                    int savedCount = dis.ReadInt32();
                    for (int i = 0; i < savedCount; i++)
                    {
                        int innerFileId = dis.ReadInt32();
                        int statesCount = dis.ReadInt32();
                        var states = new List<SavedState>(statesCount);

                        for (int j = 0; j < statesCount; j++)
                        {
                            // LinkedElementId is not stored in the stream, so it is taken from the
                            // key read just above.
                            SavedState state = new SavedState { LinkedElementId = innerFileId };
                            state.ReadOrWrite(dis, versionId, format, bSkip, m_version);
                            states.Add(state);
                        }

                        // Indexing instead of Add lets a later block with the same inner file id
                        // replace an earlier one rather than throw.
                        m_savedItemStatesDictionary[innerFileId] = states;
                    }

                    break;
                default:
                    break;
            }

            model3dLoaderAnalyzer?.EndCounting(Analyzable.VsImportItemSpecificDateTime);
        }

        /// <summary>
        /// Each block checks the version as it was read, so 1.0 data goes through every step in
        /// order while 2.3 data goes only through the 2.4 step. m_version changes only at the very
        /// end, after all steps have run.
        /// </summary>
        protected void UpgradeVersion()
        {
            Dictionary<int, VsItemState> tmpDic = new Dictionary<int, VsItemState>();

            if (!FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.0"))
            {
                // Converting 1.x states needs the built game objects, so the upgrade is postponed
                // until creation has fully ended.
                if (!IsModelCreated())
                {
                    OnEndFullyCreating += UpgradeVersion;
                    return;
                }

                foreach (KeyValuePair<int, VsItemState> keyValuePair in m_itemStatesDictionary)
                {
                    // A reference of "0" is the main group; its global values are copied into the
                    // local ones, since the main holders are not nested.
                    if (keyValuePair.Value.Reference != "0")
                    {
                        FindElementBasedOnReference(keyValuePair.Value.Reference, out IVSBrowsingElement element);

                        if (element != null)
                        {
                            if (element is RvDEItemGroup itemGroup)
                            {
                                Debug.LogError($"[VsImportItem] Groups not yet implemented");
                            }
                            else
                            {
                                RvDEItem item = (RvDEItem)element;
                                GameObject curGo = GetGameObjectForItem(item);
                                if (!curGo)
                                {
                                    Debug.LogError(
                                        $"[VsImportItem] Couldn't find a gameObject for item {element.Name}");
                                    continue;
                                }

                                Model3DInfo model3DInfo = curGo.GetComponent<Model3DInfo>();
                                if (!model3DInfo)
                                {
                                    Debug.LogError(
                                        $"[VsImportItem] When upgrading from {m_version} to 2.5 : failed to get model3dInfo");
                                    continue;
                                }

                                // Items in 1.x files are replaced by a snapshot of their current
                                // state, so values stored only in the old file are dropped.
                                tmpDic[keyValuePair.Key] = model3DInfo.GetSnapshotState();
                            }
                        }
                    }
                    else
                    {
                        VsItemState state = keyValuePair.Value;
                        state.DeltaPosition = state.GlobalPosition;
                        state.DeltaRotation = state.GlobalRotation;
                        state.DeltaScale = state.LossyScale;
                        tmpDic[keyValuePair.Key] = state;
                    }
                }

                // Groups and items that could not be resolved are not copied, so they are lost
                // from the state dictionary.
                m_itemStatesDictionary = tmpDic;
            }

            if (!FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.1"))
            {
                Dictionary<int, List<SavedState>> tmpStatesDic = new Dictionary<int, List<SavedState>>();

                foreach (KeyValuePair<int, List<SavedState>> keyValuePair in m_savedItemStatesDictionary)
                {
                    var states = keyValuePair.Value;
                    int statesCount = states.Count;
                    for (int i = 0; i < statesCount; i++)
                    {
                        var state = states[i];
                        // Saved states read from files before 2.1 have no name, so they get "State
                        // 0", "State 1" and so on, by position.
                        state.Name = SavedState.GetDefaultName(i);
                        states[i] = state;
                    }

                    tmpStatesDic.Add(keyValuePair.Key, states);
                }

                m_savedItemStatesDictionary = tmpStatesDic;
            }

            // Data older than 2.2 had no uuid in the stream, so one is made now unless one is
            // already set.
            if (!FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.2"))
            {
                CreateUuid();
            }

            if (!FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.3"))
            {
                tmpDic = new Dictionary<int, VsItemState>();
                Dictionary<int, List<SavedState>> tmpStatesDic;

                foreach (KeyValuePair<int, VsItemState> keyValuePair in m_itemStatesDictionary)
                {
                    var localState = keyValuePair.Value;
                    var localColor = localState.Color;
                    // Before 2.3 a colour of all zeros meant "not set"; it is turned into the
                    // negative marker so real black stays possible later.
                    if (localColor is { a: 0f, r: 0f, g: 0f, b: 0f })
                    {
                        var state = localState;
                        state.Color = VsItemState.DefaultColor;
                        tmpDic.Add(keyValuePair.Key, state);
                    }
                    else
                    {
                        tmpDic.Add(keyValuePair.Key, localState);
                    }
                }

                tmpStatesDic = new Dictionary<int, List<SavedState>>();

                foreach (KeyValuePair<int, List<SavedState>> keyValuePair in m_savedItemStatesDictionary)
                {
                    var states = keyValuePair.Value;
                    int statesCount = states.Count;
                    for (int i = 0; i < statesCount; i++)
                    {
                        var state = states[i];
                        for (int j = 0; j < state.States.Count; j++)
                        {
                            var itemState = state.States[j].Item2;
                            var color = itemState.Color;
                            if (color is { a: 0f, r: 0f, g: 0f, b: 0f })
                            {
                                itemState.Color = VsItemState.DefaultColor;
                                // Tuples in the list are values, so the changed tuple has to be
                                // written back by index.
                                state.States[j] = (state.States[j].Item1, itemState);
                            }
                        }

                        states[i] = state;
                    }


                    tmpStatesDic.Add(keyValuePair.Key, states);
                }

                m_itemStatesDictionary = tmpDic;
                m_savedItemStatesDictionary = tmpStatesDic;
            }

            // Data older than 2.4 had no interaction level byte, so the level is reset to Default.
            if (!FileVersionning.IsVersionSuperiorOrEqualTo(m_version, "2.4"))
            {
                m_interactionLevel = InteractionLevel.Default;
            }

            // Once every step has run the item is marked current and saved, so the upgrade runs
            // only once per file.
            m_version = CURRENT_VERSION;
            SaveUpdatedImportItem(true);
        }

        /// <summary>
        /// Only Ended counts as created, so a Failed item is neither created nor loading.
        /// </summary>
        public bool IsModelCreated()
        {
            return m_liveState == LiveState.Ended;
        }

        public bool IsModelLoading()
        {
            return m_liveState == LiveState.Loading;
        }

        public bool IsModelCreating()
        {
            return m_liveState == LiveState.Creating;
        }

        public bool IsModelFailed()
        {
            return m_liveState == LiveState.Failed;
        }

        /// <summary>
        /// An element counts as loaded once its parsed group is linked, which happens in SetGroup
        /// or in the first constructor. The display type is not checked.
        /// </summary>
        public override bool IsLoaded(VSDisplayContext.DisplayType displayType)
        {
            return m_itemGroupLinked != null;
        }

        /// <summary>
        /// Finds the model file by type. Formation models sit in the resources file's internal
        /// objects folder, other non-User types use ModelPath directly, and User models sit under
        /// DirectoryPath, which defaults to the session's internal objects folder.
        /// </summary>
        public override bool LoadElement(VSDisplayContext.DisplayType displayType)
        {
            // Any state other than default means loading was already started or done, so true is
            // returned without loading again.
            if (m_liveState != LiveState.Default)
            {
                return true;
            }

            // The network component is prepared here and spawned on the main thread;
            // CreateGameObjectFor triggers it again, but the action is cleared after the first run
            // so only one is spawned.
            PrepareNetworkComponentCreation();

            GlobalManager.Instance.Manager3D.EnqueueMainThreadAction(AddLoadingAndCreatingTimeLogger);

            GlobalManager.Instance.Manager3D.EnqueueMainThreadAction(ActivateNetworkComponentCreation);

            FileInfo fileInfo = null;

            if (m_itemDataType == VSItemDataType.Formation)
            {
                DirectoryPath =
                    Path.Combine(m_resourcesFile.GetDirectory().FullName,
                    m_resourcesFile.GetDataTypeLocalPath(VsResourcesFile.DataType.InternalObjects));
                fileInfo = new FileInfo(Path.Combine(DirectoryPath, ModelPath));
            }
            else if (m_itemDataType != VSItemDataType.User)
            {
                fileInfo = new FileInfo(ModelPath);
            }
            else
            {
                if (DirectoryPath == null)
                {
                    // cas où on réfère direct à l'ImportItem et non via un wrapper (VSWrapImportedFormation)
                    SessionManager sessionManager = GlobalManager.Instance.SessionManager;
                    DirectoryPath =
                        Path.Combine(sessionManager.GetCurrentDE().FullName,
                            sessionManager.GetInternalObjectsFolderPath());
                }

                fileInfo = new FileInfo(Path.Combine(DirectoryPath, ModelPath));
            }

            // A missing model file returns false and leaves the state as default, so a later call
            // can try again.
            if (!fileInfo.Exists)
            {
                return false;
            }

            // An unsupported format leaves the state as default, so false is returned.
            if (GlobalManager.Instance.Library3dManager.IsSupportedModelFormat(fileInfo))
            {
                var progress = new Progress<(string, float)>((pair) =>
                {
                    // The loader reports progress from 0 to 1, so a report of 0.42 is stored as
                    // 42.
                    m_parsingPercentage = pair.Item2 * 100;
                });
                m_cancellationTokenSource = new CancellationTokenSource();
                var ctoken = m_cancellationTokenSource.Token;
                m_loadingTask = GlobalManager.Instance.Manager3D?.Import3dModelsForVsItemImport(
                    new ValueTuple<string, VsImportItem>( fileInfo.FullName, this), m_itemDataType, progress, m_keepOpen, ctoken,
                    GlobalManager.Instance.Manager3D.Model3dLoaderAnalyzer, m_fileTags);
                m_liveState = LiveState.Loading;
            }

            return m_liveState == LiveState.Loading;
        }

        /// <summary>
        /// Makes the two main holders: the visible one under the world parent for its type, and a
        /// hidden twin under the matching hidden parent, both at the group's bounds centre. The
        /// walk later places the parts under them.
        /// </summary>
        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            // The holders are placed at the centre of the group's bounding box; an invalid centre
            // fails the whole import.
            Vector3 originPosition = m_itemGroupLinked.BB.center();
            if (!originPosition.IsValid())
            {
                Debug.LogError($"[VsImportItem] Failed : BB invalid");
                OnFailedLoading?.Invoke();
                return null;
            }

            m_mainHolderVisible = new GameObject(m_itemGroupLinked.Name);
            if (m_itemDataType == VSItemDataType.Formation)
            {
                m_mainHolderVisible.transform.parent =
                    GlobalManager.Instance.Manager3D.VisibleWorldFormationModelsMainGo.transform;
            }
            else
            {
                // User items go under the imported-models parent, Project items under the project
                // parent, and every other type under the level design parent.
                m_mainHolderVisible.transform.parent =
                    m_itemDataType is not VSItemDataType.User
                        ? m_itemDataType is not VSItemDataType.Project
                            ? GlobalManager.Instance.Manager3D.LevelDesignImportedModelsMainGo.transform
                            : GlobalManager.Instance.Manager3D.VisibleWorldProjectModelsMainGo.transform
                        : GlobalManager.Instance.Manager3D.VisibleWorldImportedModelsMainGo.transform;
            }

            m_mainHolderVisible.transform.position = originPosition;

            m_mainHolderHidden = new GameObject($"{m_itemGroupLinked.Name}_Hidden");
            if (m_itemDataType == VSItemDataType.Formation)
            {
                m_mainHolderHidden.transform.parent = GlobalManager.Instance.Manager3D.HiddenWorldFormationModelsMainGo.transform;
            }
            else
            {
                // The hidden holder follows the same choice. Level design types share one parent
                // for both holders.
                m_mainHolderHidden.transform.parent = m_itemDataType is not VSItemDataType.User
                    ? m_itemDataType is not VSItemDataType.Project
                        ? GlobalManager.Instance.Manager3D.LevelDesignImportedModelsMainGo.transform
                        : GlobalManager.Instance.Manager3D.HiddenWorldProjectModelsMainGo.transform
                    : GlobalManager.Instance.Manager3D.HiddenWorldImportedModelsMainGo.transform;
            }

            m_mainHolderHidden.transform.position = originPosition;
            m_mainDisplayContext = theRepresentation;

            if (m_itemDataType == VSItemDataType.LevelDesign)
            {
                // Only the two holders are put on the "World" layer. Setting a GameObject's layer
                // in Unity does not change its children.
                m_mainHolderVisible.layer = LayerMask.NameToLayer("World");
                m_mainHolderHidden.layer = LayerMask.NameToLayer("World");
            }

            // Queued hierarchy changes are applied when visibility returns to normal.
            GlobalManager.Instance.UserManager.OnVisibilityBackToNormal.AddListener(ChangeObjectsHierarchyForHiddenChangesNotProcessedYet);

            // Each holder gets a GroupModel3dInfo for the main group. The third argument is true
            // for the visible holder and false for the hidden one.
            GroupModel3dInfo mainLightWeightModel3dInfo = m_mainHolderVisible.AddComponent<GroupModel3dInfo>();
            mainLightWeightModel3dInfo.Initialize(m_itemGroupLinked, this, true);

            GroupModel3dInfo hiddenModel3dInfo = m_mainHolderHidden.AddComponent<GroupModel3dInfo>();
            hiddenModel3dInfo.Initialize(m_itemGroupLinked, this, false);

            MainGroupModelInfos = (mainLightWeightModel3dInfo, hiddenModel3dInfo);
            m_groupsGameObjects.Add(MainGroupModelInfos);

            // This second listener on the same event moves the queued changes, but keeps visible
            // ones queued while hidden-only view is on. DestroyItems removes both listeners again.
            GlobalManager.Instance.UserManager.OnVisibilityBackToNormal.AddListener(ChangeObjectsHierarchyChangesNotProcessedYet);

            // Spawns the network object unless the call queued by LoadElement has already done so.
            ActivateNetworkComponentCreation();

            return m_mainHolderVisible;
        }

        /// <summary>
        /// Starts the walk that builds every part, and keeps the task so the cancel and failure
        /// paths can wait for it.
        /// </summary>
        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
            m_liveState = LiveState.Creating;
            m_maxNbOfItems = m_itemGroupLinked.relatedTransiantData().NbItems;

            // A fresh source is made for creation so a cancelled loading token does not stop it.
            m_cancellationTokenSource?.Dispose();
            m_cancellationTokenSource = new CancellationTokenSource();
            m_creatingTask = WalkAndCreateGo(m_cancellationTokenSource.Token);

            if(m_resourcesFile == null)
            {
                m_resourcesFile = GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes();
            }
        }

        /// <summary>
        /// The whole walk runs inside Task.Run with the creation token. The token can keep the walk
        /// from starting at all, and it is also handed to the per-part adapter.
        /// </summary>
        protected async Task WalkAndCreateGo(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                try
                {
                    // The queue is replaced before walking so context objects from an earlier run
                    // are not mixed in.
                    m_loadingItemsDisplayContextsQueue = new System.Collections.Concurrent.ConcurrentQueue<VSDisplayContext>();
                    // Each visited part is built by Create3DModelsForImportItem. It receives
                    // LinkModelInfoToImportItem as its callback and adds the part's context to the
                    // queue.
                    m_itemGroupLinked.WalkAndCreateGameObjects(
                                    adapter: (item, parent) => GlobalManager.Instance.Manager3D.Create3DModelsForImportItem(
                                    this, item, parent, LinkModelInfoToImportItem, ref m_loadingItemsDisplayContextsQueue, cancellationToken),
                                    parent: Holder,
                                    token: cancellationToken,
                                    loaderAnalyzer: GlobalManager.Instance.Manager3D.Model3dLoaderAnalyzer);

                    // Contexts are moved into the dictionary after the walk; until then the
                    // dictionary lookups used by visibility and states find nothing.
                    foreach (var rep in m_loadingItemsDisplayContextsQueue)
                    {
                        m_itemsDisplayContextsDictionary[rep.target] = rep;
                    }

                    m_loadingItemsDisplayContextsQueue.Clear();
                    
                    GlobalManager.Instance.Manager3D.EnqueueMainThreadAction(() =>
                    {
                        this.OnEndCreatingDisplayCtx?.Invoke();
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    // This runs on a worker thread, so the failure is handed to the main thread,
                    // since FailedLoading touches game objects.
                    GlobalManager.Instance.Manager3D.EnqueueMainThreadAction(() =>
                    {
                        OnFailedLoading?.Invoke();
                    });
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Hides both holders straight away. Cancelling, waiting for the tasks and destroying the
        /// contexts follow in OnFailedLoadingAsync.
        /// </summary>
        protected void FailedLoading()
        {
            m_liveState = LiveState.Failed;
            if (m_mainHolderHidden)
            {
                m_mainHolderHidden.SetActive(false);
            }

            if (m_mainHolderVisible)
            {
                m_mainHolderVisible.SetActive(false);
            }

            OnFailedLoadingAsync();
        }

        private async void OnFailedLoadingAsync()
        {
            // Cancelling first lets both tasks end early before they are awaited.
            m_cancellationTokenSource?.Cancel();

            if (m_loadingTask is { IsCompleted: false })
            {
                await Task.WhenAll(m_loadingTask);
            }

            if (m_creatingTask is { IsCompleted: false })
            {
                await Task.WhenAll(m_creatingTask);
            }

            // Dispose is called only after the awaits above, since disposing a task that has not
            // completed throws.
            m_loadingTask?.Dispose();
            m_creatingTask?.Dispose();

            // The one-second wait gives tasks that were just cancelled time to stop before their
            // display contexts are destroyed.
            await new WaitForSeconds(1f);
            // Each context is cancelled, and destroyed only when it is displayed.
            foreach (VSDisplayContext vsRepresentation in m_itemsDisplayContextsDictionary.Values)
            {
                vsRepresentation.Cancel();
                if(vsRepresentation.IsDisplayed)
                    vsRepresentation.Destroy();
            }
        }

        private void AddLoadingAndCreatingTimeLogger()
        {
            DateTime startTime = DateTime.Now;
            string originPath = OriginPath;

            // The start time is taken when loading is queued, the loading end when OnEndLoading
            // fires and the total when creation fully ends.
            OnEndLoading += () =>
            {
                DateTime onEndLoadingCurrentTime = DateTime.Now;
                OnEndFullyCreating += () =>
                {
                    DebugTimerFull($"[MODELS][TIME][SUMMARY] Complete summary of the import of {originPath} is : ",
                        startTime, onEndLoadingCurrentTime);
                };
            };
        }

        /// <summary>
        /// The format prints minutes, seconds and milliseconds, for example "02m 05s 300ms"; hours
        /// are not shown.
        /// </summary>
        private void DebugTimer(string debugText, DateTime startTime)
        {
            DateTime currentTime = DateTime.Now;
            string timeFormat = "mm'm 'ss's 'fff'ms'";
            Debug.Log($"{debugText}{(currentTime - startTime).ToString(timeFormat)}");
        }

        /// <summary>
        /// Splits the total into loading time, up to OnEndLoading, and creating time, after it. A
        /// total of 10 s with loading ending at 7 s logs 7 s of loading and 3 s of creating.
        /// </summary>
        private void DebugTimerFull(string debugText, DateTime startTime, DateTime endLoadingTime)
        {
            DateTime currentTime = DateTime.Now;
            string timeFormat = "mm'm 'ss's 'fff'ms'";
            TimeSpan totalTs = currentTime - startTime;
            TimeSpan loadingTs = endLoadingTime - startTime;
            TimeSpan creatingTs = currentTime - endLoadingTime;
            Debug.Log($"{debugText}Total Time : {totalTs.ToString(timeFormat)}; " +
                      $"where loading time is {loadingTs.ToString(timeFormat)} and creating time is {creatingTs.ToString(timeFormat)}");
        }

        /// <summary>
        /// Only asset bundle items accept a root; every other type keeps its own holder.
        /// </summary>
        public void SetRootForAssetBundle(GameObject rootGo)
        {
            if (m_itemDataType != VSItemDataType.LevelDesignAssetBundle)
            {
                return;
            }

            m_mainHolderVisible = rootGo;
        }

        /// <summary>
        /// The bounds come from the root's BoxCollider, taken from the visible root when it exists
        /// and otherwise from the hidden one. Whichever holder is used must have that collider.
        /// </summary>
        public Bounds GetAssetBundleBounds()
        {
            return (m_mainHolderVisible
                ? m_mainHolderVisible.GetComponent<BoxCollider>()
                : m_mainHolderHidden.GetComponent<BoxCollider>()).bounds;
        }

        /// <summary>
        /// Callback run for each built part. It links the part to this item, grows the initial
        /// bounds and, at the last expected part, starts the end-of-creation coroutine.
        /// </summary>
        protected void LinkModelInfoToImportItem(GameObject go)
        {
            var model3dInfo = go.GetComponent<Model3DInfo>();
            if (!model3dInfo)
            {
                Debug.LogError($"[VsImporter] Error while trying to link model3dInfo from {go.name} to this " +
                               $"ImportItem : {Name}. No Model3dInfo found.");
                OnFailedLoading?.Invoke();
                return;
            }

            model3dInfo.ImportItem = this;
            // SetBuildState is called as each part is linked, before any stored state is applied
            // to it.
            model3dInfo.SetBuildState();
            // Each linked part counts as processed even if its renderer check fails next.
            m_currentNbOfProcessedItem++;

            var renderer = model3dInfo.Renderer;
            if (!renderer)
            {
                Debug.LogError($"[VsImporter] Error while trying to link model3dInfo from {go.name} to this " +
                               $"ImportItem : {Name}. No Renderer found.");
                OnFailedLoading?.Invoke();
                return;
            }

            // Renderer bounds are in world space, so the initial bounds cover the parts where they
            // were built, before the origin shift.
            Bounds newBounds = renderer.bounds;
            // Bounds start from the first part's bounds instead of the zero default, which would
            // pull the box towards the origin.
            if (m_initialItemBounds == default)
            {
                m_initialItemBounds = newBounds;
            }
            else
            {
                m_initialItemBounds.Encapsulate(newBounds);
            }

            if (m_itemDataType == VSItemDataType.LevelDesign)
            {
                // Level design parts get the shared level design material as soon as they are
                // linked.
                model3dInfo.ItemAsRvDeItem.UpdateMaterial(renderer,
                    GlobalManager.Instance.GetResources().levelDesignMaterial, model3dInfo);
            }

            // The end-of-creation work starts only once the last expected part has been linked.
            if (m_currentNbOfProcessedItem < m_maxNbOfItems)
            {
                return;
            }

            if (m_itemDataType == VSItemDataType.LevelDesign)
            {
                FinalizePreparationOfLevelDesign();
            }

            m_endOfCreationCoroutine = EndOfCreationEnumerator();
            GlobalManager.StartChildCoroutine(m_endOfCreationCoroutine);
        }

        /// <summary>
        /// Performs the same material swap as LinkModelInfoToImportItem, without counting the part
        /// or touching the bounds.
        /// </summary>
        private void SetLevelDesignMaterial(GameObject go)
        {
            var model3dInfo = go.GetComponent<Model3DInfo>();
            if (!model3dInfo)
            {
                Debug.LogError($"[VsImporter] Error while trying to link model3dInfo from {go.name} to this " +
                               $"ImportItem : {Name}. No Model3dInfo found.");
                OnFailedLoading?.Invoke();
                return;
            }

            var renderer = model3dInfo.Renderer;

            model3dInfo.ItemAsRvDeItem.UpdateMaterial(renderer,
                GlobalManager.Instance.GetResources().levelDesignMaterial, model3dInfo);
        }

        /// <summary>
        /// Runs as a coroutine after the last part is linked. It shifts the origin, applies the
        /// stored states, records each part's initial state, waits for the walk task to finish and
        /// then marks the item Ended.
        /// </summary>
        protected IEnumerator EndOfCreationEnumerator()
        {
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

            // The origin shift must happen before stored operations are applied, because they may
            // set local values relative to the shifted holders.
            ApplyOriginShift();

            // OnNewImportEndOfCreating fires after the shift and before the stored states are
            // applied.
            OnNewImportEndOfCreating?.Invoke();
            yield return ApplyOperationsAsEnumerator(true);
            long currentTime = DateTime.Now.Ticks;
            // Each frame is given about 5 ms of work before yielding, so a large model does not
            // freeze the frame.
            var timeSpanAllowedInOneFrame = new TimeSpan(0, 0, 0, 0, 5).Ticks;
            long nextTime = currentTime + timeSpanAllowedInOneFrame;

            //then apply to centers
            if (m_itemDataType != VSItemDataType.LevelDesign)
            {
                // Level design items skip this step, so their parts get no initial state recorded
                // here.
                int iHolders = 0;

                // Both the visible and the hidden holder are done; if either is gone the item is
                // marked failed and this step stops.
                while (iHolders < 2)
                {
                    Transform holderTr;

                    if (iHolders == 0)
                    {
                        if (!m_mainHolderVisible)
                        {
                            m_liveState = LiveState.Failed;
                            break;
                        }

                        holderTr = m_mainHolderVisible.transform;
                    }
                    else
                    {
                        if (!m_mainHolderHidden)
                        {
                            m_liveState = LiveState.Failed;
                            break;
                        }

                        holderTr = m_mainHolderHidden.transform;
                    }

                    ModelInfo rootModelInfo = holderTr.GetComponent<ModelInfo>();
                    if (rootModelInfo)
                    {
                        SetModelInfoInitialState(rootModelInfo, false);
                    }

                    // Only the direct children of each holder are visited here. Groups among them
                    // pass the call on to their own children.
                    int iChild = 0;
                    while (iChild < holderTr.childCount)
                    {
                        ModelInfo childModelInfo = holderTr.GetChild(iChild).GetComponent<ModelInfo>();
                        // childModelInfo is used without a null check, so every direct child of a
                        // holder needs a ModelInfo.
                        SetModelInfoInitialState(childModelInfo);

                        if (DateTime.Now.Ticks >= nextTime)
                        {
                            yield return waitForEndOfFrame;
                            nextTime = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                        }

                        iChild++;
                    }

                    iHolders++;
                }
            }

            while (m_creatingTask is { IsCompleted: false }) yield return null; // the walk ends on its worker after its last part is linked
            // A missing holder found above ends the run here through OnFailedLoading.
            if (m_liveState == LiveState.Failed)
            {
                OnFailedLoading?.Invoke();
                yield break;
            }

            // The token source and task are disposed only on success; the failure path above
            // leaves them to OnFailedLoadingAsync.
            m_cancellationTokenSource.Dispose();
            m_creatingTask.Dispose();

            m_liveState = LiveState.Ended;

            // OnEndFullyCreating fires after the state is Ended, so a deferred UpgradeVersion
            // finds the parts created when it runs.
            OnEndFullyCreating?.Invoke();

            GlobalManager.Instance.Library3dManager.RefreshTablette();

            // The counter goes back to zero so a rebuild counts its parts from the start.
            m_currentNbOfProcessedItem = 0;

            // Gravity is applied after creation without saving, since the value was just read from
            // the file.
            ApplyGravity(m_useGravity, false);
        }
        /// <summary>
        /// Resets the pending action to exactly one CreateNetworkComponent subscription, so
        /// repeated calls cannot stack several spawns.
        /// </summary>
        private void PrepareNetworkComponentCreation()
        {
            m_networkComponentCreationAction = null;
            m_networkComponentCreationAction += CreateNetworkComponent;
        }

        /// <summary>
        /// Runs the pending creation if there is one. After the first run the field is null and
        /// later calls do nothing.
        /// </summary>
        private void ActivateNetworkComponentCreation()
        {
            if (m_networkComponentCreationAction != null)
                m_networkComponentCreationAction();
        }

        private void CreateNetworkComponent()
        {
            // The network object is made from a fixed entry of the spawnable prefab list, so that
            // list's order must not change.
            GameObject spawnedObject = UnityEngine.Object.Instantiate(
                GlobalManager.Instance.PhotonNetworkManager.GetSpawnablePrefab().allowedPrefabs[17],
                GlobalManager.Instance.Manager3D.NetworkImportItem.transform
            );

            // Both behaviours are taken from the one spawned object and given this item before any
            // event is hooked.
            m_model3dSerializableObjectBehaviour = spawnedObject.GetComponent<Model3dSerializableObjectBehaviour>();
            m_model3dSerializableObjectBehaviour.SetImportItem(this);

            // While another user edits the model, its gravity object is made kinematic, and it is
            // released again when they stop.
            m_model3dSerializableObjectBehaviour.OnOtherUserEditingStart += EnableGravityKinematics;
            m_model3dSerializableObjectBehaviour.OnOtherUserEditingStop += DisableGravityKinematics;

            m_model3dNetworkedBehaviour = spawnedObject.GetComponent<Model3dNetworkedBehaviour>();
            m_model3dNetworkedBehaviour.SetImportItem(this);

            // The uuid makes the network object's name unique among items with the same name.
            spawnedObject.name = Name + "_" + GetUuid();
            m_networkComponentCreationAction = null;
        }

        /// <summary>
        /// Records a model's initial state. A part's renderer bounds are then added to the project
        /// box for Project items, or the part is linked to its floor for every other type.
        /// </summary>
        public void SetModelInfoInitialState(ModelInfo modelInfo, bool propagate = true)
        {
            modelInfo.SetInitialState();
            switch (modelInfo)
            {
                case Model3DInfo model3DInfo:
                    Bounds newBounds = model3DInfo.Renderer.bounds;
                    if (m_itemDataType == VSItemDataType.Project)
                    {
                        GlobalManager.Instance.AddBoundsToProjectBox(newBounds);
                    }
                    else
                    {
                        GameObject go = model3DInfo.gameObject;
                        GlobalManager.Instance.RoomManager.LinkGameObjectWithFloor(go);
                    }

                    break;
                // Groups pass the call on to their children; the holder roots call this with
                // propagate off, since their children are handled one by one by the caller.
                case GroupModel3dInfo groupModel3dInfo when propagate:
                {
                    Transform holderTr = groupModel3dInfo.transform;
                    int innerCount = holderTr.childCount;
                    int iChild = 0;
                    while (iChild < innerCount)
                    {
                        ModelInfo childModelInfo = holderTr.GetChild(iChild).GetComponent<ModelInfo>();
                        if (childModelInfo)
                        {
                            SetModelInfoInitialState(childModelInfo);
                        }

                        iChild++;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Gives both holders a trigger box covering all parts, tagged as the level design location
        /// area. m_initialItemBounds must already hold every part, which is why this runs only
        /// after the last one is linked.
        /// </summary>
        private void FinalizePreparationOfLevelDesign()
        {
            BoxCollider visibleCollider = m_mainHolderVisible.AddComponent<BoxCollider>();
            visibleCollider.isTrigger = true;
            visibleCollider.size = m_initialItemBounds.size;
            // The collider centre is local to the holder, so the holder position is taken away
            // from the world bounds centre.
            visibleCollider.center = m_initialItemBounds.center - m_mainHolderVisible.transform.position;
            m_mainHolderVisible.AddComponent<LocationArea>().Id = PlayerLocationArea.LevelDesign;

            BoxCollider hiddenCollider = m_mainHolderHidden.AddComponent<BoxCollider>();
            hiddenCollider.isTrigger = true;
            hiddenCollider.size = m_initialItemBounds.size;
            hiddenCollider.center = m_initialItemBounds.center - m_mainHolderHidden.transform.position;
            m_mainHolderHidden.AddComponent<LocationArea>().Id = PlayerLocationArea.LevelDesign;
        }

        /// <summary>
        /// Moves both main holders by the loaded project's origin. With origin (10,0,5), a holder
        /// at (1,2,3) ends at (11,2,8).
        /// </summary>
        protected void ApplyOriginShift()
        {
            if (ItemDataType == VSItemDataType.User)
            {
                return;
            }

            // Nothing moves when no project is loaded.
            ProjectRoot project = GlobalManager.Instance.GetLoadedProject();
            if (!project)
            {
                return;
            }

            Vector3 offset = project.Origin;

            // Only non-User items are moved by the loaded project's origin.
            m_mainHolderHidden.transform.position += offset;
            m_mainHolderVisible.transform.position += offset;
        }

        #region New Saved State System

        /// <summary>
        /// Returns the stored list itself, or null; it never returns a new empty list. Other
        /// element types also give null.
        /// </summary>
        public List<SavedState> GetSavedStatesFor(IVSBrowsingElement browsingElement)
        {
            return browsingElement is RvDEItem item
                ? InternalGetStatesForId(item.InnerFileId)
                : (browsingElement is RvDEItemGroup itemGroup ? InternalGetStatesForId(itemGroup.InnerFileId) : null);
        }

        private List<SavedState> InternalGetStatesForId(int innerFileId)
        {
            return m_savedItemStatesDictionary.TryGetValue(innerFileId, out List<SavedState> state) ? state : null;
        }

        /// <summary>
        /// Builds a saved state from what is shown now and files it under the element's id. The
        /// session save at the end runs even when the element is neither an item nor a group.
        /// </summary>
        public void SaveStateFor(IVSBrowsingElement element, string nameOfSavedState)
        {
            switch (element)
            {
                case RvDEItem item:
                {
                    GameObject item_go = GetGameObjectForItem(item);
                    if (!item_go)
                    {
                        Debug.LogError(
                            $"[VsImportItem] Saving State for item : {item.Name}. Can't find a gameObject for item.");
                        return;
                    }

                    SaveStateForItem(item.InnerFileId, item, item_go, nameOfSavedState);
                    break;
                }
                case RvDEItemGroup group:
                {
                    (GameObject visible, GameObject hidden) item_gos =
                        GetGroupGameObjectFor(group);
                    // Only the visible object is checked; the hidden one is made together with it.
                    if (item_gos.visible == null)
                    {
                        Debug.LogError(
                            $"[VsImportItem] Saving State for group : {group.Name}. Can't find gameObjects for group.");
                        return;
                    }

                    SaveStateForGroup(group, item_gos, nameOfSavedState);
                    break;
                }
            }

            SaveUpdatedImportItem(true);
        }

        public void SaveStateForItem(int browsingElementInnerFileId, RvDEItem item, GameObject go,
            string nameOfSavedState)
        {
            if (!go.TryGetComponent(out Model3DInfo modelInfo))
            {
                return;
            }

            // The snapshot comes from the part's ModelInfo rather than straight from its
            // Transform.
            VsItemState localState = modelInfo.GetSnapshotState();

            // An item's saved state holds exactly one pair, keyed by the item's own id.
            var tuples = new List<(int, VsItemState)> { ValueTuple.Create(item.InnerFileId, localState) };
            SavedState savedState = new SavedState(item, nameOfSavedState, tuples);
            if (savedState.Name.IsNullOrEmpty())
            {
                savedState.Name = GetLatestDefaultName(item);
            }

            InternalSaveStateForId(savedState);
        }

        public void SaveStateForGroup(RvDEItemGroup group, (GameObject visible, GameObject hidden) gos,
            string nameOfSavedState)
        {
            // The default name is worked out before the new state is filed, so only the states
            // already stored are counted.
            SavedState saveState = CreateSavedStateForGroup(group, gos, nameOfSavedState);
            if (saveState.Name.IsNullOrEmpty())
            {
                saveState.Name = GetLatestDefaultName(group);
            }

            InternalSaveStateForId(saveState);
        }

        /// <summary>
        /// Collects snapshots from both holders, keyed by inner file id, so a group whose parts are
        /// split between visible and hidden still gives one entry per part.
        /// </summary>
        public static SavedState CreateSavedStateForGroup(RvDEItemGroup group, (GameObject visible, GameObject hidden) gos,
            string nameOfSavedState)
        {
            var tmpDicForIFDs = new Dictionary<int, (int, VsItemState)>();

            var holderListForId = gos.visible.GetComponent<GroupModel3dInfo>().GetSnapshotsStatesAsListWithIds();
            foreach (var tuple in holderListForId)
            {
                // Add throws if the visible holder reports the same id twice.
                tmpDicForIFDs.Add(tuple.Item1, tuple);
            }

            holderListForId = gos.hidden.GetComponent<GroupModel3dInfo>().GetSnapshotsStatesAsListWithIds();
            foreach (var tuple in holderListForId)
            {
                // TryAdd keeps the visible side's state when both holders report the same id.
                tmpDicForIFDs.TryAdd(tuple.Item1, tuple);
            }

            holderListForId = tmpDicForIFDs.Values.ToList();

            return new SavedState(group, nameOfSavedState, holderListForId);
        }

        protected void InternalSaveStateForId(SavedState savedState)
        {
            int id = savedState.LinkedElementId;
            // Saved states are kept per element id and appended, so names can repeat in the list.
            if (m_savedItemStatesDictionary.TryGetValue(id, out List<SavedState> states))
            {
                states.Add(savedState);
            }
            else
            {
                var newGroup = new List<SavedState> { savedState };
                m_savedItemStatesDictionary[id] = newGroup;
            }
        }

        /// <summary>
        /// Replaces a saved state in place, matching by name. Nothing is added when the id or the
        /// name is unknown; an error is only logged.
        /// </summary>
        protected void InternalUpdateStateForId(SavedState savedState)
        {
            int id = savedState.LinkedElementId;
            if (m_savedItemStatesDictionary.TryGetValue(id, out List<SavedState> states))
            {
                // States are matched by name, so with repeated names only the first is updated.
                int indexToModify = states.FindIndex(element => element.Name == savedState.Name);
                if (indexToModify >= 0)
                {
                    states[indexToModify] = savedState;
                }
                else
                {
                    Debug.LogError("[Error] 1");
                }
            }
            else
            {
                Debug.LogError("[Error] 2");
            }
        }

        public void SaveUpdatedImportItem(bool saveChanges)
        {
            // Only User items and editable Formation items are saved to the session; all other
            // types skip the save.
            if (m_itemDataType is VSItemDataType.User || m_itemDataType == VSItemDataType.Formation && IsEditable)
            {
                // Get pour éviter les NullReferenceException
                SessionManager currentSessionManager = GlobalManager.Instance?.SessionManager;
                currentSessionManager?.OnEditableUpdateVsImport(this, SessionManager.ActionType.CHANGE,
                    saveChanges);
            }
        }

        /// <summary>
        /// Fills in parts built after the snapshot, orders the states from shallow to deep, sends
        /// the saved state over the network, applies each state locally and records it as the
        /// current state, then reports the change to the session.
        /// </summary>
        public void ApplySavedState(IVSBrowsingElement element, SavedState savedState)
        {
            List<ValueTuple<int, VsItemState>> states = savedState.States;
            // Parts built after the state was saved are added with their initial state so every
            // current part gets a value.
            states = CheckForMissingOperations(element, states, false, out var mainGroupIsMissing);
            // Ordering by reference depth makes the main group and outer groups move before the
            // parts inside them.
            var orderedStates = GetOrderedListOfStatesFromSavedStates(states);

            // The stored state is rewritten only when parts were added and the main group was
            // present; otherwise the main group path below rebuilds it.
            if (orderedStates.Count > savedState.States.Count && !mainGroupIsMissing)
            {
                UpdateSavedStates(savedState, states);
            }

            // Sent before the local apply. It does nothing unless this user owns the photon view.
            NetworkSetSavedStateOperation(savedState, GetReferenceFromElement(element));

            foreach (var itemState in orderedStates)
            {
                // Saved states carry local values, so they are applied in local space.
                // saveStateInDictionary is true, so each part records the state through
                // ChangeCurrentState.
                ApplySubOperations(itemState, true, true, true);
            }

            // After applying to the main group its visibility is the OR of all parts, so one
            // visible part keeps it visible.
            if (element is RvDEItemGroup group && group == m_itemGroupLinked)
            {
                bool isVisible = false;
                foreach (var vsDisplayContext in m_itemsDisplayContextsDictionary.Values)
                {
                    isVisible |= vsDisplayContext.IsVisible;
                }

                m_mainDisplayContext.IsVisible = isVisible;
            }

            if (mainGroupIsMissing)
            {
                // Runs after the apply loop, so the rebuilt entry uses the positions the parts
                // have just been given.
                RecalculateMainGroupSavedState(savedState, states);
            }

            // Get pour éviter les NullReferenceException
            SessionManager currentSessionManager = GlobalManager.Instance?.SessionManager;
            currentSessionManager?.OnEditableUpdateVsImport(this, SessionManager.ActionType.CHANGE);
        }

        /// <summary>
        /// GetGroupGameObjectFor calls this right after it builds a group's holders and records
        /// their initial state.
        /// </summary>
        private void HandleNewGroupCreatedForPreviousSavedStates((GroupModel3dInfo visiblePart, GroupModel3dInfo invisiblePart) newGroups)
        {
            var newGroupRvDEItemGroup = newGroups.visiblePart.Group;
            var newGroup = newGroups.invisiblePart;
            RvDEItemGroup parent = newGroupRvDEItemGroup.Parent as RvDEItemGroup;
            var initialState = newGroup.GetInitialState();
            int groupInnerFileId = newGroupRvDEItemGroup.InnerFileId;
            // The new group's initial state is added to the saved states of every ancestor up to
            // the main group, with the positions of its children made relative to it.
            while (parent != null)
            {
                int parentId = parent.InnerFileId;
                if (m_savedItemStatesDictionary.TryGetValue(parentId, out List<SavedState> states))
                {
                    foreach (var state in states)
                    {
                        var saveStates = state.States;
                        // Maps each id to its list index so UpdateSavedStatesWithMissingReferences
                        // can change entries in place.
                        Dictionary<int, int> dic = new Dictionary<int, int>();
                        for (int j = 0; j < saveStates.Count; j++)
                        {
                            var currentState = saveStates[j];

                            dic.Add(currentState.Item1, j);
                        }

                        saveStates = UpdateSavedStatesWithMissingReferences(newGroupRvDEItemGroup, saveStates, dic,
                            initialState);
                        // saveStates is the saved state's own list, so adding to it changes the
                        // stored saved state directly.
                        saveStates.Add(new ValueTuple<int, VsItemState>(groupInnerFileId, initialState));
                    }
                }

                // The walk stops once it has handled the main group.
                if (parent == m_itemGroupLinked)
                {
                    break;
                }

                parent = parent.Parent as RvDEItemGroup;
            }
        }

        /// <summary>
        /// Compares the parts under the group's two holders with the saved entries, and appends an
        /// initial state for each part or subgroup the snapshot lacks.
        /// </summary>
        private List<(int, VsItemState)> CheckForMissingOperations(IVSBrowsingElement element,
            List<ValueTuple<int, VsItemState>> savedStates, bool forceCorrectedDeltaTranslation,
            out bool mainGroupIsMissing)
        {
            GameObject selected = null;
            mainGroupIsMissing = false;
            Dictionary<int, int> dic = new Dictionary<int, int>();
            for (int i = 0; i < savedStates.Count; i++)
            {
                // Add throws if the saved list holds the same id twice.
                dic.Add(savedStates[i].Item1, i);
            }

            RvDEItem item = element as RvDEItem;
            RvDEItemGroup group = element as RvDEItemGroup;
            if ((item != null))
            {
                // An item's saved state holds exactly one entry, so it is returned as it is.
                if (savedStates.Count == 1)
                {
                    return savedStates;
                }

                DebugUtil.Log(LogType.Error,
                    $"[SavedState][Apply] Element is item {item.Name}. Ordered States should be of length 1 but is of length : {savedStates.Count}", null);
                return savedStates;
            }

            if ((group == null))
            {
                Debug.LogError("[Error]");
            }

            // The group's holders are built here if they do not exist yet, which also pushes the
            // new group into the ancestors' saved states.
            var gos = GetGroupGameObjectFor(group);
            selected = gos.visible;
            if (!selected)
            {
                DebugUtil.Log(LogType.Error,
                    $"[SavedState][Apply] Element is group {group.Name}. There are no visible GameObject for it!", null);
                return savedStates;
            }

            if (!selected.TryGetComponent(out GroupModel3dInfo groupModel3dInfo))
            {
                DebugUtil.Log(LogType.Error, $"[SavedState][Apply] Element is group {selected.name}. " +
                          $"There are no GroupModel3dInfo on the gameObject!", null);
                return savedStates;
            }

            // Direct children of the visible holder; the hidden children are merged in below.
            List<ModelInfo> currentModel3Ds = groupModel3dInfo.GetChildren();

            List<int> listOfGroupsFlatIds = new List<int>();
            foreach (ModelInfo modelInfo in currentModel3Ds)
            {
                if (modelInfo is GroupModel3dInfo groupInfo)
                {
                    listOfGroupsFlatIds.Add(groupInfo.Group.InnerFileId);
                }
            }

            var invisibleGroup = gos.hidden;
            if (!invisibleGroup.TryGetComponent(out GroupModel3dInfo invisibleGroupModel3dInfo))
            {
                DebugUtil.Log(LogType.Error, $"[SavedState][Apply] Element is group {gos.hidden.name}. " +
                          $"There are no GroupModel3dInfo on the gameObject!", null);
                return savedStates;
            }

            var hiddenModel3Ds = invisibleGroupModel3dInfo.GetChildren();

            foreach (ModelInfo modelInfo in hiddenModel3Ds)
            {
                if (modelInfo is GroupModel3dInfo groupInfo)
                {
                    // Hidden groups already seen under the visible holder are skipped, while
                    // hidden parts are always added.
                    if (!listOfGroupsFlatIds.Contains(groupInfo.Group.InnerFileId))
                        currentModel3Ds.Add(groupInfo);
                }
                else
                {
                    currentModel3Ds.Add(modelInfo);
                }
            }

            int numberOfInstantiatedModels = currentModel3Ds.Count;

            // Equal counts are taken to mean nothing is missing; the ids themselves are not
            // compared.
            if (numberOfInstantiatedModels == savedStates.Count)
            {
                return savedStates;
            }

            List<ModelInfo> nonMatchingRefGo = new List<ModelInfo>();
            for (int i = 0; i < numberOfInstantiatedModels; i++)
            {
                var currentModel3D = currentModel3Ds[i];
                if (!currentModel3D)
                {
                    continue;
                }

                int currentId;
                if (currentModel3D.Item is RvDEItemGroup currentGroup)
                {
                    currentId = currentGroup.InnerFileId;
                }
                else
                {
                    var currentItem = currentModel3D.Item as RvDEItem;
                    currentId = currentItem != null ? currentItem.InnerFileId : -1;
                }

                if (!dic.ContainsKey(currentId))
                {
                    nonMatchingRefGo.Add(currentModel3D);
                }
            }

            foreach (ModelInfo modelInfo in nonMatchingRefGo)
            {
                if (modelInfo is GroupModel3dInfo groupInfo)
                {
                    // Inner file id 0 is the main group; it is not added here but rebuilt from the
                    // bounds by the caller.
                    if (groupInfo.Group.InnerFileId == 0)
                    {
                        mainGroupIsMissing = true;
                        continue;
                    }

                    var initialState = groupInfo.GetInitialState();
                    savedStates = UpdateSavedStatesWithMissingReferences(groupInfo.Group, savedStates, dic,
                        initialState);
                    // The subgroup's own entry goes after its children have been shifted.
                    savedStates.Add(new ValueTuple<int, VsItemState>(groupInfo.Group.InnerFileId, initialState));
                }
                else if (modelInfo is Model3DInfo info)
                {
                    // A part missing from the snapshot gets its recorded initial state, so
                    // applying the saved state puts it back where that state placed it.
                    savedStates.Add(new ValueTuple<int, VsItemState>(info.ItemAsRvDeItem.InnerFileId,
                        info.GetInitialState()));
                }
                else
                {
                    Debug.LogError($"[SavedStates] Should never be happening. Element is not a group nor an item");
                }
            }

            return savedStates;
        }

        /// <summary>
        /// Walks the new group's children and shifts the entries that are already stored. A stored
        /// subgroup is shifted and its own children are left alone, while an unstored subgroup is
        /// searched in turn. With the new group at local (2,0,0), a stored child at (5,1,0) becomes
        /// (3,1,0). The hashSet parameter is the id-to-index map.
        /// </summary>
        private List<ValueTuple<int, VsItemState>> UpdateSavedStatesWithMissingReferences(RvDEItemGroup group,
            List<ValueTuple<int, VsItemState>> savedStates, Dictionary<int, int> hashSet, VsItemState initialState)
        {
            foreach (IVSBrowsingElement vsBrowsingElement in group.Children)
            {
                if (vsBrowsingElement is RvDEItemGroup subGroup)
                {
                    if (hashSet.TryGetValue(subGroup.InnerFileId, out int index))
                    {
                        var lastState = savedStates[index];
                        // Positions of children that are already stored are made relative to the
                        // new group by taking away its local position.
                        lastState.Item2.DeltaPosition -= initialState.DeltaPosition;
                        savedStates[index] = lastState;
                        continue;
                    }

                    savedStates = UpdateSavedStatesWithMissingReferences(subGroup, savedStates, hashSet, initialState);
                    continue;
                }

                if (vsBrowsingElement is RvDEItem item)
                {
                    if (hashSet.TryGetValue(item.InnerFileId, out int index))
                    {
                        var lastState = savedStates[index];
                        lastState.Item2.DeltaPosition -= initialState.DeltaPosition;
                        savedStates[index] = lastState;
                    }
                }
            }

            return savedStates;
        }

        /// <summary>
        /// savedState is a struct copy, so the new list reaches the dictionary only through
        /// InternalUpdateStateForId.
        /// </summary>
        private void UpdateSavedStates(SavedState savedState, List<ValueTuple<int, VsItemState>> newStates)
        {
            savedState.States = newStates;
            InternalUpdateStateForId(savedState);
        }

        /// <summary>
        /// Rebuilds a saved state whose main group entry is missing. It runs after the parts were
        /// applied, so their current world positions are used.
        /// </summary>
        private void RecalculateMainGroupSavedState(SavedState savedState, List<ValueTuple<int, VsItemState>> newStates)
        {
            var mainHolder = m_mainHolderVisible.GetComponent<GroupModel3dInfo>();
            Bounds mainBounds = mainHolder.GetCurrentBounds();
            var visuallyHiddenHolder = m_mainHolderHidden.GetComponent<GroupModel3dInfo>();
            Bounds hiddenBounds = visuallyHiddenHolder.GetCurrentBounds();

            Bounds finalBounds;
            // A default Bounds has zero centre and zero size, and is taken here to mean that the
            // holder had nothing to measure.
            if (mainBounds != default)
            {
                finalBounds = mainBounds;
                if (hiddenBounds != default)
                {
                    finalBounds.Encapsulate(hiddenBounds);
                }
            }
            else if (hiddenBounds != default)
            {
                finalBounds = hiddenBounds;
            }
            else
            {
                Debug.LogError($"[VsImportItem][SavedStates] Error when recalculating Main Group saved state => " +
                               $"both visible and hidden bounds are default ...");
                return;
            }

            // The main group's state is centred on the combined bounds of both holders, and each
            // child's position is stored relative to that centre.
            Vector3 newStatePos = finalBounds.center;
            // The main group entry has identity rotation and unit scale. Its colour, visibility
            // and collision stay at the markers, so only the transform is applied.
            VsItemState initialState = new VsItemState()
            {
                DeltaPosition = newStatePos,
                DeltaRotation = Quaternion.identity,
                DeltaScale = Vector3.one,
                GlobalPosition = newStatePos,
                GlobalRotation = Quaternion.identity,
                LossyScale = Vector3.one,
                Color = VsItemState.DefaultColor,
                Visibility = VsItemState.DefaultByte,
                Collision = VsItemState.DefaultByte,
                Reference = "0"
            };

            List<ModelInfo> mainChildrenInfo = mainHolder.GetChildren(true);
            List<ModelInfo> hiddenChildrenInfo = visuallyHiddenHolder.GetChildren(true);
            Dictionary<int, ModelInfo> dic = new Dictionary<int, ModelInfo>();

            foreach (ModelInfo modelInfo in mainChildrenInfo)
            {
                int innerId = modelInfo.Item is RvDEItemGroup itemGroup
                    ? itemGroup.InnerFileId
                    : (modelInfo.Item is RvDEItem item ? item.InnerFileId : -1);
                dic.Add(innerId, modelInfo);
            }

            foreach (ModelInfo modelInfo in hiddenChildrenInfo)
            {
                int innerId = modelInfo.Item is RvDEItemGroup itemGroup
                    ? itemGroup.InnerFileId
                    : (modelInfo.Item is RvDEItem item ? item.InnerFileId : -1);
                dic.TryAdd(innerId, modelInfo);
            }

            int newStatesLength = newStates.Count;
            for (int i = 0; i < newStatesLength; i++)
            {
                ValueTuple<int, VsItemState> tuple = newStates[i];
                if (dic.TryGetValue(tuple.Item1, out ModelInfo model))
                {
                    // Each child gets its world position minus the centre. With the centre at
                    // (4,0,2), a child at (5,1,2) is stored as (1,1,0).
                    tuple.Item2.DeltaPosition = model.transform.position - newStatePos;
                    newStates[i] = tuple;
                }
            }

            // The main group is put first so it is applied before its children.
            newStates.Insert(0, new ValueTuple<int, VsItemState>(0, initialState));
            savedState.States = newStates;
            InternalUpdateStateForId(savedState);
        }

        /// <summary>
        /// Handles saved-state messages from the network. A standard message applies the state,
        /// while undo and the two resets act on the element's models instead.
        /// </summary>
        public void ApplyNetworkedSavedState(string currentRef, SavedState savedState,
            Model3dNetworkedBehaviour.ModelOperation modelOperation)
        {
            FindElementBasedOnReference(currentRef, out var concernedItem);
            if (concernedItem == null)
            {
                return;
            }

            switch (modelOperation)
            {
                case Model3dNetworkedBehaviour.ModelOperation.StandardOperation:
                    // ApplySavedState also tries to send the state, but that send does nothing
                    // unless this user owns the photon view.
                    ApplySavedState(concernedItem, savedState);
                    break;
                case Model3dNetworkedBehaviour.ModelOperation.Undo:
                    var model3Ds = GetModelInfosBasedOnBrowsingElement(concernedItem);
                    if (model3Ds.IsNullOrEmpty())
                    {
                        return;
                    }

                    // The last model is told it is last so the final step is run once for the
                    // whole set.
                    int model3dsLengthUndo = model3Ds.Count - 1;

                    for (int i = 0; i < model3Ds.Count; i++)
                    {
                        ModelInfo modelInfo = model3Ds[i];
                        bool isLast = i == model3dsLengthUndo;
                        // Both flags are passed together; only the last model gets true for them.
                        modelInfo.UndoCurrentState(m_model3dNetworkedBehaviour.LastSpecificOperation,
                            modelInfo.GetOriginalParent().transform, isLast, isLast);
                    }

                    break;
                case Model3dNetworkedBehaviour.ModelOperation.ResetToOpenState:
                    var model3DsOpen = GetModelInfosBasedOnBrowsingElement(concernedItem);
                    if (model3DsOpen.IsNullOrEmpty())
                    {
                        return;
                    }

                    int model3dsLengthOpen = model3DsOpen.Count - 1;
                    for (int i = 0; i < model3DsOpen.Count; i++)
                    {
                        ModelInfo modelInfo = model3DsOpen[i];
                        // Reset relies on the original parent each model was built under.
                        modelInfo.ResetToInitialState(modelInfo.GetOriginalParent().transform,
                            ModelInfo.InitialState.Open, i == model3dsLengthOpen);
                    }

                    break;
                case Model3dNetworkedBehaviour.ModelOperation.ResetToBuildState:
                    var model3DsBuild = GetModelInfosBasedOnBrowsingElement(concernedItem);
                    if (model3DsBuild.IsNullOrEmpty())
                    {
                        return;
                    }

                    int model3dsLengthBuild = model3DsBuild.Count - 1;
                    for (int i = 0; i < model3DsBuild.Count; i++)
                    {
                        ModelInfo modelInfo = model3DsBuild[i];
                        modelInfo.ResetToInitialState(modelInfo.GetOriginalParent().transform,
                            ModelInfo.InitialState.Build, i == model3dsLengthBuild);
                    }

                    break;
                // An unknown operation throws rather than being ignored.
                default:
                    throw new ArgumentOutOfRangeException(nameof(modelOperation), modelOperation, null);
            }
        }

        /// <summary>
        /// Returns null when no game object is found, and an empty list for element types that are
        /// neither items nor groups. Callers test the result with IsNullOrEmpty.
        /// </summary>
        private List<ModelInfo> GetModelInfosBasedOnBrowsingElement(IVSBrowsingElement concernedItem)
        {
            List<ModelInfo> model3Ds = new List<ModelInfo>();
            switch (concernedItem)
            {
                case RvDEItemGroup concernedGroup:
                {
                    (GameObject visible, GameObject hidden) gos = GetGroupGameObjectFor(concernedGroup);
                    if (!gos.visible)
                    {
                        Debug.LogError(
                            $"[VsImportItem] Couldn't find a gameObject for group {concernedItem.Name}");
                        return null;
                    }

                    // The hidden holder comes first so the visible one is handled last.
                    model3Ds.Add(gos.hidden.GetComponent<ModelInfo>());
                    model3Ds.Add(gos.visible.GetComponent<ModelInfo>());

                    break;
                }
                case RvDEItem concernedItem2:
                {
                    GameObject go = GetGameObjectForItem(concernedItem2);
                    if (!go)
                    {
                        Debug.LogError(
                            $"[VsImportItem] Couldn't find a gameObject for item {concernedItem.Name}");
                        return null;
                    }

                    model3Ds.Add(go.GetComponent<ModelInfo>());
                    break;
                }
            }

            return model3Ds;
        }

        public void EditSavedStateName(IVSBrowsingElement element, string oldName, string newName)
        {
            int innerFileId = -1;
            switch (element)
            {
                case RvDEItem item:
                    innerFileId = item.InnerFileId;
                    break;
                case RvDEItemGroup group:
                    innerFileId = group.InnerFileId;
                    break;
                default:
                    Debug.LogError($"[ImportItem] element : {element.Name} not an RvDEItem or an RvDEItemGroup");
                    return;
            }

            var states = InternalGetStatesForId(innerFileId);
            // When the element has no saved states there is nothing to rename, and no save
            // happens.
            if (states.IsNullOrEmpty())
            {
                return;
            }

            int statesLength = states.Count;

            int savedStateIndex = -1;
            // The loop keeps the last match, so with repeated names the last one is renamed.
            for (int i = 0; i < statesLength; i++)
            {
                if (states[i].Name != oldName)
                {
                    continue;
                }

                savedStateIndex = i;
            }

            if (savedStateIndex < 0)
            {
                Debug.LogError($"[ImportItem] Couldn't find a saved state with old name : {oldName}," +
                               $" linked to this item : {m_pathToOriginItem}");
                return;
            }

            var state = states[savedStateIndex];
            state.Name = newName;
            states[savedStateIndex] = state;
            // states is the stored list, so writing the renamed struct back by index already
            // changes the stored entry. This assignment just puts the same list back.
            m_savedItemStatesDictionary[innerFileId] = states;
            SaveUpdatedImportItem(true);
        }

        /// <summary>
        /// Elements of other types return true, so the caller treats the name as taken.
        /// </summary>
        public bool IsThereASavedStateWithSameName(IVSBrowsingElement element, string name)
        {
            int innerFileId = -1;
            switch (element)
            {
                case RvDEItem item:
                    innerFileId = item.InnerFileId;
                    break;
                case RvDEItemGroup group:
                    innerFileId = group.InnerFileId;
                    break;
                default:
                    Debug.LogError($"[ImportItem] element : {element.Name} not an RvDEItem or an RvDEItemGroup");
                    return true;
            }

            var states = InternalGetStatesForId(innerFileId);
            if (states.IsNullOrEmpty())
            {
                return false;
            }

            // SavedState is a struct, so with no match FirstOrDefault gives a default whose Name
            // is null.
            return states.FirstOrDefault(state => state.Name == name).Name != null;
        }

        /// <summary>
        /// Names are matched without regard to case, so "state 4" also counts as a default name.
        /// </summary>
        public string GetLatestDefaultName(IVSBrowsingElement element)
        {
            int innerFileId = -1;
            switch (element)
            {
                case RvDEItem item:
                    innerFileId = item.InnerFileId;
                    break;
                case RvDEItemGroup group:
                    innerFileId = group.InnerFileId;
                    break;
                default:
                    Debug.LogError($"[ImportItem] element : {element.Name} not an RvDEItem or an RvDEItemGroup");
                    return "";
            }

            var states = InternalGetStatesForId(innerFileId);

            int latestIndex = 0;
            if (states.IsNullOrEmpty())
            {
                // With no saved states the first default name is "State 0". Otherwise numbering
                // starts at 1, even when no stored name matches.
                return SavedState.GetDefaultName(latestIndex);
            }

            int defaultNameBaseLength = SavedState.DEFAULT_NAME_BASE.Length;
            foreach (SavedState state in states)
            {
                string name = state.Name;
                if (!name.StartsWith(SavedState.DEFAULT_NAME_BASE, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Only names of the form "State " plus a number count; with "State 2" and "State
                // 7" the next default name is "State 8".
                string nameEnd = name.Substring(defaultNameBaseLength, name.Length - defaultNameBaseLength).Trim();

                if (int.TryParse(nameEnd, out int number) && number > latestIndex)
                {
                    latestIndex = number;
                }
            }

            latestIndex += 1;
            return SavedState.GetDefaultName(latestIndex);
        }

        /// <summary>
        /// The session save at the end runs even when nothing was removed.
        /// </summary>
        public void RemoveSavedState(IVSBrowsingElement element, SavedState states)
        {
            int innerFileId;
            switch (element)
            {
                case RvDEItem item:
                    innerFileId = item.InnerFileId;
                    break;
                case RvDEItemGroup group:
                    innerFileId = group.InnerFileId;
                    break;
                default:
                    return;
            }

            if (!m_savedItemStatesDictionary.TryGetValue(innerFileId, out List<SavedState> statesList))
            {
                return;
            }

            // Removal uses struct equality, which compares the list by reference, so only the very
            // same saved state is removed.
            if (statesList.Contains(states))
            {
                // Remove drops only the first equal entry.
                statesList.Remove(states);
            }
            else
            {
                Debug.LogError("[VsImportItem] Removing saved state : couldn't find saved state");
            }

            SaveUpdatedImportItem(true);
        }

        #endregion

        #region Transform Operations

        public void AddOrReplaceOperation(IVSBrowsingElement element, VsItemState state, bool saveChanges = true)
        {
            // The state is sent only by the owner of the photon view and only when changes are
            // saved, so remote updates are not sent back.
            if (m_model3dNetworkedBehaviour && saveChanges && m_model3dSerializableObjectBehaviour.IsPhotonViewMine())
            {
                m_model3dNetworkedBehaviour.SetContinuousAndState(0, state);
                m_model3dSerializableObjectBehaviour.RaiseEventMessageFlag();
            }

            // The local record is replaced whether or not the state was sent. The key is the
            // element's inner file id, or int.MinValue for other element types.
            m_itemStatesDictionary[GetInnerIdFromElement(element)] = state;
            SaveUpdatedImportItem(saveChanges);
        }

        public VsItemState GetOperationFor(IVSBrowsingElement element)
        {
            int id = GetInnerIdFromElement(element);

            if (m_itemStatesDictionary.TryGetValue(id, out VsItemState state))
            {
                return state;
            }

            // A missing entry gives a default state with a null reference.
            return new VsItemState(true);
        }

        /// <summary>
        /// Removing an id that is not stored is harmless, and the save request is sent either way.
        /// </summary>
        public void RemoveOperation(IVSBrowsingElement element, bool saveChanges)
        {
            int id = GetInnerIdFromElement(element);
            if (m_itemStatesDictionary.ContainsKey(id))
            {
                m_itemStatesDictionary.Remove(id);
            }

            SaveUpdatedImportItem(saveChanges);
        }

        /// <summary>
        /// The state starts from the main group's reference with every value at its marker, so only
        /// a valid position or rotation is set.
        /// </summary>
        public VsItemState CalculateNewPosAndRotInFrontOfUser(Vector3 posInFrontOfUser, Quaternion rot)
        {
            VsItemState newState = new VsItemState(this.ItemGroupLinked);
            if (posInFrontOfUser.IsValid())
            {
                // The new position is the holder plus the offset in front of the user, less the
                // initial bounds centre.
                newState.DeltaPosition = (m_mainHolderVisible.transform.position + posInFrontOfUser) -
                                         m_initialItemBounds.center;
                // The global position gets the same value. For example, a holder at (2,0,0), an
                // offset of (0,0,3) and a bounds centre of (1,0,1) give (1,0,2) for both.
                newState.GlobalPosition = newState.DeltaPosition;
            }

            if (rot.IsValid())
            {
                newState.DeltaRotation = rot;
                newState.GlobalRotation = rot;
            }

            return newState;
        }

        /// <summary>
        /// Applies every stored state in depth order and spreads the work over frames; older data
        /// is upgraded first.
        /// </summary>
        protected IEnumerator ApplyOperationsAsEnumerator(bool applyToMainTr)
        {
            if (m_itemStatesDictionary == null)
            {
                yield break;
            }

            if (m_itemStatesDictionary.Values.Count == 0)
            {
                yield break;
            }

            // Version 1.0 files store global values only, so they are applied in world space.
            bool isLocalAppliedOperationVersion = m_version != "1.0";

            // This runs before the state is Ended, so for data older than 2.0, UpgradeVersion
            // defers itself until OnEndFullyCreating and the states below are applied as they were
            // read.
            if (m_version != CURRENT_VERSION)
            {
                UpgradeVersion();
            }

            List<VsItemState> operationList = GetOrderedListOfStates();
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            long currentTime = DateTime.Now.Ticks;
            var timeSpanAllowedInOneFrame = new TimeSpan(0, 0, 0, 0, 5).Ticks;
            long nextTime = currentTime + timeSpanAllowedInOneFrame;
            foreach (VsItemState state in operationList)
            {
                // A reference with one id is the main group. With applyToMainTr false it goes
                // through ApplySubOperations, which finds the main group's holders instead.
                int[] refParsed = ParseOperationReference(state.Reference);
                // A reference with one id is the main group and goes to both main holders.
                if (applyToMainTr && !refParsed.IsNullOrEmpty() && refParsed.Length == 1)
                {
                    ApplyMainOperationToMainTransform(state, isLocalAppliedOperationVersion);
                }
                else
                {
                    // The last argument, false, keeps ApplySubOperations from recording initial
                    // states for groups built while the stored states are reapplied.
                    ApplySubOperations(state, isLocalAppliedOperationVersion, true, false, false);
                }

                // The time check comes after each state, so a single slow state can run past the 5
                // ms budget.
                if (DateTime.Now.Ticks > nextTime)
                {
                    yield return waitForEndOfFrame;
                    nextTime = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                }
            }
        }

        /// <summary>
        /// Buckets the states by their number of "/" segments, so "5", "5/3" and "5/3/12" come out
        /// in that order. Within one depth the dictionary's order is kept.
        /// </summary>
        private List<VsItemState> GetOrderedListOfStates()
        {
            VsItemState[] itemStates = m_itemStatesDictionary.Values.ToArray();

            Dictionary<int, List<VsItemState>> orderedItems = new Dictionary<int, List<VsItemState>>();
            int maxReferenceLength = 0;
            foreach (VsItemState state in itemStates)
            {
                // States are ordered by depth, shallowest first, so parents move before children;
                // "5/3" has depth 2 and is applied after "5".
                int referenceLength = state.Reference.Split("/").Length;
                if (referenceLength > maxReferenceLength)
                {
                    maxReferenceLength = referenceLength;
                }

                if (orderedItems.ContainsKey(referenceLength))
                {
                    List<VsItemState> list = orderedItems[referenceLength];
                    list.Add(state);
                    orderedItems[referenceLength] = list;
                }
                else
                {
                    List<VsItemState> list = new List<VsItemState> { state };
                    orderedItems[referenceLength] = list;
                }
            }

            List<VsItemState> toReturn = new List<VsItemState>();
            for (int i = 0; i <= maxReferenceLength; i++)
            {
                if (orderedItems.ContainsKey(i))
                {
                    toReturn.AddRange(orderedItems[i]);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Uses the same depth ordering as GetOrderedListOfStates, but over a saved state's pairs.
        /// The ids are dropped from the result.
        /// </summary>
        private List<VsItemState> GetOrderedListOfStatesFromSavedStates(List<(int, VsItemState)> savedStates)
        {
            Dictionary<int, List<VsItemState>> orderedItems = new Dictionary<int, List<VsItemState>>();
            int maxReferenceLength = 0;
            foreach ((int, VsItemState) state in savedStates)
            {
                int referenceLength = state.Item2.Reference.Split("/").Length;

                if (referenceLength > maxReferenceLength)
                {
                    maxReferenceLength = referenceLength;
                }

                if (orderedItems.ContainsKey(referenceLength))
                {
                    List<VsItemState> list = orderedItems[referenceLength];
                    list.Add(state.Item2);
                    orderedItems[referenceLength] = list;
                }
                else
                {
                    List<VsItemState> list = new List<VsItemState> { state.Item2 };
                    orderedItems[referenceLength] = list;
                }
            }

            List<VsItemState> toReturn = new List<VsItemState>();
            for (int i = 0; i <= maxReferenceLength; i++)
            {
                if (orderedItems.ContainsKey(i))
                {
                    toReturn.AddRange(orderedItems[i]);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Both main holders get the transform, but only the hidden one is given the main group, so
        /// the group's visibility is set once through SetGroupVisible.
        /// </summary>
        protected void ApplyMainOperationToMainTransform(VsItemState state, bool applyInLocal)
        {
            ApplyDirectSubOperation(m_mainHolderVisible, state, applyInLocal, null, null, true, false);
            ApplyDirectSubOperation(m_mainHolderHidden, state, applyInLocal, null, m_itemGroupLinked, true, false);
        }

        /// <summary>
        /// Applies one state to one game object. The transform goes first, in local or world space,
        /// then visibility, then colour or transparency, then collision, each only when it is not
        /// at its marker. Finally the state is recorded on the object's ModelInfo.
        /// </summary>
        public void ApplyDirectSubOperation(GameObject go, VsItemState state, bool applyInLocal, RvDEItem item,
            RvDEItemGroup group, bool changeState, bool saveStateInDictionary)
        {
            Transform mainTr = go.transform;

            if (applyInLocal)
            {
                // With applyInLocal the Delta values are applied and the world values are
                // refreshed from the transform afterwards; without it the reverse happens.
                if (!state.IsPosDefaultValue(false))
                {
                    mainTr.localPosition = state.DeltaPosition;
                }

                if (!state.IsRotDefaultValue(false))
                {
                    mainTr.localRotation = state.DeltaRotation;
                }

                if (!state.IsScaleDefaultValue(false))
                {
                    mainTr.localScale = state.DeltaScale;
                }

                // After local values are applied the global values are refreshed from the
                // transform, so the stored state matches what is shown.
                state.SetGlobalTransform(mainTr);
            }
            else
            {
                if (!state.IsPosDefaultValue(true))
                {
                    mainTr.position = state.GlobalPosition;
                }

                if (!state.IsRotDefaultValue(true))
                {
                    mainTr.rotation = state.GlobalRotation;
                }

                if (!state.IsScaleDefaultValue(true))
                {
                    // Scale is matched on x only, so a non-uniform target scale is not fully
                    // applied.
                    mainTr.localScale *= (state.LossyScale.x / mainTr.lossyScale.x);
                }

                // The one-argument SetLocalTransform reads the local values under the current
                // parent.
                state.SetLocalTransform(mainTr);
            }

            if (!state.IsVisibleDefaultValue())
            {
                // Visibility needs an item or a group. When neither is given, as for the visible
                // holder of a group, this step is skipped.
                if (item != null)
                {
                    SetItemVisible(item, state.IsVisible(), true);
                }
                else if (group != null)
                {
                    SetGroupVisible(group, state.IsVisible(), true);
                }
            }

            // A set colour also covers transparency; transparency is applied alone only when no
            // colour is set.
            if (!state.IsColorDefaultValue())
            {
                ApplyColor(go, state);
            }
            else if (!state.IsTransparencyDefaultValue())
            {
                ApplyTransparency(go, state);
            }

            
            if (!state.IsCollisionDefaultValue())
            {
                ApplyCollision(go, state);
            }

            // With changeState false, the recorded state of the object's ModelInfo is left as it
            // was.
            if (changeState)
            {
                ModelInfo modelInfo = go.GetComponent<ModelInfo>();
                // With saveStateInDictionary the state is recorded as a change; otherwise it
                // becomes the current state without being applied again.
                if (saveStateInDictionary)
                {
                    modelInfo.ChangeCurrentState(state, false);
                    return;
                }

                modelInfo.ChangeCurrentStateWithoutApplying(state, true);
            }
        }

        protected void ApplyCollision(GameObject go, VsItemState state)
        {
            ModelInfo modelInfo = go.GetComponent<ModelInfo>();
            modelInfo.ChangeCollisionMode(state.IsCollision(), true, false, false, true); 
        }

        protected void ApplyColor(GameObject go, VsItemState state)
        {
            ModelInfo modelInfo = go.GetComponent<ModelInfo>();
            modelInfo.TryChangeMaterialColor(state.Color, !state.IsTransparencyDefaultValue());
        }

        protected void ApplyTransparency(GameObject go, VsItemState state)
        {
            ModelInfo modelInfo = go.GetComponent<ModelInfo>();
            // Only the alpha channel is passed here.
            modelInfo.TryChangeMaterialTransparencyOnly(state.Color.a);
        }

        /// <summary>
        /// Resolves the state's reference to an element and applies the state to that element's
        /// game objects. When the reference cannot be resolved, nothing else happens beyond the
        /// error logged while resolving it.
        /// </summary>
        protected void ApplySubOperations(VsItemState state, bool applyInLocal, bool changeState,
            bool saveStateInDictionary, bool createGroupInitialState = true)
        {
            FindElementBasedOnReference(state.Reference, out IVSBrowsingElement element);
            if (element == null)
            {
                return;
            }

            if (element is RvDEItemGroup group)
            {
                (GameObject visible, GameObject hidden) gos = GetGroupGameObjectFor(group, createGroupInitialState);
                ApplyDirectSubOperation(gos.visible, state, applyInLocal, null, null, changeState, saveStateInDictionary);
                // Only the hidden side is given the group, so the group's visibility is set once.
                ApplyDirectSubOperation(gos.hidden, state, applyInLocal, null, group, changeState, saveStateInDictionary);
                return;
            }

            var item = element as RvDEItem;
            GameObject goFromItem = GetGameObjectForItem(item);
            if (!goFromItem)
            {
                Debug.LogError($"[VsImportItem] Couldn't find a gameObject for item {element.Name}");
                return;
            }

            ApplyDirectSubOperation(goFromItem, state, applyInLocal, item, null, changeState, saveStateInDictionary);
        }

        /// <summary>
        /// Elements of other types report visible.
        /// </summary>
        public bool IsVisible(IVSBrowsingElement element)
        {
            switch (element)
            {
                case RvDEItem item:
                    return IsItemVisible(item);
                case RvDEItemGroup group:
                    return IsGroupVisible(group);
            }

            return true;
        }

        public bool IsItemVisible(RvDEItem item)
        {
            if (!m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
            {
                Debug.LogError($"[VsImportItem] Couldn't find a DisplayContext for {item.Name} in importItem {Name}");
                return false;
            }

            return rep.IsVisible;
        }

        /// <summary>
        /// A group is visible when any of its descendant parts is. The contexts come from the
        /// dictionary or, when any lookup fails, from a search over all contexts.
        /// </summary>
        public bool IsGroupVisible(RvDEItemGroup group)
        {
            // The main group's visibility is read from the main holder rather than from its parts.
            if (group == m_itemGroupLinked)
            {
                return IsMainHolderVisible();
            }

            bool result = false;
            var items = group.GetDescendantItemsAsVsDisplayables();
            var representations = new List<VSDisplayContext>();
            int nbOfReps = 0;
            // isFlaw marks a lookup miss. The loop stops at the first miss, and the fallback then
            // searches again from the start.
            bool isFlaw = false;
            foreach (VSDisplayable item in items)
            {
                if (m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
                {
                    representations.Add(rep);
                    nbOfReps++;
                }
                else
                {
                    isFlaw = true;
                    break;
                }
            }

            if (isFlaw || nbOfReps != items.Count)
            {
                Debug.LogError(
                    $"[VsImportItem] Couldn't use the dictionary to find all relevant displayContexts for group {group.Name} for item {OriginPath}");
                representations =
                    Model3DManager.GetRepresentationsForList(m_itemsDisplayContextsDictionary.Values.ToList(),
                        group.GetDescendantItemsAsVsDisplayables());
            }

            foreach (VSDisplayContext representation in representations)
            {
                if (!representation)
                {
                    Debug.LogError(
                        "[VsImportItem] There is a null DisplayContexts. This should not be happening. Is ignored for IsVisible");
                    continue;
                }

                result |= representation.IsVisible;
            }

            return result;
        }

        /// <summary>
        /// Elements of other types report collidable.
        /// </summary>
        public bool IsCollidable(IVSBrowsingElement element)
        {
            switch (element)
            {
                case RvDEItem item:
                    return IsItemCollidable(item);
                case RvDEItemGroup group:
                    return IsGroupCollidable(group);
            }

            return true;
        }

        public bool IsItemCollidable(RvDEItem item)
        {
            if (!m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
            {
                Debug.LogError($"[VsImportItem] Couldn't find a DisplayContext for {item.Name} in importItem {Name}");
                return false;
            }

            return rep.IsCollidable;
        }

        /// <summary>
        /// For the main group every context is checked; for other groups their descendants are,
        /// with the same fallback as IsGroupVisible. One collidable part is enough for true.
        /// </summary>
        public bool IsGroupCollidable(RvDEItemGroup group)
        {
            var items = group.GetDescendantItemsAsVsDisplayables();
            var representations = new List<VSDisplayContext>();
            if (group == m_itemGroupLinked)
            {
                representations = m_itemsDisplayContextsDictionary.Values.ToList();
            }
            else
            {
                int nbOfReps = 0;
                bool isFlaw = false;
                foreach (VSDisplayable item in items)
                {
                    if (m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
                    {
                        representations.Add(rep);
                        nbOfReps++;
                    }
                    else
                    {
                        isFlaw = true;
                        break;
                    }
                }

                if (isFlaw || nbOfReps != items.Count)
                {
                    Debug.LogError(
                        $"[VsImportItem] Couldn't use the dictionary to find all relevant displayContexts for group {group.Name} for item {OriginPath}");
                    representations =
                        Model3DManager.GetRepresentationsForList(m_itemsDisplayContextsDictionary.Values.ToList(),
                            group.GetDescendantItemsAsVsDisplayables());
                }
            }


            foreach (VSDisplayContext representation in representations)
            {
                if (!representation)
                {
                    Debug.LogError(
                        "[VsImportItem] There is a null DisplayContexts. This should not be happening. Is ignored for IsVisible");
                    continue;
                }

                if (representation.IsCollidable)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsMainHolderVisible()
        {
            // Level design items count as visible while the visible holder exists.
            return m_itemDataType is VSItemDataType.LevelDesign or VSItemDataType.LevelDesignAssetBundle
                ? m_mainHolderVisible
                : m_mainDisplayContext.IsVisible;
        }

        /// <summary>
        /// When the item has no context, this logs and returns, so nothing is queued or changed.
        /// </summary>
        public void SetItemVisible(RvDEItem item, bool setVisible, bool hierarchyChangeNow = true)
        {
            if (!m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
            {
                Debug.LogError($"[VsImportItem] Couldn't find a DisplayContext for {item.Name} in importItem {Name}");
                return;
            }

            SetItemVisible(rep, setVisible, hierarchyChangeNow);
        }

        public void SetItemCollision(RvDEItem item, bool setCollision)
        {
            if (!m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
            {
                Debug.LogError($"[VsImportItem] Couldn't find a DisplayContext for {item.Name} in importItem {Name}");
                return;
            }

            SetItemCollision(rep, setCollision);
        }

        public void SetItemVisible(IVSBrowsingElement item, bool setVisible, bool hierarchyChangeNow = true)
        {
            switch (item)
            {
                case RvDEItem item2:
                    SetItemVisible(item2, setVisible, hierarchyChangeNow);
                    return;
                case RvDEItemGroup group:
                    SetGroupVisible(group, setVisible, hierarchyChangeNow);
                    break;
            }
        }

        public void SetItemCollision(IVSBrowsingElement item, bool setCollision)
        {
            switch (item)
            {
                case RvDEItem item2:
                    SetItemCollision(item2, setCollision);
                    return;
                case RvDEItemGroup group:
                    SetGroupCollision(group, setCollision);
                    break;
            }
        }

        /// <summary>
        /// Unlike visibility, collision is applied at once and never queued.
        /// </summary>
        protected void SetItemCollision(VSDisplayContext displayContext, bool setCollision)
        {
            displayContext.IsCollidable = setCollision;
            Model3DManager.SetModelColliderInApp(displayContext.Object, setCollision);
        }

        protected void SetItemVisible(VSDisplayContext displayContext, bool setVisible, bool hierarchyChangeNow = true)
        {
            displayContext.IsVisible = setVisible;
            // While only hidden parts are shown, a part made visible is queued and moved later,
            // when visibility returns to normal.
            if (NeedToEnqueueHierarchyChange(hierarchyChangeNow, setVisible))
            {
                HandleQueueOfHierarchyChange(displayContext);
            }
            else
            {
                ChangeObjectsHierarchyForVisibility(displayContext);
            }

            // The object's in-app visibility switches right away, even when its move between
            // holders is queued.
            Model3DManager.SetModelVisibilityInApp(displayContext.Object, setVisible);
        }

        protected void HandleQueueOfHierarchyChange(VSDisplayContext displayContext)
        {
            if (!m_listOfHierarchyChanges.Contains(displayContext))
            {
                m_listOfHierarchyChanges.Add(displayContext);
            }
        }

        public void SetGroupVisible(RvDEItemGroup group, bool setVisible, bool hierarchyChangeNow = true)
        {
            // A null group is allowed only for asset bundles, where the whole holder is switched.
            if (group == null && m_itemDataType == VSItemDataType.LevelDesignAssetBundle)
            {
                ChangeLevelDesignAssetBundleObjectsVisibility(setVisible,
                    setVisible ? m_mainHolderHidden : m_mainHolderVisible);
                return;
            }

            // The call makes sure the group's holder objects exist before they are changed.
            GetGroupGameObjectFor(group);

            List<VSDisplayContext> representations;
            if (group == m_itemGroupLinked)
            {
                // For the main group the main context's flag is set first. Level design items then
                // switch only renderers and skip the per-part contexts.
                m_mainDisplayContext.IsVisible = setVisible;
                if (m_itemDataType == VSItemDataType.LevelDesign)
                {
                    ChangeLevelDesignObjectsVisibility(setVisible, m_mainHolderVisible);
                    return;
                }

                // For the main group every known part is switched.
                representations = m_itemsDisplayContextsDictionary.Values.ToList();
            }
            else
            {
                var items = group.GetDescendantItemsAsVsDisplayables();
                representations = new List<VSDisplayContext>();
                int nbOfReps = 0;
                bool isFlaw = false;
                foreach (VSDisplayable item in items)
                {
                    if (m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
                    {
                        representations.Add(rep);
                        nbOfReps++;
                    }
                    else
                    {
                        isFlaw = true;
                        break;
                    }
                }

                if (isFlaw || nbOfReps != items.Count)
                {
                    Debug.LogError(
                        $"[VsImportItem] Couldn't use the dictionary to find all relevant displayContexts for group {group.Name} for item {OriginPath}");
                    representations =
                        Model3DManager.GetRepresentationsForList(m_itemsDisplayContextsDictionary.Values.ToList(),
                            group.GetDescendantItemsAsVsDisplayables());
                }
            }

            // A running visibility change is stopped first so two runs do not fight over the same
            // parts.
            if (m_coroutine != null)
            {
                GlobalManager.StopChildCoroutine(m_coroutine);
            }

            // Whether to queue is decided once here, for the whole run.
            m_coroutine = SetGroupVisible(representations, setVisible, NeedToEnqueueHierarchyChange(hierarchyChangeNow, setVisible));
            GlobalManager.StartChildCoroutine(m_coroutine);
        }

        /// <summary>
        /// Switches the whole model through the main group's two GroupModel3dInfo objects, which
        /// propagate to the children. Level design types use their own renderer switches instead.
        /// </summary>
        public void SetMainGroupVisible(bool isVisible)
        {
            if (m_itemDataType == VSItemDataType.LevelDesign)
            {
                ChangeLevelDesignObjectsVisibility(isVisible, m_mainHolderVisible);
                return;
            }

            if (m_itemDataType == VSItemDataType.LevelDesignAssetBundle)
            {
                ChangeLevelDesignAssetBundleObjectsVisibility(isVisible,
                    isVisible ? m_mainHolderHidden : m_mainHolderVisible);
                return;
            }

            var (visiblePart, invisiblePart) = GetExistingGroupModelInfosFor(m_itemGroupLinked);
            if (!visiblePart)
            {
                Debug.LogError($"[VsImportItem] Couldn't get main group for main import item");
                return;
            }

            // In edit mode the hierarchy move is not done now; it happens when edit mode is left.
            if (Tooltip3D.GetIsEditMode() != null
                && Equals(Tooltip3D.GetIsEditMode().ImportItem.ItemGroupLinked, this.ItemGroupLinked))
            {
                invisiblePart.ChangeVisibilityMode(isVisible, true, false, false, propagate: true, true);
                visiblePart.ChangeVisibilityMode(isVisible, true, false, true, propagate: true, true);
                // Unsubscribing before subscribing keeps a single handler however often this runs.
                Tooltip3D.EventExitEditMode -= OnTooltip3DExitEditMode;
                Tooltip3D.EventExitEditMode += OnTooltip3DExitEditMode;
                // Since it is in Edit Mode, Exit will draw this.ChangeObjectsHierarchyChangesNotProcessedYet()
            }
            else
            {
                invisiblePart.ChangeVisibilityMode(isVisible, true, true, false, propagate: true, true);
                visiblePart.ChangeVisibilityMode(isVisible, true, true, true, propagate: true, true);
            }
        }

        /// <summary>
        /// Runs once: it removes itself after moving the queued changes.
        /// </summary>
        private void OnTooltip3DExitEditMode()
        {
            ChangeObjectsHierarchyChangesNotProcessedYet();
            Tooltip3D.EventExitEditMode -= OnTooltip3DExitEditMode;
        }

        private bool NeedToEnqueueHierarchyChange(bool hierarchyChangeNow, bool isVisible)
        {
            // & binds more tightly than ||: changes are queued when hidden-only view is on and the
            // part becomes visible, or when the caller asked to wait.
            return GlobalManager.Instance.UserManager.CurrentVisibility == UserManager.Visibility.HiddenOnly & isVisible
                   || !hierarchyChangeNow;
        }

        /// <summary>
        /// Uses the same lookup as SetGroupVisible, but sets collision at once, with no coroutine
        /// and no queue.
        /// </summary>
        public void SetGroupCollision(RvDEItemGroup group, bool setCollision)
        {
            GetGroupGameObjectFor(group);

            List<VSDisplayContext> representations;
            if (group == m_itemGroupLinked)
            {
                representations = m_itemsDisplayContextsDictionary.Values.ToList();
                m_mainDisplayContext.IsCollidable = setCollision;
            }
            else
            {
                var items = group.GetDescendantItemsAsVsDisplayables();
                representations = new List<VSDisplayContext>();
                int nbOfReps = 0;
                bool isFlaw = false;
                foreach (VSDisplayable item in items)
                {
                    if (m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
                    {
                        representations.Add(rep);
                        nbOfReps++;
                    }
                    else
                    {
                        isFlaw = true;
                        break;
                    }
                }

                if (isFlaw || nbOfReps != items.Count)
                {
                    Debug.LogError(
                        $"[VsImportItem] Couldn't use the dictionary to find all relevant displayContexts for group {group.Name} for item {OriginPath}");
                    representations =
                        Model3DManager.GetRepresentationsForList(m_itemsDisplayContextsDictionary.Values.ToList(),
                            group.GetDescendantItemsAsVsDisplayables());
                }
            }

            foreach (VSDisplayContext representation in representations)
            {
                // Parts already in the wanted state are skipped; a null context reaches this check
                // before the null check below.
                if (representation.IsCollidable == setCollision)
                {
                    continue;
                }

                if (!representation)
                {
                    Debug.LogError(
                        "[VsImportItem] There is a null DisplayContexts. This should not be happening. Is ignored for IsVisible");
                    continue;
                }

                representation.IsCollidable = setCollision;
                Model3DManager.SetModelColliderInApp(representation.Object, setCollision);
            }
        }

        /// <summary>
        /// Contexts already in the wanted state are skipped, so only real changes move parts and
        /// use up the frame budget.
        /// </summary>
        private IEnumerator SetGroupVisible(List<VSDisplayContext> displayContexts, bool setVisible,
            bool needToEnqueueHierarchyChange)
        {
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            long currentTime = System.DateTime.Now.Ticks;
            // Visibility changes get about 7 ms a frame before yielding.
            var timeSpanAllowedInOneFrame = new System.TimeSpan(0, 0, 0, 0, 7).Ticks;
            long nextTime = currentTime + timeSpanAllowedInOneFrame;
            foreach (VSDisplayContext representation in displayContexts)
            {
                if (representation.IsVisible == setVisible)
                {
                    continue;
                }

                if (!representation)
                {
                    Debug.LogError(
                        "[VsImportItem] There is a null DisplayContexts. This should not be happening. Is ignored for IsVisible");
                    continue;
                }

                representation.IsVisible = setVisible;
                if (needToEnqueueHierarchyChange)
                {
                    HandleQueueOfHierarchyChange(representation);
                }
                else
                {
                    ChangeObjectsHierarchyForVisibility(representation);
                }

                Model3DManager.SetModelVisibilityInApp(representation.Object, setVisible);

                if (System.DateTime.Now.Ticks >= nextTime)
                {
                    yield return waitForEndOfFrame;
                    nextTime = System.DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                }
            }
        }

        /// <summary>
        /// Moves the part under the holder of its nearest built ancestor group, or under a main
        /// holder, on the side that matches its visibility now; the queue is ignored. Setting
        /// transform.parent keeps the part's world pose.
        /// </summary>
        protected void ChangeObjectsHierarchyForVisibility(VSDisplayContext item)
        {
            item.Object.transform.parent = SearchForFirstParent(item.target as RvDEItem, item, false, false)
                .transform;
        }

        public void ChangeObjectsHierarchyChangesNotProcessedYet()
        {
            bool hiddenOnly = GlobalManager.Instance.UserManager.CurrentVisibility == UserManager.Visibility.HiddenOnly;
            List<VSDisplayContext> toKeep = new List<VSDisplayContext>();
            // In hidden-only view visible parts stay queued; everything else is moved now and the
            // queue keeps only what is left.
            foreach (var item in m_listOfHierarchyChanges)
            {
                if (hiddenOnly && item.IsVisible)
                {
                    toKeep.Add(item);
                    continue;
                }

                ChangeObjectsHierarchyForVisibility(item);
            }

            // The queue is cleared and refilled only after the loop, because a list cannot be
            // changed while it is being enumerated.
            m_listOfHierarchyChanges.Clear();
            m_listOfHierarchyChanges.AddRange(toKeep);
        }

        /// <summary>
        /// A dictionary miss is logged and followed by a search over all contexts. Null comes back
        /// when neither finds the item.
        /// </summary>
        public GameObject GetGameObjectForItem(RvDEItem item)
        {
            if (m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext dislayContext))
            {
                // A found entry can still give null when its context is null.
                return dislayContext?.Object;
            }

            Debug.LogError(
                $"[VsImportItem] Couldn't use the dictionary to find relevant displayContexts for item {item.Name} for VsImportItem {OriginPath}");
            return Model3DManager.GetRepresentation(m_itemsDisplayContextsDictionary.Values.ToList(), item)?.Object;
        }

        /// <summary>
        /// For the main group this returns every part's object; for other groups it returns the
        /// descendants' objects. A context with no object adds a null to the list.
        /// </summary>
        public List<GameObject> GetGameObjectsForGroup(RvDEItemGroup group)
        {
            List<GameObject> gos = new List<GameObject>();
            if (group == m_itemGroupLinked)
            {
                foreach (var ctx in m_itemsDisplayContextsDictionary.Values)
                {
                    if (ctx.Object != null)
                    {
                        gos.Add(ctx.Object);
                    }
                }

                return gos;
            }

            var items = group.GetDescendantItemsAsVsDisplayables();
            var representations = new List<GameObject>();
            int nbOfReps = 0;
            bool isFlaw = false;
            foreach (VSDisplayable item in items)
            {
                if (m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
                {
                    representations.Add(rep?.Object);
                    nbOfReps++;
                }
                else
                {
                    isFlaw = true;
                    break;
                }
            }

            if (!isFlaw && nbOfReps == items.Count)
            {
                return representations;
            }

            Debug.LogError(
                $"[VsImportItem] Couldn't use the dictionary to find all relevant displayContexts for group {group.Name} for item {OriginPath}");
            representations =
                Model3DManager.GetRepresentationsObjectsForList(m_itemsDisplayContextsDictionary.Values.ToList(), items);
            return representations;
        }

        /// <summary>
        /// Matches on the visible side's group. With no match the result is (null, null), which
        /// callers test through .visible.
        /// </summary>
        public (GroupModel3dInfo visible, GroupModel3dInfo hidden) GetExistingGroupModelInfosFor(RvDEItemGroup group)
        {
            return m_groupsGameObjects.FirstOrDefault(go => go.visible.Group == group);
        }

        public (GameObject visible, GameObject hidden) GetGroupGameObjectFor(RvDEItemGroup group,
            bool createInitialState = true)
        {
            var infos = GetExistingGroupModelInfosFor(group);
            // A group's holders are made on first request, placed under the nearest ancestor that
            // has holders, centred on its children's bounds, and then given its children.
            if (infos.visible == null)
            {
                // Group holders get the suffixes _Visible and _Hidden, while of the main holders
                // only the hidden one has a suffix.
                GameObject visibleGo = new GameObject(group.Name + "_Visible");
                Transform visibleTr = visibleGo.transform;
                GroupModel3dInfo mainGroupModelInfo = visibleGo.AddComponent<GroupModel3dInfo>();
                mainGroupModelInfo.Initialize(group, this, true);

                GameObject hiddenGo = new GameObject(group.Name + "_Hidden");
                Transform hiddenTr = hiddenGo.transform;
                GroupModel3dInfo visuallyHiddenGroupModelInfo = hiddenGo.AddComponent<GroupModel3dInfo>();
                visuallyHiddenGroupModelInfo.Initialize(group, this, false);

                (GameObject visibleP, GameObject hiddenP) firstParents = (SearchForFirstParent(group, true),
                    SearchForFirstParent(group, false));
                // The new holders start at the parent's pose with zero offset, and are then moved
                // to the children's centre below.
                if (firstParents.visibleP)
                {
                    visibleTr.parent = firstParents.visibleP.transform;
                    visibleTr.localPosition = Vector3.zero;
                    visibleTr.localRotation = Quaternion.identity;
                    visibleTr.localScale = Vector3.one;

                    hiddenTr.parent = firstParents.hiddenP.transform;
                    hiddenTr.localPosition = Vector3.zero;
                    hiddenTr.localRotation = Quaternion.identity;
                    hiddenTr.localScale = Vector3.one;
                }
                else
                {
                    Debug.LogError(
                        "[GroupOperation] Error on searching for first parent, should never be null");
                    return (null, null);
                }

                // SearchForChildren fills these bounds from the parts' renderers and from the
                // initial bounds of built subgroups.
                Bounds bounds = new Bounds();
                var childrenRoots = SearchForChildren(group, ref bounds);

                mainGroupModelInfo.SetBounds(bounds);
                // Setting the world position after parenting puts the holder at the bounds centre,
                // whatever its parent's pose.
                visibleTr.position = bounds.center;
                visuallyHiddenGroupModelInfo.SetBounds(bounds);
                hiddenTr.position = bounds.center;

                foreach (GameObject childVisible in childrenRoots.Item1)
                {
                    // The children are moved in after the holder is placed, and setting
                    // transform.parent keeps their world pose.
                    childVisible.transform.parent = visibleTr;
                }

                foreach (GameObject childHidden in childrenRoots.Item2)
                {
                    childHidden.transform.parent = hiddenTr;
                }

                // Registered so that later calls find these holders instead of building new ones.
                m_groupsGameObjects.Add((mainGroupModelInfo, visuallyHiddenGroupModelInfo));

                // A new group's initial state is recorded and pushed into the ancestors' saved
                // states.
                if (createInitialState)
                {
                    // The hidden holder's initial state is recorded first, then the visible one's,
                    // and then the ancestors' saved states get an entry for the group.
                    visuallyHiddenGroupModelInfo.SetInitialStateWithoutPropagation();
                    mainGroupModelInfo.SetInitialStateWithoutPropagation();
                    HandleNewGroupCreatedForPreviousSavedStates((visuallyHiddenGroupModelInfo, mainGroupModelInfo));
                }

                return (visibleGo, hiddenGo);
            }

            return (infos.visible.gameObject, infos.hidden.gameObject);
        }

        /// <summary>
        /// For the main group this returns the world parent for its type. Asset bundle and library
        /// items fall through to the ancestor walk, which returns a main holder when no built
        /// ancestor is found.
        /// </summary>
        public GameObject SearchForFirstParent(RvDEItemGroup group, bool isVisible)
        {
            if (group == m_itemGroupLinked)
            {
                switch (m_itemDataType)
                {
                    case VSItemDataType.LevelDesignAssetBundle:
                    case VSItemDataType.Library3d:
                        break;
                    case VSItemDataType.User:
                    case VSItemDataType.LevelDesign:
                        return !isVisible
                            ? GlobalManager.Instance.Manager3D.HiddenWorldImportedModelsMainGo
                            : GlobalManager.Instance.Manager3D.VisibleWorldImportedModelsMainGo;
                    case VSItemDataType.Project:
                        return !isVisible
                            ? GlobalManager.Instance.Manager3D.HiddenWorldProjectModelsMainGo
                            : GlobalManager.Instance.Manager3D.VisibleWorldProjectModelsMainGo;
                    case VSItemDataType.Formation:
                        return !isVisible
                            ? GlobalManager.Instance.Manager3D.HiddenWorldFormationModelsMainGo
                            : GlobalManager.Instance.Manager3D.VisibleWorldFormationModelsMainGo;
                    default:
                        // Any other type value throws.
                        throw new ArgumentOutOfRangeException();
                }
            }

            var parent = group.Parent as RvDEItemGroup;
            // The walk stops at the main group; with no built ancestor the main holders are used.
            while (parent != null && parent != m_itemGroupLinked)
            {
                var parentInfos = GetExistingGroupModelInfosFor(parent);
                if (parentInfos.visible)
                {
                    return !isVisible ? parentInfos.hidden.gameObject : parentInfos.visible.gameObject;
                }

                parent = parent.Parent as RvDEItemGroup;
            }

            return !isVisible ? m_mainHolderHidden : m_mainHolderVisible;
        }

        #region Level Design Asset Bundle Visibility

        /// <summary>
        /// Both runs are stopped before one starts, so a show and a hide never run together.
        /// </summary>
        protected void ChangeLevelDesignAssetBundleObjectsVisibility(bool visibility, GameObject go)
        {
            if (m_showLevelDesignAssetBundleVisibilityCoroutine != null)
            {
                GlobalManager.StopChildCoroutine(m_showLevelDesignAssetBundleVisibilityCoroutine);
            }

            if (m_hideLevelDesignAssetBundleVisibilityCoroutine != null)
            {
                GlobalManager.StopChildCoroutine(m_hideLevelDesignAssetBundleVisibilityCoroutine);
            }

            if (visibility)
            {
                m_showLevelDesignAssetBundleVisibilityCoroutine = SwitchLevelDesignAssetBundleObjectsVisibility(true, go);
                GlobalManager.StartChildCoroutine(m_showLevelDesignAssetBundleVisibilityCoroutine);
            }
            else
            {
                m_hideLevelDesignAssetBundleVisibilityCoroutine = SwitchLevelDesignAssetBundleObjectsVisibility(false, go);
                GlobalManager.StartChildCoroutine(m_hideLevelDesignAssetBundleVisibilityCoroutine);
            }
        }

        #endregion

        #region Level Design Visibility

        /// <summary>
        /// Follows the same stop-then-start rule as the asset bundle version, but switches only the
        /// MeshRenderers of the object and its direct children.
        /// </summary>
        protected void ChangeLevelDesignObjectsVisibility(bool visibility, GameObject go)
        {
            if (m_showLevelDesignVisibilityCoroutine != null)
            {
                GlobalManager.StopChildCoroutine(m_showLevelDesignVisibilityCoroutine);
            }

            if (m_hideLevelDesignVisibilityCoroutine != null)
            {
                GlobalManager.StopChildCoroutine(m_hideLevelDesignVisibilityCoroutine);
            }

            if (visibility)
            {
                m_showLevelDesignVisibilityCoroutine = SwitchLevelDesignObjectsVisibility(true, go);
                GlobalManager.StartChildCoroutine(m_showLevelDesignVisibilityCoroutine);
            }
            else
            {
                m_hideLevelDesignVisibilityCoroutine = SwitchLevelDesignObjectsVisibility(false, go);
                GlobalManager.StartChildCoroutine(m_hideLevelDesignVisibilityCoroutine);
            }
        }

        /// <summary>
        /// Switches the MeshRenderer of the object and of its direct children only; deeper objects
        /// are left as they are. The child count is read once, before the loop.
        /// </summary>
        protected IEnumerator SwitchLevelDesignObjectsVisibility(bool setVisible, GameObject go)
        {
            SetRendererVisibility(setVisible, go);
            long currentTime = DateTime.Now.Ticks;
            var timeSpanAllowedInOneFrame = new TimeSpan(0, 0, 0, 0, 5).Ticks;
            long nextTime = currentTime + timeSpanAllowedInOneFrame;
            Transform mainTr = go.transform;
            int innerCount = mainTr.childCount;
            for (int i = 0; i < innerCount; i++)
            {
                SetRendererVisibility(setVisible, mainTr.GetChild(i).gameObject);
                if (DateTime.Now.Ticks > nextTime)
                {
                    yield return new WaitForEndOfFrame();
                    nextTime = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                }
            }
        }

        private void SetRendererVisibility(bool enabled, GameObject go)
        {
            MeshRenderer msh = go.GetComponent<MeshRenderer>();
            if (msh)
            {
                msh.enabled = enabled;
            }
        }

        #endregion

        #region Level Design Asset Bundle Visibility

        /// <summary>
        /// Every MeshRenderer under go is switched within one frame, with no time budget.
        /// </summary>
        protected IEnumerator SwitchLevelDesignAssetBundleObjectsVisibility(bool setVisible, GameObject go)
        {
            if (go == null)
            {
                yield break;
            }

            var renderers = go.GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in renderers)
            {
                renderer.enabled = setVisible;
            }

            // The holders swap: the shown holder becomes the visible one and the other is cleared,
            // so Holder and later calls follow the current side.
            if (setVisible)
            {
                m_mainHolderVisible = m_mainHolderHidden;
                m_mainHolderHidden = null;
            }
            else
            {
                m_mainHolderHidden = m_mainHolderVisible;
                m_mainHolderVisible = null;
            }
        }

        #endregion

        /// <summary>
        /// Moves every queued context without clearing the queue.
        /// </summary>
        protected void ChangeObjectsHierarchyForHiddenChangesNotProcessedYet()
        {
            foreach (var item in m_listOfHierarchyChanges)
            {
                ChangeObjectsHierarchyForVisibility(item);
            }
        }

        /// <summary>
        /// Works like the group overload, but the side is chosen from the part's visibility. With
        /// checkDelayedHierarchyChanges, a part still in the queue counts as hidden.
        /// </summary>
        public GameObject SearchForFirstParent(RvDEItem item, VSDisplayContext representation, bool checkContains,
            bool checkDelayedHierarchyChanges)
        {
            var parent = item.Parent as RvDEItemGroup;
            while (parent != null && parent != m_itemGroupLinked)
            {
                var parentInfos = GetExistingGroupModelInfosFor(parent);
                if (parentInfos.visible)
                {
                    return !NeedToGetVisibleHolder(representation, checkDelayedHierarchyChanges)
                        ? parentInfos.hidden.gameObject
                        : parentInfos.visible.gameObject;
                }

                parent = parent.Parent as RvDEItemGroup;
            }

            // With no built ancestor, the main holder for the part's side is used.
            return GetCorrectHolder(representation, checkContains, checkDelayedHierarchyChanges);
        }

        private bool NeedToGetVisibleHolder(VSDisplayContext representation, bool checkDelayedHierarchyChanges)
        {
            bool flag = representation.IsVisible;
            if (checkDelayedHierarchyChanges)
            {
                flag &= !m_listOfHierarchyChanges.Contains(representation);
            }

            return flag;
        }

        /// <summary>
        /// Collects the objects to move under a new group's holders: direct parts split by
        /// visibility, the holder pair of each built subgroup, and the contents of each unbuilt
        /// subgroup, searched recursively. The bounds grow with each entry.
        /// </summary>
        private (List<GameObject>, List<GameObject>)
            SearchForChildren(RvDEItemGroup group, ref Bounds bounds)
        {
            List<GameObject> goListVisible = new List<GameObject>();
            List<GameObject> goListInvisible = new List<GameObject>();
            // Only direct items are handled here; subgroups follow below.
            var items = group.GetItems();
            foreach (RvDEItem item in items)
            {
                if (!m_itemsDisplayContextsDictionary.TryGetValue(item, out VSDisplayContext rep))
                {
                    Debug.LogError(
                        $"[VsImportItem] Couldn't use the dictionary to find relevant displayContexts for item {item.Name} for VsImportItem {OriginPath}");
                    rep = Model3DManager.GetRepresentation(m_itemsDisplayContextsDictionary.Values.ToList(), item);
                }

                GameObject go = rep.Object;
                Model3DInfo model3dInfo = go.GetComponent<Model3DInfo>();
                if (rep.IsVisible)
                {
                    goListVisible.Add(go);
                }
                else
                {
                    goListInvisible.Add(go);
                }

                // The bounds start from the first child, not from the empty default at the origin.
                if (bounds == default)
                {
                    bounds = model3dInfo.Renderer.bounds;
                }
                else
                {
                    bounds.Encapsulate(model3dInfo.Renderer.bounds);
                }
            }

            var subGroups = group.GetSubGroups();
            foreach (RvDEItemGroup item in subGroups)
            {
                (GroupModel3dInfo visiblePart, GroupModel3dInfo invisiblePart) gp = GetExistingGroupModelInfosFor(item);
                // A built subgroup moves as a whole, holder pair and all, and adds its stored
                // initial bounds.
                if (gp.visiblePart)
                {
                    goListVisible.Add((gp.visiblePart.gameObject));
                    goListInvisible.Add((gp.invisiblePart.gameObject));
                    if (bounds == default)
                    {
                        bounds = gp.visiblePart.InitialBounds;
                    }
                    else
                    {
                        bounds.Encapsulate(gp.visiblePart.InitialBounds);
                    }
                }
                else
                {
                    (List<GameObject> visibleList, List<GameObject> invisibleList) sublist =
                        SearchForChildren(item, ref bounds);
                    goListVisible.AddRange(sublist.visibleList);
                    goListInvisible.AddRange(sublist.invisibleList);
                }
            }

            return (goListVisible, goListInvisible);
        }

        private void PositionNewGroupAtCenterOfChildren(GameObject newGroup, List<GameObject> children)
        {
        }

        /// <summary>
        /// Walks the reference from the main group, through subgroups by id, down to a group or an
        /// item. concernedItem stays null on any failure.
        /// </summary>
        public void FindElementBasedOnReference(string reference, out IVSBrowsingElement concernedItem)
        {
            concernedItem = null;
            var refParsed = ParseOperationReference(reference);
            if (refParsed.IsNullOrEmpty())
            {
                Debug.LogError($"[VsImportItem] Couldn't parse operation reference out of {reference}");
                concernedItem = null;
                return;
            }

            int refLength = refParsed.Length;

            RvDEItemGroup group = m_itemGroupLinked;
            // A reference must start with the main group's id, otherwise nothing is found.
            if (group.InnerFileId != refParsed[0])
            {
                Debug.LogError(
                    $"[VsImportItem] on mainItem at {ModelPath} : First group innerFileId is not the first referenced inner file id :" +
                    $" first group is {group.InnerFileId} while first referenced is {refParsed[0]}");
                concernedItem = null;
                return;
            }

            if (refLength == 1)
            {
                concernedItem = m_itemGroupLinked;
                return;
            }

            var currentSubGroups = group.GetSubGroups();
            // Each step looks among subgroups first and only then among items, so a subgroup and
            // an item with the same id resolve to the subgroup.
            for (int i = 1; i < refLength; i++)
            {
                int innerFileId = refParsed[i];

                if (!currentSubGroups.IsNullOrEmpty())
                {
                    // A step that names no subgroup is looked up among the direct items, and the
                    // search ends there.
                    RvDEItemGroup subGroup = currentSubGroups.Find(group => group.InnerFileId == innerFileId);
                    if (subGroup == null)
                    {
                        RvDEItem item = group.GetItems().Find(item => item.InnerFileId == innerFileId);
                        if (item == null)
                        {
                            Debug.LogError(
                                $"[VsImportItem] failed reference parsed for {reference}, on mainItem at {ModelPath}. No direct child of {group.Name}" +
                                $" with InnerFileId = {innerFileId} found.");
                            concernedItem = null;
                            return;
                        }

                        concernedItem = item;
                        return;
                    }

                    group = subGroup;
                    concernedItem = group;
                    currentSubGroups = group.GetSubGroups();
                }
                else
                {
                    // Once a group has no subgroups, the current id must be an item and the walk
                    // ends there. With group 3 holding only items, "5/3/12/7" resolves to item 12
                    // and the 7 is not read.
                    var currentItems = group.GetItems();
                    if (currentItems.IsNullOrEmpty())
                    {
                        Debug.LogError(
                            $"[VsImportItem] failed reference parsed for {reference}, on mainItem at {ModelPath}. No direct child of {group.Name}" +
                            $" with InnerFileId = {innerFileId} found. We were expecting an item but currentGroup has no children items");
                        concernedItem = null;
                        return;
                    }

                    concernedItem = currentItems.Find(item => item.InnerFileId == innerFileId);
                    if (concernedItem == null)
                    {
                        Debug.LogError(
                            $"[VsImportItem] failed reference parsed for {reference}, on mainItem at {ModelPath}. No direct child of {group.Name}" +
                            $" with InnerFileId = {innerFileId} found");
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Splits on "/", so "5/3/12" gives [5, 3, 12].
        /// </summary>
        protected static int[] ParseOperationReference(string stringReference)
        {
            string[] splitedReference = stringReference.Split("/");
            int length = splitedReference.Length;
            int[] result = new int[length];

            for (int i = 0; i < length; i++)
            {
                // An entry that fails to parse stays 0 in the result, so its length still matches
                // the number of segments.
                if (!int.TryParse(splitedReference[i], out int refInnerFileId))
                {
                    Debug.LogError($"[VsImportItem] Couldn't parse element InnerFileId out of {splitedReference[i]}");
                    continue;
                }

                result[i] = refInnerFileId;
            }

            return result;
        }

        /// <summary>
        /// Any other element type gives int.MinValue, which callers then use as a dictionary key
        /// like any other id.
        /// </summary>
        protected int GetInnerIdFromElement(IVSBrowsingElement element)
        {
            return element switch
            {
                RvDEItemGroup group => group.InnerFileId,
                RvDEItem item => item.InnerFileId,
                _ => int.MinValue
            };
        }

        public static int GetInnerIdFromReference(string reference)
        {
            var idList = ParseOperationReference(reference);
            // The last id is the element's own id; a reference "5/3/12" gives 12.
            return idList.IsNullOrEmpty() ? int.MinValue : idList[^1];
        }

        /// <summary>
        /// A null element gives null, and element types other than group or item throw.
        /// </summary>
        public static string GetReferenceFromElement(IVSBrowsingElement element)
        {
            if (element == null)
            {
                return null;
            }

            return element switch
            {
                RvDEItemGroup group => GetReferenceFromGroup(group),
                RvDEItem item => GetReferenceFromItem(item),
                _ => throw new NotImplementedException()
            };
        }

        protected static string GetReferenceFromGroup(RvDEItemGroup group)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(group.InnerFileId);
            for (RvDEItemGroup currentGroupParent = group.Parent as RvDEItemGroup;
                 currentGroupParent != null;
                 currentGroupParent = currentGroupParent.Parent as RvDEItemGroup)
            {
                // Ids are added in front so the result reads from the root; a group 12 under 3
                // under 5 gives "5/3/12".
                stringBuilder.Insert(0, "/");
                stringBuilder.Insert(0, currentGroupParent.InnerFileId);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// The item's id goes after its parent group's path, so item 7 in the group 12 of the
        /// example above gives "5/3/12/7".
        /// </summary>
        protected static string GetReferenceFromItem(RvDEItem item)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(item.InnerFileId);
            stringBuilder.Insert(0, "/");
            stringBuilder.Insert(0, GetReferenceFromGroup(item.ParentGroup));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Picks the main holder that matches the context's visibility. With checkContains, the
        /// context must belong to this item.
        /// </summary>
        public GameObject GetCorrectHolder(VSDisplayContext context, bool checkContains, bool checkDelayedHierarchyChanges)
        {
            if (!context)
            {
                Debug.LogError($"[VsImportItem] The displayContext is null.");
                return null;
            }

            if (checkContains && !m_itemsDisplayContextsDictionary.ContainsValue(context))
            {
                Debug.LogError($"[VsImportItem] The displayContext is not one of this Import Item {Name}.");
                return null;
            }

            return !NeedToGetVisibleHolder(context, checkDelayedHierarchyChanges)
                ? m_mainHolderHidden
                : m_mainHolderVisible;
        }

        /// <summary>
        /// This is async void, so it returns to the caller at the first await, and the clean-up at
        /// the end runs after the awaited task has finished.
        /// </summary>
        public async void CancelImport(bool removeFromSession)
        {
            // A finished import is not cancelled; the item stays as it is.
            if (IsModelCreated())
            {
                return;
            }

            // Cancel first, then wait for the running task so nothing is built after the clean-up.
            m_cancellationTokenSource?.Cancel();
            if (IsModelLoading())
            {
                if (m_loadingTask is { IsCompleted: false })
                {
                    await Task.WhenAll(m_loadingTask);
                }
            }
            else if (IsModelCreating())
            {
                if (m_creatingTask is { IsCompleted: false })
                {
                    await Task.WhenAll(m_creatingTask);
                }

                // Contexts are cancelled but not destroyed here. Clear below destroys the holders
                // they sit under, unless the item is a Formation item.
                foreach (VSDisplayContext item in m_itemsDisplayContextsDictionary.Values)
                {
                     item.Cancel();
                }
            }

            OnImportCancelled?.Invoke();
            Clear(removeFromSession);
        }

        /// <summary>
        /// Leaves edit mode and empties the hands first, then destroys the holders and the network
        /// object and drops the task references. PrepareNetworkComponentCreation rearms the spawn
        /// for a later build.
        /// </summary>
        private void DestroyItems()
        {
            Tooltip3D.ExitEditMode(new List<VsImportItem>(){this});
            CheckIfItemisAttachedToHand();
            PrepareNetworkComponentCreation();
            if (m_mainHolderVisible)
            {
                m_mainHolderVisible.Destroy();
            }

            if (m_mainHolderHidden)
            {
                m_mainHolderHidden.Destroy();
            }

            if (m_model3dNetworkedBehaviour)
            {
                m_model3dNetworkedBehaviour.gameObject.Destroy();
            }

            m_model3dNetworkedBehaviour = null;
            m_model3dSerializableObjectBehaviour = null;
            m_loadingTask = null;
            m_creatingTask = null;
            OnCleared?.Invoke();
            GlobalManager.Instance.UserManager.OnVisibilityBackToNormal.RemoveListener(ChangeObjectsHierarchyChangesNotProcessedYet);
            GlobalManager.Instance.UserManager.OnVisibilityBackToNormal.RemoveListener(ChangeObjectsHierarchyForHiddenChangesNotProcessedYet);
        }

        /// <summary>
        /// Detaches every object held by each hand, walking each list from the end so removals
        /// during the loop do not shift the entries still to visit.
        /// </summary>
        private void CheckIfItemisAttachedToHand()
        {
            foreach (var handTr in VSPlayer.Instance.hands)
            {
                var hand = handTr;
                var attachedObjects = hand.AttachedObjects;
                if (attachedObjects.Count <= 0) continue;
                for (int i = attachedObjects.Count - 1; i >= 0; i--)
                {
                    var hookAttachedObject = attachedObjects[i];
                    hand.DetachObject(hookAttachedObject.attachedObject, true);
                }
            }
        }

        /// <summary>
        /// Tears down a formation import at any stage: the main display is cancelled, running work
        /// is stopped and awaited, built contexts are cancelled and destroyed, and Clear then drops
        /// the representations.
        /// </summary>
        public async void CancelImportFormation(string caller)
        {
            if (IsModelCreated())
            {
                DestroyRepresentations();
                return;
            }

            CancelDisplay();

            // A finished formation import only drops its representations, so it can be shown again
            // later.
            if (m_cancellationTokenSource is { Token: { CanBeCanceled: true } })
            {
                m_cancellationTokenSource.Cancel();
            }

            // Stopping the end-of-creation coroutine keeps it from marking the item Ended after
            // the tear-down.
            if (m_endOfCreationCoroutine != null)
            {
                GlobalManager.StopChildCoroutine(m_endOfCreationCoroutine);
            }

            m_endOfCreationCoroutine = null;

            if (IsModelLoading())
            {
                if (m_loadingTask is { IsCompleted: false })
                {
                    await Task.WhenAll(m_loadingTask);
                }
                else if (m_loadingTask != null)
                {
                    m_loadingTask.Dispose();
                }
            }
            else if (IsModelCreating())
            {
                if (m_creatingTask is { IsCompleted: false })
                {
                    await Task.WhenAll(m_creatingTask);
                }
                else if (m_creatingTask != null)
                {
                    m_creatingTask.Dispose();
                }
                
                // Contexts still in the queue were never moved into the dictionary, so both places
                // are cleaned.
                foreach (VSDisplayContext item in m_loadingItemsDisplayContextsQueue)
                {
                    item.Cancel();
                    item.Destroy();
                }

                foreach (VSDisplayContext item in m_itemsDisplayContextsDictionary.Values)
                {
                    item.Cancel();
                    item.Destroy();
                }
            }

            OnImportCancelled?.Invoke();
            Debug.Log($"[Clear] Caller is {caller}");
            Clear(false);
        }


        public void Clear(bool removeFromSession)
        {
            // Formation items only drop their representations and stay in the session.
            if (m_itemDataType == VSItemDataType.Formation)
            {
                DestroyRepresentations();
                return;
            }

            // Callers are dropped so no event fires after the item is gone.
            OnNewImportEndOfCreating = null;
            OnImportCancelled = null;

            if (removeFromSession)
            {
                // The item is removed from the session before its game objects are destroyed.
                GlobalManager.Instance.SessionManager.OnEditableUpdateVsImport(this,
                    SessionManager.ActionType.REMOVE);
            }

            DestroyItems();
        }

        /// <summary>
        /// Sends a state without storing it locally, passing 1 as the first argument where
        /// AddOrReplaceOperation passes 0. Only the photon view owner sends.
        /// </summary>
        public void TransmitTempOperation(VsItemState state)
        {
            if (!m_model3dSerializableObjectBehaviour || m_model3dSerializableObjectBehaviour.IsPhotonViewMine() == false)
            {
                return;
            }

            m_model3dNetworkedBehaviour.SetContinuousAndState(1, state);
            m_model3dSerializableObjectBehaviour.RaiseEventMessageFlag();
        }

        /// <summary>
        /// Only the photon view owner sends, and nothing is stored locally.
        /// </summary>
        public void NetworkSetOperations(Tooltip3D.SpecificOperation specificOperation,
            Model3dNetworkedBehaviour.ModelOperation modelOperation = Model3dNetworkedBehaviour.ModelOperation.StandardOperation)
        {
            if (!m_model3dSerializableObjectBehaviour || m_model3dSerializableObjectBehaviour.IsPhotonViewMine() == false)
            {
                return;
            }

            m_model3dNetworkedBehaviour.SetNetworkedOperations(specificOperation, modelOperation);
        }

        public void NetworkSetSavedStateOperation(SavedState savedState, string reference)
        {
            if (!m_model3dSerializableObjectBehaviour || m_model3dSerializableObjectBehaviour.IsPhotonViewMine() == false)
            {
                return;
            }

            // The operation is marked as a saved-state operation before the state and reference
            // are set, and the flag is raised last.
            m_model3dNetworkedBehaviour.SetNetworkedOperations(Tooltip3D.SpecificOperation.SavedStates,
                Model3dNetworkedBehaviour.ModelOperation.StandardOperation);
            m_model3dNetworkedBehaviour.SetSavedState(savedState, reference);
            m_model3dSerializableObjectBehaviour.RaiseEventMessageFlag();
        }

        /// <summary>
        /// Applies a state received from another user to the element's model infos. Continuous
        /// messages move only the transform, while other messages apply the full state, an undo or
        /// a reset.
        /// </summary>
        public void ApplyReceivedOperation(VsItemState previousItemState, VsItemState latestItemState,
            bool isContinuous, Model3dNetworkedBehaviour.ModelOperation modelOperation)
        {
            if (latestItemState.Reference.IsNullOrEmpty())
            {
                Debug.LogError($"[VsImportItem] m_targetReference is null or empty.");
                return;
            }

            FindElementBasedOnReference(latestItemState.Reference, out IVSBrowsingElement item);
            if (item == null)
            {
                return;
            }

            var model3Ds = GetModelInfosBasedOnBrowsingElement(item);

            if (model3Ds.IsNullOrEmpty())
            {
                return;
            }

            // model3dsLength is the last index, used to tell the last model it is last.
            int model3dsLength = model3Ds.Count - 1;

            if (isContinuous)
            {
                if (modelOperation == Model3dNetworkedBehaviour.ModelOperation.StandardOperation)
                {
                    for (int i = 0; i < model3Ds.Count; i++)
                    {
                        ModelInfo model3D = model3Ds[i];
                        // Continuous updates compare against each part's previous state, so only
                        // values that changed since then are set.
                        ApplyReceivedTransformOperation(latestItemState, model3D, model3D.GetPreviousState());
                    }
                }

                return;
            }

            switch (modelOperation)
            {
                case Model3dNetworkedBehaviour.ModelOperation.StandardOperation:
                    for (int i = 0; i < model3Ds.Count; i++)
                    {
                        ApplyReceivedSubOperations(latestItemState, model3Ds[i], i == model3dsLength);
                    }

                    break;
                case Model3dNetworkedBehaviour.ModelOperation.Undo:
                    for (int i = 0; i < model3Ds.Count; i++)
                    {
                        ModelInfo modelInfo = model3Ds[i];
                        bool isLast = i == model3dsLength;
                        ApplyReceivedTransformOperation(latestItemState, modelInfo, modelInfo.GetCurrentState());
                        modelInfo.UndoCurrentState(m_model3dNetworkedBehaviour.LastSpecificOperation,
                            modelInfo.GetOriginalParent().transform, isLast, isLast);
                    }

                    break;
                case Model3dNetworkedBehaviour.ModelOperation.ResetToOpenState:
                    for (int i = 0; i < model3Ds.Count; i++)
                    {
                        var modelInfo = model3Ds[i];
                        modelInfo.ResetToInitialState(modelInfo.GetOriginalParent().transform,
                            ModelInfo.InitialState.Open, i == model3dsLength);
                    }
                    // After a reset, queued hierarchy moves are carried out at once.
                    this.ChangeObjectsHierarchyChangesNotProcessedYet();
                    break;
                case Model3dNetworkedBehaviour.ModelOperation.ResetToBuildState:
                    for (int i = 0; i < model3Ds.Count; i++)
                    {
                        var modelInfo = model3Ds[i];
                        modelInfo.ResetToInitialState(modelInfo.GetOriginalParent().transform,
                            ModelInfo.InitialState.Build, i == model3dsLength);
                    }
                    this.ChangeObjectsHierarchyChangesNotProcessedYet();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(modelOperation), modelOperation, null);
            }
        }

        /// <summary>
        /// Colour differences under 0.001 per channel and alpha differences under 0.01 count as
        /// equal. An alpha above 0.9 switches the material to opaque and anything else to
        /// transparent, so 0.95 gives opaque and 0.5 transparent; the exact alpha is not applied.
        /// </summary>
        protected void ApplyReceivedSubOperations(VsItemState nextState, ModelInfo modelInfo, bool isLast)
        {
            VsItemState localState = modelInfo.GetCurrentState();
            ApplyReceivedTransformOperation(nextState, modelInfo, localState);

            bool coloringHappened = false;
            if (!nextState.IsVisibleDefaultValue() && localState.Visibility != nextState.Visibility)
            {
                modelInfo.ChangeVisibilityMode(nextState.IsVisible(), true, true, isLast, true, true);
                coloringHappened = true;
            }

            if (!nextState.IsCollisionDefaultValue() && localState.Collision != nextState.Collision)
            {
                modelInfo.ChangeCollisionMode(nextState.IsCollision(), true, true, isLast, true);
                coloringHappened = true;
            }
            
            if ((!nextState.IsColorDefaultValue()
                 && ((Math.Abs(localState.Color.r - nextState.Color.r) > 0.001f)
                     || (Math.Abs(localState.Color.g - nextState.Color.g) > 0.001f)
                     || (Math.Abs(localState.Color.b - nextState.Color.b) > 0.001f))))
            {
                modelInfo.TryChangeMaterialColorAndSaveState(nextState.Color, false, isLast);
                coloringHappened = true;
            }

            if (!nextState.IsTransparencyDefaultValue()
                && Math.Abs(localState.Color.a - nextState.Color.a) > 0.01f)
            {
                if (nextState.Color.a > 0.9f)
                {
                    modelInfo.TryChangeMaterialToOpaqueAndSaveState(isLast);
                    coloringHappened = true;
                }
                else
                {
                    modelInfo.TryChangeMaterialToTransparentAndSaveState(isLast);
                    coloringHappened = true;
                }
            }

            // When no visibility, collision or colour change ran, the new transform is recorded
            // here, with local values measured against the original parent.
            if (!coloringHappened)
            {
                Transform transform = modelInfo.transform;
                VsItemState state = modelInfo.GetCurrentState();
                state.SetGlobalTransform(transform);
                state.SetLocalTransform(transform, modelInfo.GetOriginalParent().transform);
                modelInfo.ChangeCurrentState(state, isLast);
            }
        }

        /// <summary>
        /// Scale is matched on x: with a target x of 2 and a current lossy x of 4, localScale is
        /// halved.
        /// </summary>
        private static void ApplyReceivedTransformOperation(VsItemState nextState, ModelInfo modelInfo, VsItemState previousState)
        {
            var initTr = modelInfo.transform;

            if (!nextState.IsPosDefaultValue(true) && previousState.GlobalPosition != nextState.GlobalPosition)
                initTr.position = nextState.GlobalPosition;

            if (!nextState.IsRotDefaultValue(true) && previousState.GlobalRotation != nextState.GlobalRotation)
                initTr.rotation = nextState.GlobalRotation;

            if (!nextState.IsScaleDefaultValue(true) && previousState.LossyScale != nextState.LossyScale)
            {
                initTr.localScale *= (nextState.LossyScale.x / initTr.lossyScale.x);
            }
        }

        #endregion

        public Model3dSerializableObjectBehaviour GetModel3DSerializable()
        {
            return m_model3dSerializableObjectBehaviour;
        }

        public void SetVignette(Library3dModelVignette library3dImportModelGroup)
        {
            m_library3dVignette = library3dImportModelGroup;
        }

        /// <summary>
        /// Unlike Clear, this keeps the item's states, saved states and session entry and only
        /// removes what was built, so the model can be built again.
        /// </summary>
        private void DestroyRepresentations()
        {
            DestroyItems();
            m_cancellationTokenSource?.Dispose();
            m_cancellationTokenSource = new CancellationTokenSource();
            m_groupsGameObjects?.Clear();
            m_itemsDisplayContextsDictionary?.Clear();
            m_loadingItemsDisplayContextsQueue?.Clear();
            m_initialItemBounds = default;
            if (m_model3dNetworkedBehaviour)
            {
                m_model3dNetworkedBehaviour.gameObject.Destroy();
            }

            m_model3dNetworkedBehaviour = null;
            m_model3dSerializableObjectBehaviour = null;
            Debug.Log("[TEST] $" + Name + "] " + m_liveState);
            // The state goes back to loading if a group is linked and to default if not, so
            // LoadElement can run again.
            this.m_liveState = this.m_itemGroupLinked == null ? LiveState.Default : LiveState.Loading;
            m_currentNbOfProcessedItem = 0;
        }

        public void SetMainDisplayContextFormation(VSDisplayContext displayContext)
        {
            m_mainDisplayContext = displayContext;
        }

        /// <summary>
        /// Cancels and destroys the main display context, then forgets it.
        /// </summary>
        private void CancelDisplay()
        {
            m_mainDisplayContext?.Cancel();
            m_mainDisplayContext?.Destroy();
            m_mainDisplayContext = null;
        }

        public void ToggleKeyplanVisibility(bool b)
        {
            IsVisibleInKeyplan = b;
            // The layer is recomputed for the floor the anchor plan currently shows.
            GlobalManager.Instance.Manager3D.SetLayerOfImportItemAccordingToTheFloor(
                GlobalManager.Instance.RoomManager.m_anchorPlan.CurrentFloor, this);
        }

        #region Segmentation

        public void AddNewSegmentationItem(VsDeSegmentationItem vsRvSegmentationItem)
        {
            if (m_segmentation3dItems.Contains(vsRvSegmentationItem))
            {
                return;
            }

            // Each new item is also given a back link to this import.
            m_segmentation3dItems.Add(vsRvSegmentationItem);
            vsRvSegmentationItem.SetImportItem(this);
        }

        public void RemoveSegmentationItem(VsDeSegmentationItem vsRvSegmentationItem)
        {
            if (!m_segmentation3dItems.Contains(vsRvSegmentationItem))
            {
                return;
            }

            m_segmentation3dItems.Remove(vsRvSegmentationItem);
        }

        public VSDisplayContext GetVsDisplayContextFromInnerFileId(int innerFileId)
        {
            foreach (VSDisplayContext refRepresentation in m_itemsDisplayContextsDictionary.Values)
            {
                // Every context target is cast to an item; a group target would throw here.
                if (((RvDEItem)refRepresentation.target).InnerFileId == innerFileId)
                {
                    return refRepresentation;
                }
            }

            return null;
        }

        public List<VsDeSegmentationItem> Segmentation3dItems => m_segmentation3dItems;

        /// <summary>
        /// True as soon as one segmentation item is registered.
        /// </summary>
        public bool IsSegmented => Segmentation3dItems.Count > 0;

        #endregion Segmentation

        #region Formation

        public FormationData GetCurrentFormationData()
        {
            return m_formationData;
        }

        public void SetFormationData(FormationData data)
        {
            m_formationData = data;
        }

        #endregion

        #region Version

        /// <summary>
        /// Changing the version changes how ApplyOperationsAsEnumerator applies states and whether
        /// UpgradeVersion runs.
        /// </summary>
        public void SetVersion(string version)
        {
            m_version = version;
        }

        public string GetVersion()
        {
            return m_version;
        }

        #endregion

        #region Gravity

        /// <summary>
        /// Stored as one byte from CURRENT_VERSION on, and applied without saving at the end of
        /// creation.
        /// </summary>
        private bool m_useGravity;
        private IEnumerator m_gravityCoroutine;
        /// <summary>
        /// Invoked once the gravity coroutine has been started, not when it ends.
        /// </summary>
        public UnityAction OnUseGravityChanged;
        /// <summary>
        /// Optional: every use goes through ?., so a missing gravity object only skips the
        /// kinematics switch.
        /// </summary>
        private GravityObject m_gravityObject;

        public bool UseGravity
        {
            get
            {
                return m_useGravity;
            }
            set
            {
                // The coroutine runs only when the value really changes.
                if(m_useGravity != value)
                    ApplyGravity(value);
            }
        }

        public void SetGravityObject(GravityObject gravityObject)
        {
            m_gravityObject = gravityObject;
            if (m_gravityObject)
            {
                m_gravityObject.SetImportItem(this);
            }
        }

        private void EnableGravityKinematics()
        {
            m_gravityObject?.EnableKinematics();
        }

        private void DisableGravityKinematics()
        {
            m_gravityObject?.DisableKinematics();
        }

        private void ApplyGravity(bool value, bool save = true)
        {
            // Turning gravity on also marks the item compacted, which makes highlights cover the
            // whole model.
            m_useGravity = value; 
            IsCompacted = m_useGravity;
            GlobalManager globalManager = GlobalManager.Instance;

            // A running change is stopped first so two runs do not overlap. The coroutine runs on
            // the GlobalManager itself, not as a child coroutine.
            if (m_gravityCoroutine != null)
                globalManager.StopCoroutine(m_gravityCoroutine);

            // Edit mode is left before the parts change mode.
            Tooltip3D.ExitEditMode(new List<VsImportItem>(){this});

            // Kinematics are on while parts change mode and off again when the model's gravity has
            // been set.
            m_gravityCoroutine = SetModelGravityCoroutine(m_useGravity, () =>
            {
                m_gravityObject?.EnableKinematics();
            }, () =>
            {
                GlobalManager.Instance.Manager3D.SetModelGravity(this, m_useGravity);
                m_gravityObject?.DisableKinematics();
            });
            globalManager.StartCoroutine(m_gravityCoroutine);
            if (save)
                GlobalManager.Instance.SessionManager.OnEditableUpdateVsImport(this,
                                                        SessionManager.ActionType.CHANGE);
            
            OnUseGravityChanged?.Invoke();
        }

        /// <summary>
        /// Both callbacks are optional. callbackAfter runs once every part has changed, which may
        /// be several frames later.
        /// </summary>
        private IEnumerator SetModelGravityCoroutine(bool useGravity, UnityAction callbackBefore = null, UnityAction callbackAfter = null)
        {
            callbackBefore?.Invoke();
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            long currentTime = System.DateTime.Now.Ticks;
            var timeSpanAllowedInOneFrame = new System.TimeSpan(0, 0, 0, 0, 5).Ticks;
            long nextTime = currentTime + timeSpanAllowedInOneFrame;
            foreach (VSDisplayContext vsRepresentation in m_itemsDisplayContextsDictionary.Values)
            {
                // Every context object needs a Model3DInfo here.
                Model3DInfo model3DInfo = vsRepresentation.Object.GetComponent<Model3DInfo>();
                model3DInfo.ChangeGravityMode(useGravity, false, true, true, true);
                if (System.DateTime.Now.Ticks >= nextTime)
                {
                    
                    yield return waitForEndOfFrame;
                    nextTime = System.DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
                }

                // With gravity off each part gets its original material back after its mode has
                // changed.
                if(useGravity == false)
                    model3DInfo.TryChangeMaterialToOriginal();
            }
            callbackAfter?.Invoke();
        }

        #endregion

        #region SmartMovement

        public void TryDisplayHighlight(Model3DInfo.TypeAffichageHighlight type, ModelItemInfo targetItem)
        {
            // A compacted model is highlighted as a whole on both holders instead of on the single
            // part.
            if (this.IsCompacted)
            {
                m_mainHolderVisible.GetComponent<GroupModel3dInfo>().TryDisplayHighlight(type);
                m_mainHolderHidden.GetComponent<GroupModel3dInfo>().TryDisplayHighlight(type);
            }
            else
            {
                targetItem.TryDisplayHighlight(type);
            }
        }

        /// <summary>
        /// Mirrors TryDisplayHighlight: a compacted model is cleared on both holders, otherwise
        /// only the target part.
        /// </summary>
        public void TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight type, ModelItemInfo targetItem)
        {
            if (this.IsCompacted)
            {
                m_mainHolderVisible.GetComponent<GroupModel3dInfo>().TryUnDisplayHighlight(type);
                m_mainHolderHidden.GetComponent<GroupModel3dInfo>().TryUnDisplayHighlight(type);
            }
            else
            {
                targetItem.TryUnDisplayHighlight(type);
            }
        }

        #endregion
    }
}
