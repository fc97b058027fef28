/*
 * Describes the starting state that a scenario step forces on one actionnable, and persists it.
 * SetupGroups wraps a SetupGroupBoolean or SetupGroupFloat, and before serialization flattens it
 * into SetupGroupSerializer: the type, the target's name and the state as a float. Hydrate
 * rebuilds the group by finding that target by name, Setup applies the state through ForceState
 * with true, and ClearGroup calls ForceState with false. Boolean states become 1 or 0 for float
 * and pair actionnables, float states are duplicated for pairs, and a float state on a boolean
 * actionnable throws NotSupportedException.
 */
using System;
using System.Linq.Expressions;
using Script.General.Managers;
using Script.Interaction.InteractiveSystem.Scenario;
using UnityEngine;
using UnityEngine.Serialization;
using ValueDropdownItem = Sirenix.OdinInspector.ValueDropdownItem;

namespace Script.Interaction.InteractiveSystem.Scenario
{
    [Serializable]
    public class SetupGroup
    {
        public GeneralActionnable Trigger;
        public float threshold;
    }

    [Serializable]
    public class SetupGroups : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Copied into the serializer as its Type; Hydrate uses that stored type, not the group's
        /// class, to decide which group to rebuild.
        /// </summary>
        [SerializeField]
        protected GroupVariableTypes m_type = GroupVariableTypes.Bool;

        public GeneralSetupGroup group;

        /// <summary>
        /// Persisted form of group; Hydrate rebuilds group from it.
        /// </summary>
        [HideInInspector]
        public SetupGroupSerializer Group4Serialization;

        /// <summary>
        /// Group4Serialization is replaced only when a target name was found, so a group with no
        /// target keeps the data stored before. Example: a SetupGroupBoolean with State true on a
        /// target named Pump1 stores Type from m_type, ActionnableName Pump1 and State 1.0.
        /// </summary>
        public void OnBeforeSerialize()
        {
            SetupGroupSerializer serializer = new SetupGroupSerializer();
            switch (group)
            {
                case SetupGroupBoolean setupGroup:
                {
                    serializer.Type = m_type;
                    serializer.ActionnableName = setupGroup.Actionnable?.Name;
                    serializer.State = setupGroup.State ? 1.0f : 0.0f;
                    break;
                }
                case SetupGroupFloat setupGroup:
                {
                    serializer.Type = m_type;
                    serializer.ActionnableName = setupGroup.Actionnable?.Name;
                    serializer.State = setupGroup.State;
                    break;
                }
            }
            if (serializer.ActionnableName != null) Group4Serialization = serializer;
        }
        public void OnAfterDeserialize()
        {
            
        }
        
