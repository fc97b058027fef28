/*
 * Drives the keyplan camera's orthographic zoom from a linear drive slider. Slider value 0 gives
 * the default size and 1 gives the minimum size. The default size is taken from the displayed
 * plan's sprite at initialisation and again whenever the key plan raises OnPlanChanged. A static
 * event shared by every instance calls RepositionGameObject on each enabled instance's linear
 * drive whenever any instance updates its slider.
 */
using Script.Interaction.SelectionSystem;
using Script.Util;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;
using VS.Util;

namespace CYLARIA.Interaction
{
	public class KeyplanSlideCameraFov : MonoBehaviour
	{
		[SerializeField] protected Camera m_camera;
		[SerializeField] protected VSLinearDrive linearDrive;

		[SerializeField] private KeyPlanBehaviour keyPlanBehaviour;
		[SerializeField] private float m_defaultOrthoSize = 130;
		private GameObject m_keyplanCamera;
		[SerializeField] private float m_minOrthoSize = 5;

		/// <summary>
		/// Static, so a change on any instance notifies the drives of all enabled instances.
		/// </summary>
		private static UnityAction s_onSliderChanged;

		private void OnEnable()
		{
			Initialize();

			s_onSliderChanged += linearDrive.RepositionGameObject;
		}
		
		private void OnDisable()
		{
			if (keyPlanBehaviour)
				keyPlanBehaviour.OnPlanChanged -= PlanChanged;

			s_onSliderChanged -= linearDrive.RepositionGameObject;
		}

		private void Start()
		{
			Initialize();
		}

		/// <summary>
		/// Runs in both OnEnable and Start, and replaces the serialized camera with the one on the
		/// object named KeyplanCamera.
		/// </summary>
		private void Initialize()
		{
			m_keyplanCamera = GameObject.Find("KeyplanCamera");
			m_camera = m_keyplanCamera.GetComponent<Camera>();

			if (keyPlanBehaviour)
				keyPlanBehaviour.OnPlanChanged += PlanChanged;

			if (!keyPlanBehaviour)
			{
				DebugUtil.Log(LogType.Log, "No KeyPlanBehaviour found");
			}
			else if (!keyPlanBehaviour.AnchorPlan)
			{
				DebugUtil.Log(LogType.Log, "No AnchorPlan found");
			}
			else
			{
				var firstPlan = keyPlanBehaviour.AnchorPlan.DisplayedPlan;
				if (firstPlan)
				{
					m_defaultOrthoSize = GetBestFit(firstPlan);
				}
			}

			// When no plan is found, the serialized default size stays in place.
			m_camera.orthographicSize = m_defaultOrthoSize;
			UpdateSliderValue(linearDrive.linearMapping.value, null);
		}

		public void UpdateSliderValue(float value, Hand hand)
		{
			if (!m_camera) return;

			linearDrive.linearMapping.value = value;
			// Interpolates from the default to the minimum size. For example, with the defaults of
			// 130 and 5, a value of 0.5 gives 67.5.
			m_camera.orthographicSize =
				Mathf.Lerp(m_defaultOrthoSize, m_minOrthoSize, linearDrive.linearMapping.value);
			s_onSliderChanged?.Invoke();
		}

		public void UpdateFromSliderValue(float value)
		{
			if (!m_camera) return;

			linearDrive.linearMapping.value = value;
			m_camera.orthographicSize =
				Mathf.Lerp(m_defaultOrthoSize, m_minOrthoSize, linearDrive.linearMapping.value);
			s_onSliderChanged?.Invoke();
		}



		/// <summary>
		/// Updates only the default size. The camera keeps its current size until the next slider
		/// update.
		/// </summary>
		public void PlanChanged(GameObject anchorPlanDisplayedPlan)
		{
			if (!anchorPlanDisplayedPlan) return;

			//Update default ortho camera value;
			m_defaultOrthoSize = GetBestFit(anchorPlanDisplayedPlan);
		}

		private static float GetBestFit(GameObject anchorPlanDisplayedPlan)
		{
			return anchorPlanDisplayedPlan.GetComponent<SpriteRenderer>().GetBestFittingOrthoSize();
		}
	}
}
