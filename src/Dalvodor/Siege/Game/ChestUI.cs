/*
 * Swaps a chest between its open and closed images and can gray out the closed image. The sprite
 * and Image it exposes always come from the closed image, even while the open one is showing.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ChestUI : MonoBehaviour
    {
        public ChestRarity rarity;
        public GameObject imageOpen;
        public GameObject imageClosed;
        public GameObject[] disableWhenGray;
        
        public bool isGray { get; set; }

        public void ShowChestOpen()
        {
            imageClosed.SetActive(false);
            imageOpen.SetActive(true);
        }

        public void ShowChestClosed()
        {
            imageClosed.SetActive(true);
            imageOpen.SetActive(false);
        }

        public Sprite GetImageSprite()
        {
            return imageClosed.GetComponent<Image>().sprite;
        }
        
        public Image GetImage()
        {
            return imageClosed.GetComponent<Image>();
        }

        public void SetGrayscale(bool setGray)
        {
            // Graying sets the closed image's material from the shared SpriteManager and hides
            // every listed object. Clearing it sets the material to null, which returns the Image
            // to its default material, and re-shows all the listed objects whatever state they
            // were in before.
            if(setGray)
            {
                isGray = true;
                GetImage().material = SpriteManager.instance.grayscaleMat;
                foreach(var obj in disableWhenGray)
                {
                    obj.SetActive(false);
                }
            }
            else
            {
                isGray = false;
                GetImage().material = null;
                foreach(var obj in disableWhenGray)
                {
                    obj.SetActive(true);
                }
            }
        }
    }
}
