/*
 * Keeps six health blips in step with the two sides' castles and towers, choosing which side
 * counts as the player from the command forwarder's player id. SetCommandForwarder must be given a
 * non-null context and forwarder before Update does anything, and it also seeds the two boost
 * flags. Each frame Update passes every building to SetImageFill. SetImageFill redraws a blip only
 * when that building's life has changed. When one of the player's own towers dies, it shakes that
 * blip once and flies mana-boost effects toward manaBoostTarget.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Dalvodor.Siege.Game;

public class BuildingStateUI : MonoBehaviour
{
    public Image[] playerTowerBlips;
    public Image playerCastleBlip;

    public Image[] opponentTowerBlips;
    public Image opponentCastleBlip;

    /// <summary>
    /// Compared against currentLifeFraction: a living building at or above this value shows a full
    /// blip, and one below it shows a half blip.
    /// </summary>
    public int minimumFullBlipThreshold = 750;

    /// <summary>
    /// The -1 sentinel makes the first Update after a context is attached see a change, so every
    /// blip gets drawn.
    /// </summary>
    private long cachedPlayerCastleHealth = -1;
    /// <summary>
    /// Index 0 holds the back tower and index 1 the fore tower, matching the blip array indices
    /// used in Update.
    /// </summary>
    private long[] cachedPlayerTowerHealth = { -1, -1, };

    private long opponentPlayerCastleHealth = -1;
    private long[] opponentPlayerTowerHealth = { -1, -1 };

    public ManaBoostEffect manaBoost;
    public RectTransform manaBoostTarget;

    /// <summary>
    /// Set once that tower's boost has been played, so a dead tower spawns its boosts at most once
    /// per attached context.
    /// </summary>
    private bool playerForeTowerBoostShown;
    private bool playerBackTowerBoostShown;

    private GameSimulationContext context;
    private ICommandForwarder commandForwarder;

    public void SetCommandForwarder(GameSimulationContext context, ICommandForwarder commandForwarder)
    {
        this.context = context;
        this.commandForwarder = commandForwarder;

        // With either one missing, Update does nothing, so the flags are just cleared.
        if (context == null || commandForwarder == null)
        {
            playerForeTowerBoostShown = false;
            playerBackTowerBoostShown = false;
            return;
        }

        if (commandForwarder.commandPlayerId == 0)
        {
            // Towers already dead when the context is attached count as shown, so the first redraw
            // forced by the -1 cache doesn't play their boosts.
            if (context.redForeTowerUnit != null && context.redBackTowerUnit != null)
            {
                playerForeTowerBoostShown = !context.redForeTowerUnit.Alive;
                playerBackTowerBoostShown = !context.redBackTowerUnit.Alive;
            }
            else
            {
                playerForeTowerBoostShown = false;
                playerBackTowerBoostShown = false;
            }
        }
        else
        {
            if (context.blueForeTowerUnit != null && context.blueBackTowerUnit != null)
            {
                playerForeTowerBoostShown = !context.blueForeTowerUnit.Alive;
                playerBackTowerBoostShown = !context.blueBackTowerUnit.Alive;
            }
            else
            {
                playerForeTowerBoostShown = false;
                playerBackTowerBoostShown = false;
            }
        }
    }

    private void Update()
    {
        if (context == null || commandForwarder == null)
            return;

        // Player id 0 plays red: red buildings fill the player blips and blue ones the opponent
        // blips; any other id swaps the roles.
        if (commandForwarder.commandPlayerId == 0)
        {
            SetImageFill(context.redCastleUnit, ref cachedPlayerCastleHealth, playerCastleBlip, 0);
            // The last argument is how many boosts a death spawns: 2 for the player's fore tower,
            // 3 for its back tower, and 0 for the castle and every opponent building.
            SetImageFill(context.redForeTowerUnit, ref cachedPlayerTowerHealth[1], playerTowerBlips[1], 2);
            SetImageFill(context.redBackTowerUnit, ref cachedPlayerTowerHealth[0], playerTowerBlips[0], 3);

            SetImageFill(context.blueCastleUnit, ref opponentPlayerCastleHealth, opponentCastleBlip, 0);
            SetImageFill(context.blueForeTowerUnit, ref opponentPlayerTowerHealth[1], opponentTowerBlips[1], 0);
            SetImageFill(context.blueBackTowerUnit, ref opponentPlayerTowerHealth[0], opponentTowerBlips[0], 0);
        }
        else
        {
            SetImageFill(context.blueCastleUnit, ref cachedPlayerCastleHealth, playerCastleBlip, 0);
            SetImageFill(context.blueForeTowerUnit, ref cachedPlayerTowerHealth[1], playerTowerBlips[1], 2);
            SetImageFill(context.blueBackTowerUnit, ref cachedPlayerTowerHealth[0], playerTowerBlips[0], 3);

            SetImageFill(context.redCastleUnit, ref opponentPlayerCastleHealth, opponentCastleBlip, 0);
            SetImageFill(context.redForeTowerUnit, ref opponentPlayerTowerHealth[1], opponentTowerBlips[1], 0);
            SetImageFill(context.redBackTowerUnit, ref opponentPlayerTowerHealth[0], opponentTowerBlips[0], 0);
        }
    }

    private void SetImageFill(Unit unit, ref long cachedHealth, Image blip, int manaBoostCount)
    {
        if (unit == null)
            return;

        // Skips all work unless life changed since the last redraw, so blips and boosts react to
        // changes rather than running every frame.
        if (cachedHealth == unit.unitLife.currentLife)
            return;

        cachedHealth = unit.unitLife.currentLife;

        if (unit.Alive)
        { 
            // Example: with the default threshold of 750, a fraction of 800 fills the blip and 749
            // shows it half full.
            if (unit.unitLife.currentLifeFraction >= minimumFullBlipThreshold)
            {
                blip.fillAmount = 1f;
            }
            else
            {
                blip.fillAmount = .5f;
            }
        }
        else
        {
            blip.fillAmount = 0;

            // Counts 2 and 3 identify the player's fore and back towers; a death that was already
            // handled returns here, before the shake and the boosts.
            if(manaBoostCount == 2)
            {
                if (!playerForeTowerBoostShown)
                {
                    playerForeTowerBoostShown = true;
                }
                else
                {
                    return;
                }
            }

            if (manaBoostCount == 3)
            {
                if (!playerBackTowerBoostShown)
                {
                    playerBackTowerBoostShown = true;
                }
                else
                {
                    return;
                }                    
            }

            // Shakes the blip's parent for half a second; with count 0 the blip is only emptied.
            if (manaBoostCount > 0)
            {
                blip.rectTransform.parent.DOShakePosition(.5f, 5, 4, 90, false);
            }
                
            for (int i = 0; i < manaBoostCount; ++i)
            {
                var newBoost = Instantiate<ManaBoostEffect>(manaBoost);
                // Keeps its world position when moved under this object's parent, and is then
                // placed on the blip at unit scale.
                newBoost.transform.SetParent(transform.parent, true);
                newBoost.transform.position = blip.transform.position;
                newBoost.transform.localScale = Vector3.one;

                // The first boost plays the primary start effect and each later one plays the
                // secondary effect.
                if (i > 0)
                {
                    newBoost.secondaryStartEffect.Play();
                }
                else
                {
                    newBoost.primaryStartEffect.Play();
                }

                // Both axes take one second, and each boost starts 0.25 s after the previous one,
                // so three boosts leave at 0, 0.25 and 0.5 s; only the X move uses the cubic ease.
                newBoost.transform.DOMoveY(manaBoostTarget.position.y, 1f).SetDelay(.25f * i);
                newBoost.transform.DOMoveX(manaBoostTarget.position.x, 1f).SetDelay(.25f * i).SetEase(Ease.InOutCubic)
                    .OnPlay(() => {
                        newBoost.trailEffect.Play();
                    })
                    .OnComplete(() =>
                    {
                        newBoost.trailEffect.Stop();
                        newBoost.endEffect.Play();
                        var emi = newBoost.endEffect.main;
                        Destroy(newBoost.gameObject, emi.duration);
                    });
            }

            
        }
    }
}
