/*
 * Drives a clan panel with two modes: creating a clan when the player has no clan ID, and editing
 * the options of the player's existing clan. Show picks the mode, loads the committed emblem
 * indices, location, recruitment type and tier, and plays an open animation. The emblem picker
 * edits separate working indices through the increment, decrement and randomize handlers, and only
 * ClanIconSubmit copies them back to the committed indices. CreateClan sends a creation request,
 * paid with gold or after a gem purchase popup, while OnSavePress sends a change-options message;
 * both convert the one-based tier back to zero-based.
 */
using DG.Tweening;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class ClanCreationOptionsUI : MonoBehaviour 
    {
        /// <summary>
        /// Committed emblem layer indices into SpriteManager's clan icon, background and border
        /// lists; these are the values CreateClan and OnSavePress send.
        /// </summary>
        private int clanIconIndex;
        private int clanBackgroundIndex;
        private int clanBorderIndex;

        /// <summary>
        /// Working copies edited while the picker is open; they reach the committed indices only
        /// through ClanIconSubmit, so closing the picker any other way discards them.
        /// </summary>
        private int selectionClanIconIndex;
        private int selectionClanBackgroundIndex;
        private int selectionClanBorderIndex;

        public InputField clanNameInput;
        public InputField clanDescriptionInput;

        public TextMeshProUGUI recruitmentTypeLabel;
        public TextMeshProUGUI minimumTierLabel;
        public TextMeshProUGUI title;
        public TextMeshProUGUI locationText;
        public TextMeshProUGUI costText;

        public GameObject iconSelectionUI;
        public GameObject creationButton;
        public GameObject saveButton;
        public GameObject closeButton;
        public GameObject darkenedPanel;

        public ClanIconSelectionEntry iconSelectionPrefab;

        public RectTransform backgroundFill;
        public RectTransform pageContainer;

        public Image clanIcon;
        public Image clanBorder;
        public Image clanBackground;

        public Image clanIconSelector;
        public Image clanBorderSelector;
        public Image clanBackgroundSelector;

        public Image clanIconPreivew;
        public Image clanBorderPreview;
        public Image clanBackgroundPreview;

        public RectTransform mainContentContainer;
        public Image backgroundFade;

        public RectTransform iconCreationContainer;
        public Image iconCreationBackgroundFade;

        public float footerButtonsAspectRatio = 6.07f;
        public bool resizeCanvasToScreen = true;

        public bool isShowing { get; set; }
        /// <summary>
        /// One-based tier shown to the player, kept in 1..9 by the tier handlers; the value read
        /// from and sent for the clan is this minus one.
        /// </summary>
        private int minimumTier = 1;

        private ClanRecruitmentType recruitmentType;
        private ClanLocationType locationType;
        /// <summary>
        /// Code sent together with locationType in requests; Show and OnLocationSelection overwrite
        /// it with what BrowseClansUI.GetLocationInfo returns.
        /// </summary>
        private string locationCode= "_International";

        private PlayerModelCoordinator pmc;
        /// <summary>
        /// Kept so a new Show or ShowIconSelection can kill a still-running open animation before
        /// building another, so two tweens never drive the same objects at once.
        /// </summary>
        private Sequence openSequence;
        private Sequence iconCreateOpenSequence;

        private void Start()
        {
            // Stretches pageContainer's height to the root canvas: canvas height plus the
            // container's vertical anchored offset, minus a fixed 68, minus a footer height of
            // canvas width over footerButtonsAspectRatio. For a 1080x1920 canvas, offset -100 and
            // ratio 6.07: 1920 - 100 - 68 - 177.9 ≈ 1574.
            if (resizeCanvasToScreen)
            {
                Transform node = transform;

                // Climbs to the topmost transform; that object must carry a Canvas, or the lookup
                // below yields null.
                while (node.parent != null)
                {
                    node = node.parent;
                }

                Canvas rootCanvas = node.GetComponent<Canvas>();

                RectTransform canvasRect = rootCanvas.gameObject.GetComponent<RectTransform>();

                pageContainer.sizeDelta = new Vector2(pageContainer.sizeDelta.x, canvasRect.sizeDelta.y + pageContainer.anchoredPosition.y -68 - (canvasRect.sizeDelta.x /footerButtonsAspectRatio));
            }
        }
        /// <summary>
        /// Prepares the panel for the given player and opens it; it must run before the other
        /// handlers, since they read pmc and the state set here.
        /// </summary>
        public void Show(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;

            clanNameInput.characterLimit = 20;
            clanDescriptionInput.characterLimit = 100;
            string locationString = string.Empty;

            // No clan ID means creation mode: close controls are hidden, the name field and create
            // button are shown, and the emblem is reset to index 1, because 0 is the none entry.
            // recruitmentType and minimumTier are not reset, so they keep their values from
            // initialisation or an earlier Show.
            if (string.IsNullOrEmpty(pmc.player.ClanID))
            {
                closeButton.SetActive(false);
                darkenedPanel.SetActive(false);
                creationButton.SetActive(true);
                clanNameInput.transform.parent.gameObject.SetActive(true);
                saveButton.SetActive(false);

                clanIconIndex = 1;
                clanBorderIndex = 1;
                clanBackgroundIndex = 1;

                title.text = ScriptLocalization.Get("ClanCreation");

                string countryCode = pmc.player.Info.CountryCode;

                // A player with country code XX gets Country_XX, which GetLocationInfo resolves
                // further down; an empty code falls back to _International.
                locationString = string.IsNullOrEmpty(countryCode) ? "_International" : string.Format("Country_{0}", countryCode);
                locationText.text = ScriptLocalization.Get(locationString);

                // N0 formats the cost with group separators and no decimals, e.g. 25000 as 25,000
                // in an English culture.
                costText.text = GameMaster.instance.MetaRuleset.clanRuleset.creationGoldCost.ToString("N0");
            }
            else
            {
                // Existing clan: the name input is hidden, and OnSavePress sends the clan's stored
                // name unchanged.
                closeButton.SetActive(true);
                darkenedPanel.SetActive(true);
                creationButton.SetActive(false);
                clanNameInput.transform.parent.gameObject.SetActive(false);

                title.text = ScriptLocalization.Get("ClanOptions");
                clanIconIndex = pmc.playerClan.Icon;
                clanBackgroundIndex = pmc.playerClan.Background;
                clanBorderIndex = pmc.playerClan.Border;
                saveButton.SetActive(true);


                // Non-international clans build the same Type_Code form used in creation mode,
                // e.g. a type named Country with location XX gives Country_XX.
                if(pmc.playerClan.LocationType == ClanLocationType.International)
                {
                    locationString = "_International";
                }
                else
                {
                    locationType = pmc.playerClan.LocationType;
                    locationString = string.Format("{0}_{1}", pmc.playerClan.LocationType.ToString(), pmc.playerClan.Location);
                }

                recruitmentType = pmc.playerClan.Recruitment;
                // The stored tier is zero-based and shown one-based, so a stored 0 appears as 1.
                minimumTier = pmc.playerClan.MinimumTier + 1;
                clanDescriptionInput.text = pmc.playerClan.Description;
            }

            // Both modes end here: the location string is resolved into the type and code that
            // requests send.
            KeyValuePair<ClanLocationType, string> locationInfo = BrowseClansUI.GetLocationInfo(locationString);

            locationCode = locationInfo.Value;
            locationType = locationInfo.Key;

            locationText.text = ScriptLocalization.Get(locationString);

            // The label key comes from the enum's numeric value, e.g. value 2 reads
            // ClanRecruitment2.
            recruitmentTypeLabel.text = ScriptLocalization.Get(string.Format("ClanRecruitment{0}", (int)recruitmentType));
            minimumTierLabel.text = minimumTier.ToString();

            // Indices are clamped into each list's range, so a stored index past the end shows the
            // last sprite instead of throwing.
            clanIcon.sprite = SpriteManager.instance.clanIcons[Mathf.Clamp(clanIconIndex, 0, SpriteManager.instance.clanIcons.Count-1)];
            clanBorder.sprite = SpriteManager.instance.clanBorders[Mathf.Clamp(clanBorderIndex, 0, SpriteManager.instance.clanBorders.Count - 1)];
            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[Mathf.Clamp(clanBackgroundIndex, 0, SpriteManager.instance.clanBackgrounds.Count - 1)];

            gameObject.SetActive(true);
            isShowing = true;

            // The open animation runs only when mainContentContainer is assigned; otherwise the
            // panel simply appears.
            if(mainContentContainer != null)
            {
                if (openSequence != null)
                {
                    openSequence.Kill();
                }

                // The fade is appended and the scale joined to it, so both run together: alpha
                // goes from 0 to 0.38 over 0.5 s while the content grows from 85% to full size
                // over 0.25 s.
                openSequence = DOTween.Sequence();

                Color bgFadeColor = backgroundFade.color;

                bgFadeColor.a = 0f;
                backgroundFade.color = bgFadeColor;

                var backroundFadeFadeTween = backgroundFade.DOFade(0.38f, 0.5f).SetEase(Ease.OutQuint);
                openSequence.Append(backroundFadeFadeTween);

                mainContentContainer.localScale = Vector3.one * 0.85f;

                var scaleTween = mainContentContainer.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
                openSequence.Join(scaleTween);

                openSequence.Play();

            }
        }
        /// <summary>
        /// Opens the emblem picker seeded from the committed indices, clamped into range, and plays
        /// the same fade-and-scale animation as Show with a darker 0.63 fade.
        /// </summary>
        public void ShowIconSelection()
        {
            iconSelectionUI.SetActive(true);
            selectionClanIconIndex = Mathf.Clamp(clanIconIndex, 0, SpriteManager.instance.clanIcons.Count - 1);
            selectionClanBorderIndex = Mathf.Clamp(clanBorderIndex, 0, SpriteManager.instance.clanBorders.Count - 1);
            selectionClanBackgroundIndex = Mathf.Clamp(clanBackgroundIndex, 0, SpriteManager.instance.clanBackgrounds.Count - 1);

            // Clamped as in Show, so a stored index outside these lists selects the nearest sprite.
            clanIconSelector.sprite = SpriteManager.instance.clanIcons[selectionClanIconIndex];
            clanBorderSelector.sprite = SpriteManager.instance.clanBorders[selectionClanBorderIndex];
            clanBackgroundSelector.sprite = SpriteManager.instance.clanBackgrounds[selectionClanBackgroundIndex];

            UpdateClanIconPreview();

            if (iconCreateOpenSequence != null)
            {
                iconCreateOpenSequence.Kill();
            }

            iconCreateOpenSequence = DOTween.Sequence();

            Color bgFadeColor = iconCreationBackgroundFade.color;

            bgFadeColor.a = 0f;
            iconCreationBackgroundFade.color = bgFadeColor;

            var backroundFadeFadeTween = iconCreationBackgroundFade.DOFade(0.63f, 0.5f).SetEase(Ease.OutQuint);
            iconCreateOpenSequence.Append(backroundFadeFadeTween);

            iconCreationContainer.localScale = Vector3.one * 0.85f;

            var scaleTween = iconCreationContainer.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
            iconCreateOpenSequence.Join(scaleTween);

            iconCreateOpenSequence.Play();
        }


        /// <summary>
        /// Steps forward through indices 1..Count-1, wrapping to 1 and never landing on 0; with 5
        /// icons, 4 goes to 1.
        /// </summary>
        public void IncrementIconSelection()
        {
            if(selectionClanIconIndex + 1 >= SpriteManager.instance.clanIcons.Count)
            {
                selectionClanIconIndex = 1; //Always Start at 1. 0 is the none selection
            }
            else
            {
                selectionClanIconIndex++;
            }

            clanIconSelector.sprite = SpriteManager.instance.clanIcons[selectionClanIconIndex];
            UpdateClanIconPreview();
        }
        /// <summary>
        /// Steps backward with the same wrap: with 5 icons, 1 goes to 4. A seed clamped to 0 also
        /// wraps to the last entry.
        /// </summary>
        public void DecrementIconSelection()
        {
            if (selectionClanIconIndex - 1 < 1)
            {
                selectionClanIconIndex = SpriteManager.instance.clanIcons.Count-1; //Always Start at 1. 0 is the none selection
            }
            else
            {
                selectionClanIconIndex--;
            }
            clanIconSelector.sprite = SpriteManager.instance.clanIcons[selectionClanIconIndex];

            UpdateClanIconPreview();
        }

        /// <summary>
        /// Same wrap rule as the icon handlers, applied to borders.
        /// </summary>
        public void IncrementBorderSelection()
        {
            if (selectionClanBorderIndex + 1 >= SpriteManager.instance.clanBorders.Count)
            {
                selectionClanBorderIndex = 1; //Always Start at 1. 0 is the none selection
            }
            else
            {
                selectionClanBorderIndex++;
            }

            clanBorderSelector.sprite = SpriteManager.instance.clanBorders[selectionClanBorderIndex];
            UpdateClanIconPreview();
        }
        /// <summary>
        /// Backward wrap for borders: 1 goes to the last entry.
        /// </summary>
        public void DecrementBorderSelection()
        {
            if (selectionClanBorderIndex - 1 < 1)
            {
                selectionClanBorderIndex = SpriteManager.instance.clanBorders.Count-1; //Always Start at 1. 0 is the none selection
            }
            else
            {
                selectionClanBorderIndex--;
            }
            clanBorderSelector.sprite = SpriteManager.instance.clanBorders[selectionClanBorderIndex];

            UpdateClanIconPreview();
        }

        /// <summary>
        /// Same wrap rule, applied to backgrounds.
        /// </summary>
        public void IncrementBackgroundSelection()
        {
            if (selectionClanBackgroundIndex + 1 >= SpriteManager.instance.clanBackgrounds.Count)
            {
                selectionClanBackgroundIndex = 1; //Always Start at 1. 0 is the none selection
            }
            else
            {
                selectionClanBackgroundIndex++;
            }
            clanBackgroundSelector.sprite = SpriteManager.instance.clanBackgrounds[selectionClanBackgroundIndex];
            UpdateClanIconPreview();
        }
        /// <summary>
        /// Backward wrap for backgrounds: 1 goes to the last entry.
        /// </summary>
        public void DecrementBackgroundSelection()
        {
            if (selectionClanBackgroundIndex - 1 < 1)
            {
                selectionClanBackgroundIndex = SpriteManager.instance.clanBackgrounds.Count-1; //Always Start at 1. 0 is the none selection
            }
            else
            {
                selectionClanBackgroundIndex--;
            }

            clanBackgroundSelector.sprite = SpriteManager.instance.clanBackgrounds[selectionClanBackgroundIndex];
            UpdateClanIconPreview();
        }

        /// <summary>
        /// Mirrors all three working indices into the combined preview; every selection handler
        /// calls this after changing one layer.
        /// </summary>
        private void UpdateClanIconPreview()
        {
            clanIconPreivew.sprite = SpriteManager.instance.clanIcons[selectionClanIconIndex];
            clanBorderPreview.sprite = SpriteManager.instance.clanBorders[selectionClanBorderIndex];
            clanBackgroundPreview.sprite = SpriteManager.instance.clanBackgrounds[selectionClanBackgroundIndex];
        }

        /// <summary>
        /// Picks a random index for each layer starting at 1, so the none entry at 0 is never
        /// chosen; the result stays uncommitted until ClanIconSubmit.
        /// </summary>
        public void RandomizeClanIcon()
        {
            selectionClanIconIndex = UnityEngine.Random.Range(1,SpriteManager.instance.clanIcons.Count-1);
            selectionClanBorderIndex = UnityEngine.Random.Range(1,SpriteManager.instance.clanBorders.Count-1);
            selectionClanBackgroundIndex = UnityEngine.Random.Range(1,SpriteManager.instance.clanBackgrounds.Count-1);

            clanIconSelector.sprite = SpriteManager.instance.clanIcons[selectionClanIconIndex];
            clanBorderSelector.sprite = SpriteManager.instance.clanBorders[selectionClanBorderIndex];
            clanBackgroundSelector.sprite = SpriteManager.instance.clanBackgrounds[selectionClanBackgroundIndex];

            UpdateClanIconPreview();
        }

        /// <summary>
        /// Commits the working indices and their sprites to the main emblem, then closes the
        /// picker.
        /// </summary>
        public void ClanIconSubmit()
        {
            clanIcon.sprite = SpriteManager.instance.clanIcons[selectionClanIconIndex];
            clanBorder.sprite = SpriteManager.instance.clanBorders[selectionClanBorderIndex];
            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[selectionClanBackgroundIndex];

            clanIconIndex = selectionClanIconIndex;
            clanBorderIndex = selectionClanBorderIndex;
            clanBackgroundIndex = selectionClanBackgroundIndex;

            DisableIconSelection();
        }

        /// <summary>
        /// Only deactivates the panel and clears isShowing; field state stays as it is until the
        /// next Show.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);

            isShowing = false;
        }
        /// <summary>
        /// Checks that a name was entered, then sends a creation request with the committed state.
        /// The tier goes back to zero-based, so a displayed 3 is sent as 2.
        /// </summary>
        public void CreateClan()
        {
            ClanRuleset clanRuleset = GameMaster.instance.MetaRuleset.clanRuleset;

            if (string.IsNullOrEmpty(clanNameInput.text))
            {
                GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("EmptyClanNameWarning"), Color.white);
                return;
            }

            // With enough gold the request goes out at once with the final flag false; otherwise
            // it waits for the gem purchase popup and is sent with the flag true.
            if (pmc.player.PlayerProgress.Gold >= clanRuleset.creationGoldCost)
            {
                CreateClanWebRequest createClanRequest = new CreateClanWebRequest();

                createClanRequest.Send(clanNameInput.text, locationType, locationCode, clanDescriptionInput.text, clanIconIndex, clanBackgroundIndex, clanBorderIndex, minimumTier - 1, recruitmentType, false);
                Hide();
            }
            else
            {
                // The store rules work out how many gems cover the gold cost, given the player's
                // current progress.
                int gemsRequiredToBuyGold = GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(clanRuleset.creationGoldCost, pmc.player.PlayerProgress);

                // The callback captures this instance, so it reads the name, location, emblem and
                // tier fields at the moment it runs, not when the popup opens.
                PurchaseCoinsForGemsPopup.instance.ShowPopup(gemsRequiredToBuyGold, ()=> 
                {
                    CreateClanWebRequest createClanRequest = new CreateClanWebRequest();

                    createClanRequest.Send(clanNameInput.text, locationType, locationCode, clanDescriptionInput.text, clanIconIndex, clanBackgroundIndex, clanBorderIndex, minimumTier - 1, recruitmentType, true);
                    Hide();
                },pmc);

            }
        }

        /// <summary>
        /// Cycles recruitment types by numeric value, treating Closed as the last one and wrapping
        /// from it to Public.
        /// </summary>
        public void OnRecruitmentIncrememntPress()
        {
            if(recruitmentType == ClanRecruitmentType.Closed)
            {
                recruitmentType = ClanRecruitmentType.Public;
            }
            else
            {
                recruitmentType = (ClanRecruitmentType)((int)recruitmentType + 1);
            }

            recruitmentTypeLabel.text = ScriptLocalization.Get(string.Format("ClanRecruitment{0}", (int)recruitmentType));
        }
        /// <summary>
        /// Reverse cycle: numeric 0 wraps to Closed, and any other value steps down by one.
        /// </summary>
        public void OnRecruitmentDecrementPress()
        {
            if ((int)recruitmentType == 0)
            {
                recruitmentType = ClanRecruitmentType.Closed;
            }
            else
            {
                recruitmentType = (ClanRecruitmentType)((int)recruitmentType - 1);
            }

            recruitmentTypeLabel.text = ScriptLocalization.Get(string.Format("ClanRecruitment{0}", (int)recruitmentType));
        }
        /// <summary>
        /// Cycles the displayed tier through 1..9, so 9 wraps to 1.
        /// </summary>
        public void OnTierIncrememntPress()
        {
            if(minimumTier == 9)
            {
                minimumTier = 1;
            }
            else
            {
                minimumTier = minimumTier + 1;

            }

            minimumTierLabel.text = minimumTier.ToString();
        }
        /// <summary>
        /// Reverse tier cycle: 1 wraps to 9.
        /// </summary>
        public void OnTierDecrementPress()
        {
            if (minimumTier == 1)
            {
                minimumTier = 9;
            }
            else
            {
                minimumTier = minimumTier - 1;

            }

            minimumTierLabel.text = minimumTier.ToString();
        }
        /// <summary>
        /// Sets a committed layer directly, bypassing the working indices. The index is clamped to
        /// 1..Count-1, so 0 (none) becomes 1 and too large a value becomes the last entry; the
        /// picker is closed as well.
        /// </summary>
        public void SetClanIcon(int index)
        {
            clanIconIndex = Mathf.Clamp(index, 1, SpriteManager.instance.clanIcons.Count - 1);
            DisableIconSelection();

            clanIcon.sprite = SpriteManager.instance.clanIcons[clanIconIndex];
        }
        /// <summary>
        /// Same clamping and closing as SetClanIcon, applied to the border.
        /// </summary>
        public void SetClanBorder(int index)
        {
            clanBorderIndex = Mathf.Clamp(index, 1, SpriteManager.instance.clanBorders.Count - 1);
            DisableIconSelection();

            clanBorder.sprite = SpriteManager.instance.clanBorders[clanBorderIndex];
        }
        /// <summary>
        /// Same clamping and closing as SetClanIcon, applied to the background.
        /// </summary>
        public void SetClanBackground(int index)
        {
            clanBackgroundIndex = Mathf.Clamp(index, 1, SpriteManager.instance.clanBackgrounds.Count - 1);
            DisableIconSelection();

            clanBackground.sprite = SpriteManager.instance.clanBackgrounds[clanBackgroundIndex];
        }

        /// <summary>
        /// Hides the picker without copying the working indices.
        /// </summary>
        public void DisableIconSelection()
        {
            iconSelectionUI.SetActive(false);
        }

        #region Location Screen Options
        public void OnLocationPress()
        {
            // selectionUI.Show takes object keys, so the string map of location codes is copied
            // into a Dictionary<object, string>, with OnLocationSelection passed as the callback.
            Dictionary<string, string> locationCodes = GameMaster.GetLocationCodeStrings();

            Dictionary<object, string> outgoingDictionary = new Dictionary<object, string>();

            foreach(KeyValuePair<string,string> pair in locationCodes)
            {
                outgoingDictionary.Add(pair.Key, pair.Value);
            }

            pmc.mainMenu.clanScreen.selectionUI.Show(outgoingDictionary, ScriptLocalization.Get("SelectRegion"), OnLocationSelection);
        }
        /// <summary>
        /// Only a string argument is used; null or any other type leaves the location unchanged. A
        /// string is resolved to a type and code just as in Show.
        /// </summary>
        public void OnLocationSelection(object locationObj)
        {
            string locationString = locationObj as string;

            if(locationString != null)
            {
                KeyValuePair<ClanLocationType,string> locationInfo = BrowseClansUI.GetLocationInfo(locationString);

                locationCode = locationInfo.Value;
                locationType = locationInfo.Key;

                locationText.text = ScriptLocalization.Get(locationString);
            }
        }
        #endregion Location Screen Functions

        /// <summary>
        /// Sends the edited options as a ChangeClanOptions message, keeping the clan's existing
        /// name and converting the tier back to zero-based, then closes this panel and the clan
        /// info panel.
        /// </summary>
        public void OnSavePress()
        {
            pmc.SendClanMessage(new SiegeMessage
            {
                messageType = SiegeMessageType.ChangeClanOptions,
                newClanOptions = new ClanOptions
                {
                    Recruitment = recruitmentType,
                    Background = clanBackgroundIndex,
                    Border = clanBorderIndex,
                    Icon = clanIconIndex,
                    Description = clanDescriptionInput.text,
                    MinimumTier = minimumTier-1,
                    Name = pmc.playerClan.Name,
                    Location = locationCode,
                    LocationType = locationType
                }
            });

            Hide();
            pmc.mainMenu.clanScreen.clanInfo.Hide();
        }
    }
}
