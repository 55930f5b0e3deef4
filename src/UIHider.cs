/*
 * Toggles GameMaster's hideGameUI flag with the U key. It writes the CanvasGroup alpha only when
 * the flag differs from the last value applied.
 */
using UnityEngine;
using Dalvodor.Siege.Game;
public class UIHider : MonoBehaviour
{
    CanvasGroup canvG;
    /// <summary>
    /// This starts false, so a flag that is false from the start never changes the alpha.
    /// </summary>
    bool lastState;
    void Awake()
    {
        canvG = GetComponent<CanvasGroup>();

    }
    void Update()
    {
        if(GameMaster.instance == null)
        {
            return;
        }
        if(Input.GetKeyDown(KeyCode.U))
        {
            GameMaster.instance.hideGameUI = !GameMaster.instance.hideGameUI;
        }
        if(lastState != GameMaster.instance.hideGameUI)
        {
         canvG.alpha= GameMaster.instance.hideGameUI? 0:1;
         lastState=GameMaster.instance.hideGameUI;   
        }
    }
}
