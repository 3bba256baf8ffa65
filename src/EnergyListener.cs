/*
 * Fills an energy bar. On Start it registers with the GUI and with the local hero's health bar,
 * which then push fill fractions through updateEnergy.
 */
using UnityEngine;

    // classes: EnergyListener, The, XmlSprite
    public class EnergyListener : MonoBehaviour
    {

        private UISprite uiSprite;
        private XmlSprite uiSpriteXml;

        void Awake()
        {
            uiSprite = transform.GetComponent<UISprite>();
            uiSpriteXml = transform.GetComponent<XmlSprite>();
        }

        // Use this for initialization
        void Start()
        {
            if (The.gameLogic.gui != null)
            {
                The.gameLogic.gui.energyListener = this;
            }
            setHero();
        }

        /// <summary>
        /// It can be called again to attach to a later hero; with no hero it does nothing.
        /// </summary>
        public void setHero()
        {
            if (The.Players.Local.Hero != null)
            {
                The.Players.Local.Hero.healthBar.energyListener = this;
            }
        }

        public void updateEnergy(float hpPercent)
        {
            // Either sprite type may be absent, and each one that is present gets the same value.
            if (uiSprite != null)
            {
                uiSprite.fillAmount = hpPercent;
            }

            if (uiSpriteXml != null)
            {
                uiSpriteXml.fillAmount = hpPercent;
            }
        }
    }
