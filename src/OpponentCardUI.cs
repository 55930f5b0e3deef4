/*
 * Builds the floating card that shows a spell the opponent just played. InitializeUI fills in the
 * name, cost, level and art from the ruleset and the opponent's active deck, then starts a
 * coroutine. The coroutine slides the card down into place, holds it, spawns rarity-coloured
 * sparks and fades it out. A timed Destroy removes the object after the three phase times added
 * together. Disabling the object also destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

public class OpponentCardUI : MonoBehaviour
{
    public TextMeshProUGUI displayName;
    public TextMeshProUGUI manaCost;
    public TextMeshProUGUI levelText;
    public Image border;
    public Image titanBorder;
    public Image cardArt;
    public CanvasGroup canvasGroup;
    public ParticleSystem dissolveEffectPrefab;
    public Transform dissolveEffectOrigin;
    public float opponentCardSlideInTime = 0.5f;
    public float opponentCardHoldInTime = 2f;
    public float opponentCardFadeTime = 0.5f;
    public float yOffset = -16;

    GameplayUI gameUI;
    Rarity cardRarity;

    public void InitializeUI(CardId cardId, int opponentPlayerId, GameSimulationContext context, GameplayUI gameUI)
    {
        this.gameUI = gameUI;
        var cardRule = context.ruleset.GetCardRule(cardId);
        displayName.text = I2.Loc.ScriptLocalization.Get($"{cardRule.CardId}_Name");
        manaCost.text = cardRule.ManaCost.ToString();
        // The level is set only when the card is found in the opponent's spell cards. If it
        // appears twice, the last match wins. If it is not found, the level text keeps its prefab
        // value.
        for (int i = 0; i < context.playerProfiles[opponentPlayerId].ActiveDeck.SpellCards.Length; i++)
        {
            if (context.playerProfiles[opponentPlayerId].ActiveDeck.SpellCards[i].CardId == cardId)
            {
                // The stored level is zero-based, so a stored 2 is shown as level 3.
                levelText.text = string.Format(I2.Loc.ScriptLocalization.Get("LevelDisplay"), context.playerProfiles[opponentPlayerId].ActiveDeck.SpellCards[i].Level + 1);
            }
        }
        SpriteManager.instance.SetCardArt(cardId, cardArt, border, titanBorder);
        cardRarity = cardRule.Rarity;
        StartCoroutine(ShowOpponentCardPlayed(opponentPlayerId));
        // With the default times this is 0.5 + 2 + 0.5 = 3 seconds, which matches the coroutine's
        // planned length.
        Destroy(gameObject, opponentCardSlideInTime + opponentCardHoldInTime + opponentCardFadeTime);
    }

    IEnumerator ShowOpponentCardPlayed(int playerId)
    {
        // The card starts one card-height up, shifted by yOffset. For example, a height of 200 and
        // a yOffset of -16 give a start y of 184.
        Vector3 startPos = new Vector3(0, GetComponent<RectTransform>().sizeDelta.y + yOffset, 0);
        var time = 0f;

        while (time < opponentCardSlideInTime)
        {
            // time / opponentCardSlideInTime rises from 0 toward 1. A slide time of zero skips the
            // loop entirely.
            transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, time / opponentCardSlideInTime);

            yield return null;
            time += Time.deltaTime;
        }

        // This snaps the card to its exact end position, because the last loop step stops short of
        // a fraction of 1.
        transform.localPosition = Vector3.zero;

        yield return new WaitForSeconds(opponentCardHoldInTime);

        if (dissolveEffectOrigin != null)
        {
            ParticleSystem sparks = Instantiate(gameUI.playCardEffectPrefab, dissolveEffectOrigin.position, dissolveEffectOrigin.rotation);
            sparks.transform.parent = transform.parent;
            sparks.transform.localScale = Vector3.one;
            // The rarity's enum value indexes sparkMaterials, so that array needs an entry for
            // every rarity.
            sparks.GetComponent<ParticleSystemRenderer>().material = gameUI.sparkMaterials[(int)cardRarity];
            sparks.Play();

            var main = sparks.main;
            Destroy(sparks.gameObject, main.duration);
        }
            
        time = 0f;

        while (time < opponentCardFadeTime)
        {
            // The alpha falls from 1 to 0 over opponentCardFadeTime. Halfway through a 0.5 s fade,
            // at 0.25 s, the alpha is 0.5.
            canvasGroup.alpha = Mathf.Lerp(1, 0, time / opponentCardFadeTime);

            yield return null;
            time += Time.deltaTime;
        }

        canvasGroup.alpha = 0;
    }

    void OnDisable()
    {
        if (this != null)
        {
            Destroy(gameObject);
        }
    }
}
