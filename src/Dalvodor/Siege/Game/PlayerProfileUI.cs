/*
 * Fills a player profile popup from a PlayerProfile and the current rulesets, and drives clan
 * actions, deck copying and their animations from it. Show must run first: it stores the profile
 * and coordinator that every button handler and ShowClanButtons read, hides all clan action
 * buttons, opens the popup and plays a fade-and-scale intro. ShowClanButtons then turns buttons
 * back on by comparing the viewer's clan rank with the viewed player's. Deck copying depends on a
 * flag computed in Show. It opens a deck-slot picker, sends a web request and animates the card
 * grid. Hide undoes that animation's effects and resets the scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using System.Linq;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class PlayerProfileUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public ScrollRect scroll;

        public Image profileImage;
        public Image tierImage;
        public Text playerName;
        public Image clanIcon;
        public Image clanBorder;
        public Image clanBackground;
        public Text clanName;
        public Text playerHash;

        public TextMeshProUGUI playerLevel;
        public TextMeshProUGUI castleHealth;
        public TextMeshProUGUI castleRange;
        public TextMeshProUGUI castleAttackSpeed;
        public TextMeshProUGUI castleDamage;

        public TextMeshProUGUI towerHealth;
        public TextMeshProUGUI towerRange;
        public TextMeshProUGUI towerAttackSpeed;
        public TextMeshProUGUI towerDamage;

        public TextMeshProUGUI Wins;
        public TextMeshProUGUI Losses;
        public TextMeshProUGUI CardsFound;
        public TextMeshProUGUI highVP;
        public TextMeshProUGUI vpText;
        public TextMeshProUGUI kingdomText;
        public TextMeshProUGUI bestSeasonText;
        public TextMeshProUGUI lastSeasonText;
        public TextMeshProUGUI prestigeText;

        public ProfileCardUI[] warriorCards;
        public ProfileCardUI[] spellCards;

        public Image kingdomImage;
        public GameObject clanButtons;
        public GameObject directMessageButton;
        public GameObject kickButton;
        public GameObject promoteButton;
        public GameObject demoteButton;
        public GameObject inviteButton;
        public GameObject seasonHistoryDisplay;
        public GameObject bestSeasonDisplay;
        public GameObject lastSeasonDisplay;

        public GameObject DeckCopyPopup;
        public RectTransform foregroundContainer;
        public Image backgroundFade;
        public Image copyDeckButton;
        public Image copyDeckIcon;

        public float deckIntroOffset;
        public float deckIntroMoveDuration;
        public float deckStartX;
        public float deckStartY;
        public AnimationCurve deckIntroMoveEase;

        /// <summary>
        /// Running copy animation. It is killed and replaced on each new copy and killed in Hide,
        /// so card tweens never overlap.
        /// </summary>
        Sequence copyDeckAnimation;
        /// <summary>
        /// Set in Show from whether the viewing player can copy this deck; EnableCopySelection
        /// reads it.
        /// </summary>
        bool canCopyDeck;
        /// <summary>
        /// Profile passed to the last Show call; all press handlers and ShowClanButtons act on its
        /// player id.
        /// </summary>
        PlayerProfile currentProfile;
        PlayerModelCoordinator pmc;

        /// <summary>
        /// Intro tween of the popup; a new Show kills the previous one first.
        /// </summary>
        private Sequence openSequence;

        /// <summary>
        /// Populates every field from the profile, resets clan buttons to hidden, opens the popup
        /// and plays the intro. Unit stats are read using the profile's Level as an index into each
        /// stat array, so Level must lie within those arrays.
        /// </summary>
        public void Show(PlayerProfile profile)
        {
            pmc = GameMaster.instance.pmc;
            currentProfile = profile;
            MetaRuleset metaRuleset = GameMaster.instance.MetaRuleset;
            int level = profile.Level;

            UnitRule castleUnitRule = GameMaster.instance.BattleRuleset.GetUnitRule(GameMaster.instance.BattleRuleset.MatchRuleset.CastleUnit);
            UnitRule towerUnitRule = GameMaster.instance.BattleRuleset.GetUnitRule(GameMaster.instance.BattleRuleset.MatchRuleset.TowerUnit);

            // Health and damage are stored scaled by 1000; dividing and formatting with N0 gives,
            // for example, 1234000 -> "1,234".
            castleHealth.text = (castleUnitRule.Stats["maxHealth"][level] / 1000).ToString("N0");
            castleDamage.text = (castleUnitRule.Stats["damage"][level] / 1000).ToString("N0");

            int attackDuration = castleUnitRule.Stats["attackDuration"][level];
            castleAttackSpeed.text = GetAttackDurationString(attackDuration);

            int attackRange = castleUnitRule.Stats["attackRange"][level];
            castleRange.text = GetAttackRangeString(attackRange);

            towerHealth.text = (towerUnitRule.Stats["maxHealth"][level] / 1000).ToString("N0");
            towerDamage.text = (towerUnitRule.Stats["damage"][level] / 1000).ToString("N0");

            int attackTDuration = towerUnitRule.Stats["attackDuration"][level];
            towerAttackSpeed.text = GetAttackDurationString(attackTDuration);

            int attackTRange = towerUnitRule.Stats["attackRange"][level];
            towerRange.text = GetAttackRangeString(attackTRange);

            playerName.text = profile.GetDisplayName();
            playerLevel.text = profile.DisplayLevel().ToString("N0");
            playerHash.text = profile.PlayerIDHash;
            vpText.text = profile.VictoryPoints.ToString("N0");

            // The clamp keeps the index inside the icon list: with 5 icons, tier 9 uses index 4
            // and tier -1 uses index 0.
            int tierIndex = Mathf.Clamp(profile.Tier, 0, SpriteManager.instance.tierIcons.Count - 1);
            tierImage.sprite = SpriteManager.instance.tierIcons[tierIndex];

            Wins.text = profile.Wins.ToString("N0");
            Losses.text = profile.Losses.ToString("N0");

            // Counts the card ids 0 through 69 that have a meta rule and a valid card type, giving
            // the total shown after the slash in the found-cards text, for example "42/60".
            int cardsInGame = 0;
            for (int i = 0; i < 70; i++)
            {
                CardId cardId = (CardId)i;
                MetaCardRule rule = metaRuleset.GetCardRule(cardId);
                if (rule != null && SharedConstants.CardTypeValid(rule.CardId))
                {
                    cardsInGame++;
                }
            }

            CardsFound.text = profile.CardsFound + "/" + cardsInGame;
            highVP.text = profile.HighestVictoryPoints.ToString("N0");

            // Each deck slot fills the UI card at the same index, so warriorCards and spellCards
            // need at least as many entries as the deck has cards of each kind.
            for (int i = 0; i < profile.ActiveDeck.TroopCards.Length; i++)
            {
                var publicCard = profile.ActiveDeck.TroopCards[i];
                warriorCards[i].Initialize(GameMaster.instance.pmc, publicCard.CardId, publicCard.Level);
            }

            for (int i = 0; i < profile.ActiveDeck.SpellCards.Length; i++)
            {
                var publicCard = profile.ActiveDeck.SpellCards[i];
                spellCards[i].Initialize(GameMaster.instance.pmc, publicCard.CardId, publicCard.Level);
            }

            //clan stuff below
            kingdomText.text = ScriptLocalization.Get(((KingdomId)profile.CurrentKingdom) + "_Name");
            // The kingdom name is localized from the enum name plus "_Name"; the banner list is
            // indexed by the raw kingdom number.
            kingdomImage.sprite = SpriteManager.instance.kingdomBanners[profile.CurrentKingdom];

            // All clan actions start hidden and only ShowClanButtons turns them back on, so it has
            // to run after Show.
            demoteButton.SetActive(false);
            promoteButton.SetActive(false);
            kickButton.SetActive(false);
            clanButtons.SetActive(false);
            directMessageButton.SetActive(false);

            disabler.Show();

            // Clan art is indexed straight from the profile's numbers, even for a player with no
            // clan.
            clanIcon.sprite = SpriteManager.instance.clanIcons[profile.ClanIcon];
            clanBorder.sprite = SpriteManager.instance.clanBorders[profile.ClanBorder];
            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[profile.ClanBackground];

            // Defaults to the localized no-clan label and is replaced when the profile has a clan
            // id.
            clanName.text = ScriptLocalization.Get("No Clan");

            if (profile.ClanID != null)
            {
                clanName.text = profile.ClanName;
            }

            // Invite shows only when the viewer may invite, the viewed player has no clan (null or
            // empty id) and their level is at least 2.
            bool canInvite = pmc.player.CanInviteToClan(currentProfile.PlayerProfileID, pmc.playerClan, GameMaster.instance.MetaRuleset);
            SetInviteButton(canInvite && string.IsNullOrEmpty(profile.ClanID) && profile.Level >= 2);

            //season hisotry
            if (profile.BestSeasonRank != 0 || profile.LastSeasonRank != 0 || profile.PrestigePoints != 0)
            {
                // The history block appears when any of best rank, last rank or prestige is
                // nonzero; each rank row then hides on its own when that rank is 0.
                bestSeasonText.text = profile.BestSeasonRank.ToString("N0");
                lastSeasonText.text = profile.LastSeasonRank.ToString("N0");
                prestigeText.text = profile.PrestigePoints.ToString("N0");

                bestSeasonDisplay.SetActive(profile.BestSeasonRank != 0);
                lastSeasonDisplay.SetActive(profile.LastSeasonRank != 0);
                seasonHistoryDisplay.SetActive(true);
            }
            else
            {
                seasonHistoryDisplay.SetActive(false);
            }

            // Killing without completing stops a previous intro midway, so two sequences never
            // drive the same fade and scale.
            if (openSequence != null)
            {
                openSequence.Kill(false);
                openSequence = null;
            }

            openSequence = DOTween.Sequence();

            // Alpha is reset to 0 so the fade always runs from transparent to 0.75 over 0.5 s.
            Color bgColor = backgroundFade.color;
            bgColor.a = 0.0f;
            backgroundFade.color = bgColor;

            var backgroundTweener = backgroundFade.DOFade(0.75f, 0.5f).SetEase(Ease.OutQuint);
            openSequence.Append(backgroundTweener);

            // Join runs the scale from 0.85 to 1 over 0.25 s at the same time as the fade rather
            // than after it.
            foregroundContainer.localScale = Vector3.one * 0.85f;
            var scaleTweener = foregroundContainer.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);
            openSequence.Join(scaleTweener);

            openSequence.Play();

            // Checks whether the viewer can copy the deck's troop and spell ids. When they cannot,
            // both copy button images turn grayscale and EnableCopySelection shows a warning
            // instead of the picker.
            canCopyDeck = pmc.player.CanCopyDeck(profile.ActiveDeck.TroopCards.Select(o => o.CardId).ToList(), profile.ActiveDeck.SpellCards.Select(o => o.CardId).ToList());
            copyDeckButton.material = canCopyDeck ? null : SpriteManager.instance.grayscaleMat;
            copyDeckIcon.material = canCopyDeck ? null : SpriteManager.instance.grayscaleMat;
        }

        /// <summary>
        /// Shows kick, promote, demote and message buttons only when the viewed player is in the
        /// viewer's clan; otherwise the hidden state from Show stays. Rank tests compare ClanRank
        /// enum values numerically. A leader gets promote and kick for anyone else. A moderator
        /// gets them only for players whose rank value is above Moderator. Demote needs the
        /// target's value to be at most Member.
        /// </summary>
        public void ShowClanButtons(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;

            if (currentProfile.ClanID == pmc.playerClan.id)
            {
                // Both ids are looked up in the clan's member map, so both players must be in it.
                ClanRank clickedRank = pmc.playerClan.Members[currentProfile.PlayerProfileID];
                ClanRank currentRank = pmc.playerClan.Members[pmc.player.PublicProfileID];

                if (currentRank == ClanRank.Leader && currentProfile.PlayerProfileID != pmc.player.PublicProfileID)
                {
                    if (clickedRank <= ClanRank.Member)
                    {
                        demoteButton.SetActive(true);
                    }
                    else
                    {
                        demoteButton.SetActive(false);
                    }

                    promoteButton.SetActive(true);
                    kickButton.SetActive(true);
                    clanButtons.SetActive(true);
                }
                else if (currentRank == ClanRank.Moderator && clickedRank > ClanRank.Moderator)
                {
                    if (clickedRank <= ClanRank.Member)
                    {
                        demoteButton.SetActive(true);
                    }
                    else
                    {
                        demoteButton.SetActive(false);
                    }

                    // Promote is offered only when the target's rank value is at least two above
                    // Moderator; a value of Moderator + 1 gives no promote button.
                    if (clickedRank - 1 > ClanRank.Moderator)
                    {
                        promoteButton.SetActive(true);
                    }
                    else
                    {
                        promoteButton.SetActive(false);
                    }

                    kickButton.SetActive(true);
                    clanButtons.SetActive(true);
                }
                else
                {
                    demoteButton.SetActive(false);
                    promoteButton.SetActive(false);
                    kickButton.SetActive(false);
                    clanButtons.SetActive(false);
                }

                // Messaging is open to leaders and moderators viewing someone other than
                // themselves.
                directMessageButton.SetActive((currentRank == ClanRank.Moderator || currentRank == ClanRank.Leader) && currentProfile.PlayerProfileID != pmc.player.PublicProfileID);
            }
        }

        private void SetInviteButton(bool shouldShow)
        {
            inviteButton.SetActive(shouldShow);
        }

        /// <summary>
        /// Hiding the button after sending keeps a second press from sending another invite.
        /// </summary>
        public void OnInvitePress()
        {
            pmc.SendInviteMessage(pmc.player, currentProfile.PlayerProfileID);
            SetInviteButton(false);
        }

        /// <summary>
        /// Closes this popup and the clan info panel once the kick is sent.
        /// </summary>
        public void OnKickPress()
        {
            pmc.SendKickMessage(pmc.player, currentProfile.PlayerProfileID);
            Hide();
            pmc.mainMenu.clanScreen.clanInfo.Hide();
        }

        public void OnDemotePress()
        {
            pmc.SendDemoteMessage(pmc.player, currentProfile.PlayerProfileID);
            Hide();
            pmc.mainMenu.clanScreen.clanInfo.Hide();
        }

        /// <summary>
        /// A leader promoting a moderator first sees a confirmation. Only its non-empty callback
        /// sends the promotion and closes both panels; the empty callback leaves everything open.
        /// Every other promotion is sent at once.
        /// </summary>
        public void OnPromotePress()
        {
            ClanRank currentPlayerRank = pmc.playerClan.Members[pmc.player.PublicProfileID];
            ClanRank otherRank = pmc.playerClan.Members[currentProfile.PlayerProfileID];

            if (currentPlayerRank == ClanRank.Leader && otherRank == ClanRank.Moderator)
            {
                InfoPopupUI.instance.ShowInfo(
                    string.Format(ScriptLocalization.Get("LeaderPromotionWarning"), currentProfile.DisplayName),
                    ScriptLocalization.Get("Promote"),
                    false,
                    () => { },
                    ScriptLocalization.Get("No"),
                    () =>
                    {
                        pmc.SendPromoteMessage(pmc.player, currentProfile.PlayerProfileID);
                        Hide();
                        pmc.mainMenu.clanScreen.clanInfo.Hide();
                    },
                    ScriptLocalization.Get("Yes")
                    );
            }
            else
            {
                pmc.SendPromoteMessage(pmc.player, currentProfile.PlayerProfileID);
                Hide();
                pmc.mainMenu.clanScreen.clanInfo.Hide();
            }
        }

        /// <summary>
        /// Duration is in milliseconds: 1500 becomes "1.5", which is placed into the localized
        /// seconds format.
        /// </summary>
        string GetAttackDurationString(int duration)
        {
            return string.Format(ScriptLocalization.Get("CountdownSeconds"), string.Format("{0:F1}", (float)(duration) / 1000));
        }

        /// <summary>
        /// Range is scaled by 1000 and printed with default float formatting: 2500 -&gt; "2.5",
        /// 3000 -&gt; "3".
        /// </summary>
        string GetAttackRangeString(int range)
        {
            float dRange = range;
            return string.Format("{0}", dRange / 1000f);
        }

        /// <summary>
        /// Does nothing unless the popup is showing. It stops the copy animation and puts every
        /// card back to alpha 1, zero offset and unit scale, so an interrupted animation does not
        /// carry into the next Show. It then closes the popup, scrolls to the top and closes the
        /// deck picker.
        /// </summary>
        public void Hide()
        {
            if (disabler.IsDisplayed)
            {
                if (copyDeckAnimation != null)
                {
                    copyDeckAnimation.Kill(false);
                    copyDeckAnimation = null;
                }

                var cards = new List<ProfileCardUI>(spellCards.Select(o => o));
                cards.AddRange(warriorCards);

                for (int i = 0; i < cards.Count; i++)
                {
                    var card = cards[i].GetComponent<CanvasGroup>();
                    card.alpha = 1.0f;

                    cards[i].contentRoot.anchoredPosition = Vector2.zero;
                    cards[i].contentRoot.localScale = Vector3.one;
                }

                disabler.Hide();
                scroll.verticalNormalizedPosition = 1.0f;

                DisableCopySelection();
            }
        }

        /// <summary>
        /// deckIndex is zero-based, and the confirmation text shows deckIndex + 1. The local lists
        /// hold card ids and hide the UI card arrays of the same names.
        /// </summary>
        public void OnDeckCopyPress(int deckIndex)
        {
            DisableCopySelection();
            AnimateCardCopy();

            var spellCards = currentProfile.ActiveDeck.SpellCards.Select(c => c.CardId).ToList();
            var warriorCards = currentProfile.ActiveDeck.TroopCards.Select(c => c.CardId).ToList();

            new CopyDeckWebRequest().Send(deckIndex, spellCards, warriorCards);

            pmc.mainMenu.ShowFloatingText(string.Format(ScriptLocalization.Get("DeckCopied"), deckIndex + 1), Color.white);
        }

        /// <summary>
        /// Opens the deck-slot picker with a 0.85-to-1 pop, or shows a missing-cards message when
        /// Show found that the deck cannot be copied.
        /// </summary>
        public void EnableCopySelection()
        {
            if (canCopyDeck)
            {
                DeckCopyPopup.SetActive(true);

                RectTransform rt = DeckCopyPopup.GetComponent<RectTransform>();
                rt.localScale = Vector3.one * 0.85f;
                rt.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);
            }
            else
            {
                pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("MissingCardsWarning"), Color.white);
            }

        }

        public void DisableCopySelection()
        {
            DeckCopyPopup.SetActive(false);
        }

        public void OnBackgroundPress()
        {
            DisableCopySelection();
        }

        /// <summary>
        /// Animates spell cards, then warrior cards. Each card's content flies to (deckStartX,
        /// deckStartY) while growing to 1.1. After deckIntroMoveDuration it flies back to its
        /// origin and shrinks to 1.
        /// </summary>
        public void AnimateCardCopy()
        {
            if (copyDeckAnimation != null)
            {
                copyDeckAnimation.Kill(false);
                copyDeckAnimation = null;
            }

            copyDeckAnimation = DOTween.Sequence();

            var cards = new List<ProfileCardUI>(spellCards.Select(o => o));
            cards.AddRange(warriorCards);

            for(int index = 0; index < cards.Count; index++)
            {
                CanvasGroup canvas = cards[index].GetComponent<CanvasGroup>();
                var moveTweener = cards[index].contentRoot.DOAnchorPos(new Vector2(deckStartX, deckStartY), deckIntroMoveDuration).SetEase(deckIntroMoveEase);
                var scaleUpTweener = cards[index].contentRoot.DOScale(Vector3.one * 1.1f, 0.2f);
                var scaleDownTweener = cards[index].contentRoot.DOScale(Vector3.one, 0.2f);
                var resetMoveTweener = cards[index].contentRoot.DOAnchorPos(Vector2.zero, deckIntroMoveDuration).SetEase(deckIntroMoveEase);

                // Cards are staggered on a 4-wide grid: index / 4 is the row and index % 4 the
                // column. Start = column * 2 * deckIntroOffset + 0.15 + row * 0.05. For example,
                // with deckIntroOffset 0.1, index 5 (row 1, column 1) starts at 0.2 + 0.15 + 0.05
                // = 0.4 s.
                float deckOffset = 0.15f + ((float)(index / 4) * 0.05f);
                float getTime = (index % 4 * 2 * (deckIntroOffset)) + deckOffset;
                 
                copyDeckAnimation.Insert(getTime, moveTweener);
                copyDeckAnimation.Insert(getTime + deckIntroMoveDuration, resetMoveTweener);
                copyDeckAnimation.Insert(getTime, scaleUpTweener);
                copyDeckAnimation.Insert(getTime + deckIntroMoveDuration, scaleDownTweener);
            }
        }

        /// <summary>
        /// Opens the message view only when every link from the coordinator to the clan info panel
        /// exists; the popup closes either way.
        /// </summary>
        public void OnDirectMessagePress()
        {
            var currentPmc = GameMaster.instance.pmc;

            if (currentPmc != null && currentPmc.mainMenu != null && currentPmc.mainMenu.clanScreen != null 
                && currentPmc.mainMenu.clanScreen.clanInfo != null)
            {
                GameMaster.instance.pmc.mainMenu.clanScreen.clanInfo.ShowMessageUI(currentProfile.PlayerProfileID);
            }

            Hide();
        }
    }
}