        /// <summary>
        /// If no GameObject has the stored name, or it lacks a GeneralActionnable, the group gets a
        /// null target, and Setup and ClearGroup then log an error instead of throwing. A stored
        /// State above 0.5 becomes true for boolean groups; an unrecognised Type leaves group as it
        /// was.
        /// </summary>
        public void Hydrate()
        {
            GameObject actionnable = GameObject.Find(Group4Serialization.ActionnableName!);
            GeneralActionnable gActionnable = null;
            if (actionnable)
            {
                gActionnable = actionnable.GetComponent<GeneralActionnable>();
            }
            
            switch (Group4Serialization.Type)
            {
                case GroupVariableTypes.Bool:
                    group = new SetupGroupBoolean(gActionnable, Group4Serialization.State > 0.5f);
                    break;
                case GroupVariableTypes.Float:
                    group = new SetupGroupFloat(gActionnable, Group4Serialization.State);
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the group's type and the target's value type, passing false as the first
        /// ForceState argument. A target of an unsupported actionnable type throws and a missing
        /// target only logs; a group that is neither boolean nor float, null included, throws.
        /// </summary>
        public void ClearGroup()
        {
            switch (group)
            {
                case SetupGroupBoolean setupGroup:
                {
                    var generalActionnable = setupGroup.Actionnable;
                    switch (generalActionnable)
                    {
                        case Actionnable<bool> binaryActionnable:
                            binaryActionnable.ForceState(false, setupGroup.State);
                            break;
                        case Actionnable<float> floatActionnable:
                            floatActionnable.ForceState(false, setupGroup.State ? 1.0f : 0.0f);
                            break;
                        case Actionnable<(float, float)> floatPairActionnable:
                            floatPairActionnable.ForceState(false, setupGroup.State ? (1.0f, 1.0f) : (0.0f, 0.0f));
                            break;
                        default:
                            if (generalActionnable)
                            {
                                throw new ArgumentOutOfRangeException(nameof(generalActionnable));
                            }
                            else
                            {
                                Debug.LogError("Actionnable is null (Hasn't been set or is not found.");
                            }
                            break;
                    }

                    break;
                }
                case SetupGroupFloat setupGroup:
                {
                    var generalActionnable2 = setupGroup.Actionnable;
                    switch (generalActionnable2)
                    {
                        case Actionnable<bool> _:
                            throw new NotSupportedException();
                        case Actionnable<float> floatActionnable:
                            floatActionnable.ForceState(false, setupGroup.State);
                            break;
                        case Actionnable<(float, float)> floatPairActionnable:
                            floatPairActionnable.ForceState(false, (setupGroup.State, setupGroup.State));
                            break;
                        default:
                            if (generalActionnable2)
                            {
                                throw new ArgumentOutOfRangeException(nameof(generalActionnable2));
                            }
                            else
                            {
                                Debug.LogError("Actionnable is null (Hasn't been set or is not found.");
                            }
                            break;
                    }

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(group));
            }
        }
        
        /// <summary>
        /// Same dispatch as ClearGroup, but passes true to ForceState. Example: a SetupGroupFloat
        /// with State 0.3 forces (0.3, 0.3) on a pair actionnable and throws NotSupportedException
        /// on a boolean one.
        /// </summary>
        public void Setup()
        {
            switch (group)
            {
                case SetupGroupBoolean setupGroup:
                {
                    var generalActionnable = setupGroup.Actionnable;
                    switch (generalActionnable)
                    {
                        case Actionnable<bool> binaryActionnable:
                            binaryActionnable.ForceState(true, setupGroup.State);
                            break;
                        case Actionnable<float> floatActionnable:
                            floatActionnable.ForceState(true, setupGroup.State ? 1.0f : 0.0f);
                            break;
                        case Actionnable<(float, float)> floatPairActionnable:
                            floatPairActionnable.ForceState(true, setupGroup.State ? (1.0f, 1.0f) : (0.0f, 0.0f));
                            break;
                        default:
                            if (generalActionnable)
                            {
                                throw new ArgumentOutOfRangeException(nameof(generalActionnable));
                            }
                            else
                            {
                                Debug.LogError("Actionnable is null (Hasn't been set or is not found.");
                            }
                            break;
                    }

                    break;
                }
                case SetupGroupFloat setupGroup:
                {
                    var generalActionnable2 = setupGroup.Actionnable;
                    switch (generalActionnable2)
                    {
                        case Actionnable<bool> _:
                            throw new NotSupportedException();
                        case Actionnable<float> floatActionnable:
                            floatActionnable.ForceState(true, setupGroup.State);
                            break;
                        case Actionnable<(float, float)> floatPairActionnable:
                            floatPairActionnable.ForceState(true, (setupGroup.State, setupGroup.State));
                            break;
                        default:
                            if (generalActionnable2)
                            {
                                throw new ArgumentOutOfRangeException(nameof(generalActionnable2));
                            }
                            else
                            {
                                Debug.LogError("Actionnable is null (Hasn't been set or is not found.");
                            }
                            break;
                    }

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(group));
            }
        }

        /// <summary>
        /// Flat record Unity can serialize; a boolean state is stored as 1.0 or 0.0.
        /// </summary>
        [Serializable]
        public struct SetupGroupSerializer
        {
            public GroupVariableTypes Type;
            public string ActionnableName;
            public float State;
        }
    }


    /// <summary>
    /// Common base so SetupGroups.group can hold either value type; Actionnable is the target whose
    /// state is forced.
    /// </summary>
    [Serializable]
    public abstract class GeneralSetupGroup
    {
        [Tooltip("Choose the target element")]
        public GeneralActionnable Actionnable;
    }

    /// <summary>
    /// Typed base pairing a target with the value to force on it.
    /// </summary>
    [Serializable]
    public abstract class SetupGroup<T> : GeneralSetupGroup
    {
        [Tooltip("Set the desired value")]
        public T State;

        protected abstract void SetupValue(T value);
        
        protected virtual Color ValueColor()
        {
            return Color.white;
        }
    }

    [Serializable]
    public class SetupGroupBoolean : SetupGroup<bool>
    {
        public SetupGroupBoolean() { }
        public SetupGroupBoolean(GeneralActionnable actionnable, bool state)
        {
            Actionnable = actionnable;
            State = state;
        }

        protected override void SetupValue(bool value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asks the target for the label of this state, turning true and false into 1 and 0, or a
        /// pair of them, for non-boolean targets. Returns a fixed placeholder when no target is set
        /// and throws for any other actionnable type.
        /// </summary>
        private string GetLabelForType()
        {
            string toReturn;
            switch (Actionnable)
            {
                case Actionnable<bool> binaryActionnable:
                    toReturn = binaryActionnable.GetStateLabel(State);
                    break;
                case Actionnable<float> floatActionnable:
                    toReturn = floatActionnable.GetStateLabel(State ? 1.0f : 0.0f);
                    break;
                case Actionnable<(float, float)> floatPairActionnable:
                    toReturn = floatPairActionnable.GetStateLabel(State ? (1.0f, 1.0f) : (0.0f, 0.0f));
                    break;
                default:
                    if (!Actionnable)
                    {
                        return "Aucune cible";
                    }
                    else throw new ArgumentOutOfRangeException(nameof(Actionnable));
            }
            return toReturn;
        }
        
        protected override Color ValueColor()
        {
            return State ? Color.green : Color.red;
        }
    }

    [Serializable]
    public class SetupGroupFloat : SetupGroup<float>
    {
        public SetupGroupFloat() { }
        public SetupGroupFloat(GeneralActionnable actionnable, float state)
        {
            Actionnable = actionnable;
            State = state;
        }

        protected override void SetupValue(float value)
        {
            
        }
        
        /// <summary>
        /// Green when State exceeds 0.5, red otherwise, so exactly 0.5 is red.
        /// </summary>
        protected override Color ValueColor()
        {
            return State > 0.5f ? Color.green : Color.red;
        }
    }
}
