/*
 * Shows a health fraction as the fill amount of whichever of UISprite and XmlSprite sit on the
 * same object. It also hands itself to the game GUI and to the local hero's health bar as their
 * hpListener.
 */
using UnityEngine;

public class HPListener : MonoBehaviour
{
    private UISprite uiSprite;
    private XmlSprite uiSpriteXml;
    /// <summary>
    /// Starts full; Resize reapplies the last value after registering again.
    /// </summary>
    private float lastHpPercent = 1f;

    void Awake()
    {
        uiSprite = transform.GetComponent<UISprite>();
        uiSpriteXml = transform.GetComponent<XmlSprite>();
    }

    void Start()
    {
        if (The.gameLogic != null && The.gameLogic.gui != null)
        {
            The.gameLogic.gui.hpListener = this;
        }
        SetHero();
    }

    public void SetHero()
    {
        // If no local hero exists yet, nothing is set; a later SetHero or Resize can register it.
        if (The.Players != null && The.Players.Local != null && The.Players.Local.Hero != null)
        {
            The.Players.Local.Hero.healthBar.hpListener = this;
        }
    }

    public void Resize()
    {
        SetHero();
        updateHp(lastHpPercent);
    }

    public void updateHp(float hpPercent)
    {
        lastHpPercent = hpPercent;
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
