/*
 * Drives scene tools by voice. Start loads a grammar file from streaming assets into a
 * GrammarRecognizer, starts it and subscribes OnPhraseRecognized. Each recognized phrase has its
 * semantic meanings copied into a key-to-values dictionary and is dropped when rejected or lacking
 * an "activated" key; otherwise its "command" value and optional first "args" value go to
 * HandleVoiceCommand. Commands switch between white room and point cloud, show or remove a plan
 * tablet and a PDF viewer in front of the headset, toggle a measuring tool and set axis
 * constraints, with VR and desktop handled separately. The recognizer is disposed in OnDisable.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.General;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Windows.Speech;
using Valve.VR.InteractionSystem;


namespace Script
{
    public class GrammarRecognizerTest : MonoBehaviour
    {
        private PhraseRecognizer m_grammarRecognizer;
        private GameObject m_tablePlan;
        private GameObject m_tablePid;
        /// <summary>
        /// Spawned 3D measure instance; while it exists, a second "on" spawns nothing.
        /// </summary>
        private GameObject m_measureTool;
        private UserManager m_userManager;
        private GameObject obj_pdfViewer;
        
        /// <summary>
        /// Desktop measure used for axis constraints outside VR; the three GameObject fields below
        /// are prefabs instantiated under the player.
        /// </summary>
        [SerializeField] private MeasureCreationBehaviour m_2dMeasure;
        [SerializeField] private GameObject m_planTablet;
        [SerializeField] private GameObject m_3dMeasure;
        [SerializeField] private GameObject m_pdfViewer;


        // Start is called before the first frame update
        private void Start()
        {
            string grammarPath = Path.Combine(Application.streamingAssetsPath, "Voice/VoiceGrammar.xml");
            m_grammarRecognizer = new GrammarRecognizer(grammarPath);
            m_grammarRecognizer.Start();
            m_grammarRecognizer.OnPhraseRecognized += OnPhraseRecognized;
            m_userManager = GlobalManager.Instance.UserManager;
        }

        private void OnPhraseRecognized(PhraseRecognizedEventArgs phrase)
        {
            Dictionary<string, string[]> semantics = CreateDictionaryFromMeanings(phrase);

            if (!CheckValidity(phrase, semantics))
                return;

            // Only the first value of the command key is used.
            string command = semantics["command"][0];

            // args is optional: when absent it stays null and HandleVoiceCommand treats the
            // argument as empty.
            semantics.TryGetValue("args", out string[] args);

            HandleVoiceCommand(command, args);
        }

        private bool CheckValidity(PhraseRecognizedEventArgs phrase, Dictionary<string, string[]> semantics)
        {
            if (phrase.confidence == ConfidenceLevel.Rejected)
                return false;
            
            // A null dictionary means the phrase had no semantic meanings, so it is ignored.
            return semantics != null && semantics.ContainsKey("activated");
        }


        private Dictionary<string, string[]> CreateDictionaryFromMeanings(PhraseRecognizedEventArgs phrase)
        {
            if (phrase.semanticMeanings == null)
            {
                return null;
            }

            Dictionary<string, string[]> semantics = new Dictionary<string, string[]>();
            foreach (SemanticMeaning semanticMeaning in phrase.semanticMeanings)
            {
                // Dictionary.Add throws ArgumentException if the grammar yields the same key twice
                // for one phrase.
                semantics.Add(semanticMeaning.key, semanticMeaning.values.ToArray());
            }


            return semantics;
        }

        /// <summary>
        /// Splits constraint commands: "contrainteX" becomes ["contrainte", "X"], taking the axis
        /// from the last character; any command not containing "contrainte" is returned alone as a
        /// one-item list.
        /// </summary>
        private List<string> IsContrainte(string voiceCommand)
        {
            List<string> commandList = new List<string>();

            if (voiceCommand.Contains("contrainte"))
            {
                commandList.Add("contrainte");
                commandList.Add(voiceCommand.Substring(voiceCommand.Length - 1, 1));
            }
            else
                commandList.Add(voiceCommand);

            return commandList;
        }

        private void HandleVoiceCommand(string voiceCommand, string[] args)
        {
            // With no args the argument stays empty, so plan, contrainte, mesure and pid, which
            // only react to "on" or "off", do nothing.
            string argument = "";
            if (args != null)
            {
                argument = args[0];
            }

            List<string> commandList = IsContrainte(voiceCommand);

            switch (commandList[0])
            {
                // The guards make both commands call the same toggle only when it changes mode:
                // "pointCloud" while already in point cloud mode, or "home" while already in the
                // white room, matches no case and does nothing.
                case "pointCloud" when AppState.GetApplicationMode() != AppState.PossibleStates.POINT_CLOUD_MODE:
                case "home" when AppState.GetApplicationMode() != AppState.PossibleStates.WHITE_ROOM:
                    m_userManager.SwitchBetweenWhiteRoomAndPointCloud();
                    break;
                case "plan":
                    PlanOnOff(argument);
                    break;
                case "contrainte":
                    // commandList[1] is the axis letter split off by IsContrainte.
                    SwitchConstraints(commandList[1], argument, InputManager.IsVRMode());
                    break;
                case "mesure":
                    SwitchMesure(argument, InputManager.IsVRMode());
                    break;
                case "pid":
                    PidOnOff(argument);
                    break;
            }
        }

        /// <summary>
        /// Shows or removes the PDF viewer. "on" spawns it, or moves the existing one, one unit
        /// ahead of the headset, parented to the player and facing the view direction. "off"
        /// destroys it, and a later "on" then spawns a new instance because Unity treats destroyed
        /// objects as null.
        /// </summary>
        private void PidOnOff(string argument)
        {
            if (argument.Equals("on"))
            {
                Transform representativeCamera = VSPlayer.Instance.hmdTransform;

                Vector3 rotation = representativeCamera.forward;
                Vector3 position = representativeCamera.position + rotation * 1;

                if (!m_tablePid)
                    m_tablePid = Instantiate(m_pdfViewer, position, Quaternion.identity,
                        VSPlayer.Instance.transform);
                else
                    m_tablePid.transform.position = position;

                m_tablePid.transform.forward = rotation;
                return;
            }

            if (!argument.Equals("off")) return;
            if (!m_tablePid) return;
            Destroy(m_tablePid);
            
        }

        private void SwitchMesure(string argument, bool isVR)
        {
            if (argument.Equals("on"))
            {
                // In VR the tool is spawned like the tablets; outside VR both "on" and "off" only
                // set InputManager.KeyLIsDown to true.
                if (isVR)
                {
                    if (!m_3dMeasure)
                        return;
                    // Unity's overloaded null check also counts a destroyed tool as null, so "on"
                    // works again after "off".
                    if (m_measureTool != null)
                        return;

                    Transform k_representativeCamera = VSPlayer.Instance.hmdTransform;

                    Vector3 k_rotation = k_representativeCamera.forward;
                    // One unit along the headset's forward vector.
                    Vector3 k_position = k_representativeCamera.position + k_rotation * 1;

                    m_measureTool = Instantiate(m_3dMeasure, k_position, Quaternion.identity,
                        VSPlayer.Instance.transform);
                    m_measureTool.transform.forward = k_rotation;
                }
                else
                    InputManager.KeyLIsDown = true;
            }
            else if (argument.Equals("off"))
            {
                if (isVR)
                {
                    if (m_measureTool == null)
                        return;
                    
                    Destroy(m_measureTool);
                }
                else
                    InputManager.KeyLIsDown = true;
            }
        }

        private MeasureCreationBehaviour.AXIS GetAxisFromString(string axis)
        {
            MeasureCreationBehaviour.AXIS axisRet = MeasureCreationBehaviour.AXIS.Default;
            // Upper-casing accepts "x" as well as "X"; any other text logs an error and returns
            // AXIS.Default, which the caller still passes to SetConstraints.
            switch (axis.ToUpper())
            {
                case "X":
                    axisRet = MeasureCreationBehaviour.AXIS.X;
                    break;
                case "Y":
                    axisRet = MeasureCreationBehaviour.AXIS.Y;
                    break;
                case "Z":
                    axisRet = MeasureCreationBehaviour.AXIS.Z;
                    break;
                default:
                    Debug.LogError("Invalid axis");
                    break;
            }

            return axisRet;
        }

        private void SwitchConstraints(string axis, string argument, bool isVR)
        {
            MeasureCreationBehaviour.AXIS axisRet = GetAxisFromString(axis);
            Debug.Log(argument);
            if (argument.Equals("on"))
            {
                if (isVR)
                {
                    // In VR the constraint goes through SetConstraints called on the type with the
                    // player's right hand; outside VR it goes to the assigned 2D measure, and
                    // nothing happens if none is assigned.
                    MeasureCreationBehaviour.SetConstraints(true, axisRet, VSPlayer.Instance.rightHand);
                }
                else
                {
                    if (!m_2dMeasure) return;
                    m_2dMeasure.SetConstraints(true, axisRet);
                }
            }
            else if (argument.Equals("off"))
            {
                if (isVR)
                {
                    MeasureCreationBehaviour.SetConstraints(false, axisRet, VSPlayer.Instance.rightHand);
                }
                else
                {
                    if (!m_2dMeasure) return;
                    m_2dMeasure.SetConstraints(false, axisRet);
                }
            }
        }

        /// <summary>
        /// Same on/off pattern as PidOnOff, applied to the plan tablet prefab and m_tablePlan.
        /// </summary>
        private void PlanOnOff(string argument)
        {
            if (argument.Equals("on"))
            {
                Transform representativeCamera = VSPlayer.Instance.hmdTransform;

                Vector3 rotation = representativeCamera.forward;
                Vector3 position = representativeCamera.position + rotation * 1;

                if (!m_tablePlan)
                    m_tablePlan = Instantiate(m_planTablet, position, Quaternion.identity,
                        VSPlayer.Instance.transform);
                else
                    m_tablePlan.transform.position = position;

                m_tablePlan.transform.forward = rotation;
                return;
            }

            if (!argument.Equals("off")) return;
            if (!m_tablePlan) return;
            Destroy(m_tablePlan);
        }


        private void OnDisable()
        {
            // The null-conditional call covers the recognizer never having been created in Start.
            m_grammarRecognizer?.Dispose();
        }
    }
}
