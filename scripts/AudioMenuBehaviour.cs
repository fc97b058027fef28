using UnityEngine;
using UnityEngine.UI;

public class AudioMenuBehaviour : MonoBehaviour
{
   // Etat du panel principal, vrai pour le déroulé, faux pour le re-plié
   [Tooltip("true for unfolded, false for folded")]
   [SerializeField] private bool m_state;

   // Le bouton pour cacher ou dérouler le panel principal des HUD Audio
   [SerializeField] private RectTransform hideOrDisplayButton;

   // Position x de déroulement et de repli du panel
   [SerializeField] private float enabledXPos;
   [SerializeField] private float disabledXPos;

   private float displacementFloat;

   private bool vrOrDesktop;

   private float zDisplacementForVr =  75f; // only used for vr
   private Vector3 displacementVector;
   
   
   /// <summary>
   /// Each toggle moves the button by displacementVector and turns it 180 degrees, so it stays at
   /// the panel's edge.
   /// </summary>
   public void ChangeState()
   {

      // Ne fait rien si :
      //    Aucun joueur n'a son audio HUD d'actif
      //    Panel desactivé
      if (!NotificationManager.Get().HasAudioToDisplay() 
          || !gameObject.activeInHierarchy)
      {
         return;
      }

      // Flipping before branching makes each call undo the previous one exactly, and the button
      // returns to where it started.
      m_state = !m_state;
      
      // Déplie ou rabat le panel avec ses HUDs en fonction de son état
      if (m_state)
      {
         NotificationManager.Get().DisplayAudios();
         
         // déplace le bouton du hud avec le panel
         hideOrDisplayButton.localPosition += displacementVector;
         //Change l'apparence du bouton
         hideOrDisplayButton.RotateAround(hideOrDisplayButton.position, hideOrDisplayButton.forward, 180); 
      }
      else
      {
         NotificationManager.Get().HideAudios();
         
         // déplace le bouton du hud avec le panel
         hideOrDisplayButton.localPosition -= displacementVector;
         //Change l'apparence du bouton
         hideOrDisplayButton.RotateAround(hideOrDisplayButton.position, hideOrDisplayButton.forward, -180);
      }
   }

   /**
    * Quand le joeur rejoint une partie, cette fonction est appelée afin de calculer les paramètres de déplacement !
    */
   public void OnInstantiation(float startingPos, float widthOfHUD, bool isVrOrDesktop)
   {
      vrOrDesktop = isVrOrDesktop;
      disabledXPos = startingPos;
      // The fold distance is 60% of the HUD width. For example, a HUD 200 wide moves the button by
      // 120.
      displacementFloat = widthOfHUD * 0.6f;

      // On calcule aussi la position du boutons deroulant le HUD selon si on est sur desktop ou vr.
      if (isVrOrDesktop)
      {
         // position relative de base au panel Audio
         Vector3 pos = hideOrDisplayButton.localPosition;

         bool isParentActive = gameObject.activeInHierarchy; 
         
         // si le hud est visible, positionner le bouton en fonction de la taille du hud
         // sinon se mettre prêt du panel
         float x = isParentActive? disabledXPos + displacementFloat : disabledXPos;
         // In VR the unfolded button also sits 75 forward along z, the same as
         // displacementVector.z.
         float z = isParentActive ? zDisplacementForVr : 0;
         
         hideOrDisplayButton.localPosition = new Vector3(x, pos.y, pos.z + z);
         
         // Uses the same offsets as the initial placement, so folding brings the button back to
         // disabledXPos with no z offset.
         displacementVector = new Vector3(displacementFloat, 0, zDisplacementForVr);
      }
      else
      {
         // position relative de base au panel Audio
         Vector2 pos = hideOrDisplayButton.anchoredPosition;

         bool isParentActive = gameObject.activeInHierarchy;
         
         // si le hud est visible, positionner le bouton en fonction de la taille du hud
         // sinon se mettre prêt du panel
         float x = isParentActive? disabledXPos + displacementFloat : disabledXPos;
         
         hideOrDisplayButton.anchoredPosition = new Vector2(x, pos.y);
         
         // Desktop moves only along x, so z stays 0.
         displacementVector = new Vector3(displacementFloat, 0, 0);
      }
      
      // Quand le prefab est instantié, un prefab existant est déjà déroulé donc il 
      // faut le faire aussi maintenant ici !
      if (gameObject.activeInHierarchy)
      {
         // An active panel starts unfolded, so the state and the button's turned appearance must
         // agree before the first toggle.
         m_state = true;
         
         hideOrDisplayButton.RotateAround(hideOrDisplayButton.position, hideOrDisplayButton.forward, 180); 
      }

      hideOrDisplayButton.gameObject.SetActive(true); 
   }

   /// <summary>
   /// Undoes the unfolded offset and turn before hiding, so the button is left in its folded pose.
   /// </summary>
   public void OnLeavingMulti()
   {
      // si le panel était déroullé, alors il faut le replier !
      if (m_state)
      {
         // déplace le bouton du hud avec le panel
         hideOrDisplayButton.localPosition -= displacementVector;
         //Change l'apparence du bouton
         hideOrDisplayButton.RotateAround(hideOrDisplayButton.position, hideOrDisplayButton.forward, -180); 
      }
      
      hideOrDisplayButton.gameObject.SetActive(false);
      m_state = false;
   }

   public void ForceOpenMenu()
   {
      // On le déborde si il est fermé ! Pas besoin de fermer le panel sinon
      if (!m_state && gameObject.activeInHierarchy && hideOrDisplayButton.gameObject.activeInHierarchy)
      {
         // déplace le bouton du hud avec le panel
         hideOrDisplayButton.localPosition += displacementVector;
         //Change l'apparence du bouton
         hideOrDisplayButton.RotateAround(hideOrDisplayButton.position, hideOrDisplayButton.forward, 180);
         
         m_state = true;
      }
   }
}
