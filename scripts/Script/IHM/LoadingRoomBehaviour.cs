/*
 * Fills a loading screen: three RawImages get textures from files or from callers, each resized to
 * keep its texture's aspect ratio, and two text fields get titles. Progress and camera handling
 * are passed on to a LaunchingBehaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;
using System.IO;
using System.Collections.Generic;

namespace Script.IHM
{


    public class LoadingRoomBehaviour : MonoBehaviour
    {
        [SerializeField] private RawImage m_customerLogo;
        [SerializeField] private RawImage m_evvalixLogo;
        [SerializeField] private RawImage m_siteImage;
        [SerializeField] private TextMeshProUGUI m_mainTitle;
        [SerializeField] private TextMeshProUGUI m_secondaryTitle;
        [SerializeField] private LaunchingBehaviour m_launchingBehaviour; 


        public void SetImages(FileInfo customerLogo, FileInfo siteImage, FileInfo evvalixLogo)
        {
            // VSImageReader reads each file by its full path, and the result is shown with the
            // aspect fit below.
            SetTextureToRawImage(m_customerLogo, VSImageReader.ReadImageToTexture2D(customerLogo.FullName));
            SetTextureToRawImage(m_evvalixLogo, VSImageReader.ReadImageToTexture2D(evvalixLogo.FullName));
            SetTextureToRawImage(m_siteImage, VSImageReader.ReadImageToTexture2D(siteImage.FullName));
        }

        public void InitializeProgressBar()
        {
            if ((bool)m_launchingBehaviour && m_launchingBehaviour.enabled)
            {
                m_launchingBehaviour.Initialize();
            }
        }

        public void Disable()
        {
            m_launchingBehaviour.DisableInitializationCamera();
           
        }


        public void SetTextureToRawImage(RawImage raw, Texture tex)
        {
            raw.texture = tex;
            SetCorrectImageRatio(raw, tex);
        }

        public void SetCustomerLogo(Texture customerLogo)
        {
            m_customerLogo.texture = customerLogo;
            SetCorrectImageRatio(m_customerLogo, m_customerLogo.texture);
        }


        public void SetEvvalixLogo(Texture evvalixLogo)
        {
            m_evvalixLogo.texture = evvalixLogo;
            SetCorrectImageRatio(m_evvalixLogo, m_evvalixLogo.texture);
        }

        public void SetSiteImage(Texture siteImage)
        {
            m_siteImage.texture = siteImage;
            SetCorrectImageRatio(m_siteImage, m_siteImage.texture);
        }

        public void SetTitles(List<string> titles)
        {
            // Expects at least one title, since an empty list throws at titles[0]; a third or
            // later entry is not shown.
            m_mainTitle.text = titles[0];
            if (titles.Count > 1)
            {
                m_secondaryTitle.text = titles[1];
            }
        }

        /// <summary>
        /// Fits the texture's aspect inside the current rect size: portrait textures keep the rect
        /// height and get a narrower width, others keep the width and get a new height. Example: a
        /// 200x100 rect with a 400x800 texture gives width 100 * 400 / 800 = 50, so sizeDelta is
        /// (50, 100); an 800x400 texture gives height 200 * 400 / 800 = 100.
        /// </summary>
        private void SetCorrectImageRatio(RawImage image, Texture tex)
        {
            Rect rect = image.gameObject.GetComponent<RectTransform>().rect;

            if (tex.height > tex.width)
            {
                float desiredWidth = rect.height * tex.width / tex.height;
                image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(desiredWidth, rect.height);
                return;
            }

            float desiredHeight = rect.width * tex.height / tex.width;
            image.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width, desiredHeight);
        }
    }
}
