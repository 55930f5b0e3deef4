/*
 * Drives a carousel of special-offer pages. It animates a banner open and closed with DOTween
 * sequences, keeps the page-indicator blips in step with the infinite scroll, rotates pages on a
 * timer, and closes the banner when a page is left without its image. ShowSpecialOffer and
 * HideSpecialOffer each kill any running open or close sequence before building their own, and
 * each sequence's final callback resets the busy flags. UIUpdate refreshes every SpecialOfferUI
 * and syncs the blips. It auto-scrolls only while no flag reports pending or animating work, then
 * runs CheckForBadState, which can call DisableSpecialOffer to start the close. The close callback
 * then runs a pending show or offer update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Dalvodor.Siege.Game
{
    public class SpecialOfferCarouselUI : MonoBehaviour
    {
        /// <summary>
        /// Track ids of offers already shown once. The list is static, so every carousel instance
        /// shares it and it outlives any one of them; it is read and written only through shownOnce
        /// here.
        /// </summary>
        public static List<string> shownOnceIds = new List<string>();

        public CanvasGroup specialOfferBannerCanvas;
        public UI_InfiniteScroll infiniteScroll;
        public SpecialOfferUI[] specialOfferContainers;
        public static string GoStoreLastOffer;
        /// <summary>
        /// Lead time in seconds that SpecialOfferEndingSoon subtracts from an offer's end; it is
        /// cast to int there, giving 5 whole seconds.
        /// </summary>
        private float moveDelay = 5f;
        /// <summary>
        /// Always the first element, so every open and close animation touches only that page's
        /// parts; the array must not be empty.
        /// </summary>
        public SpecialOfferUI currentDisplayedOffer { get { return specialOfferContainers[0]; } }
        public GameObject specialOfferContainer;
        public GameObject blipContainer;
        public GameObject[] blips;
        public bool lockMainMenuScroll = false;

        /// <summary>
        /// UIUpdate's auto-rotation and CheckForBadState do nothing while any of the first six
        /// flags below is true. In this class, specialOfferShowing is set only by the open callback
        /// and cleared only by the close callback.
        /// </summary>
        public bool specialOfferPurchasePending { get; set; }
        public bool specialOfferRewardAnimating { get; set; }
        public bool specialOfferUpdatePending { get; set; }
        public bool showSpecialOfferPending { get; set; }
        public bool specialOfferHiding { get; set; }
        public bool specialOfferAnimating { get; set; }
        public bool specialOfferShowing { get; set; }

        private Sequence specialOfferOpenSequence;
        private Sequence specialOfferCloseSequence;
        public RectTransform soContainerRect;

        /// <summary>
        /// Keyed by the first container's trackId in the shared static list. Assigning false is
        /// ignored, so once an id is marked it stays shown for as long as the list lives.
        /// </summary>
        public bool shownOnce
        {
            get { return shownOnceIds.Contains(specialOfferContainers[0].trackId); }
            set { if (value && !shownOnceIds.Contains(specialOfferContainers[0].trackId)) shownOnceIds.Add(specialOfferContainers[0].trackId); }
        }

        public LayoutElement soContainerLayout;

        private void OnEnable()
        {
            // Each link in the chain is checked, so enabling before the game master, player
            // controller or main menu exist does nothing instead of throwing.
            if (GameMaster.instance == null) return;
            if (GameMaster.instance.pmc == null) return;
            if (GameMaster.instance.pmc.mainMenu == null) return;

            // Only carousels flagged lockMainMenuScroll lock the menu, and OnDisable releases it
            // with the same -120 argument, so the two calls must stay paired.
            if (lockMainMenuScroll)
                GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -120);
        }

        private void OnDisable()
        {
            if (GameMaster.instance == null) return;
            if (GameMaster.instance.pmc == null) return;
            if (GameMaster.instance.pmc.mainMenu == null) return;

            if (lockMainMenuScroll)
                GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -120);
        }
        #region Open/Close Special Offer

        /// <summary>
        /// The guards run in order: a close in progress, the launch carousel already shown once, or
        /// any active page missing its image. Each one returns before any flag or object changes.
        /// </summary>
        public void ShowSpecialOffer()
        {
            // If I'm hiding, don't start opening until I'm done hiding.
            if (specialOfferHiding)
                return;


            //If this is the launch carousel and it was already shown, ignore this
            if(this == GameMaster.instance.pmc.mainMenu.launchCarousel && shownOnce)
            {
                return;
            }

            //If the image for this offer hasn't been loaded
			if (SpecialOfferImageNotLoaded ())
            {
                return;
            }
            // From here the carousel counts as busy, which pauses UIUpdate's rotation and
            // bad-state checks until the final callback clears the flag.
            specialOfferAnimating = true;
            showSpecialOfferPending = false;

            specialOfferContainer.SetActive(true);
            // Sized before measuring, so the scroll's LayoutElement already matches the tallest
            // active page.
            UpdateScrollSize();

            // Kill all running animations if there were any
            if (specialOfferCloseSequence != null)
            {
                specialOfferCloseSequence.Kill();
                specialOfferCloseSequence = null;
                // Killing without completing skips the close sequence's final callback, so the
                // hiding flag that callback would clear is reset here.
                specialOfferHiding = false;
            }
            if (specialOfferOpenSequence != null)
            {
                specialOfferOpenSequence.Kill();
                specialOfferOpenSequence = null;
            }

            // Special offer open animation
            specialOfferOpenSequence = DOTween.Sequence();
            Canvas.ForceUpdateCanvases();
            // Layout is forced up to date so sizeDelta.y is the container's full height. That
            // value becomes the tween target while preferredHeight starts from 0.
            float bannerTargetSize = soContainerRect.sizeDelta.y;

            soContainerLayout.enabled = true;
            // With the LayoutElement on and preferredHeight at 0, the banner collapses and then
            // grows back through the tween. OutBack overshoots slightly past the target before it
            // settles.
            soContainerLayout.preferredHeight = 0;

            Tweener bannerSizeTweener = DOTween.To(() => soContainerLayout.preferredHeight, (x) => soContainerLayout.preferredHeight = x, bannerTargetSize, 0.5f).SetEase(Ease.OutBack);
            // Insert places tweens at absolute times on the timeline. Banner height runs 0–0.5s,
            // banner fade 0.15–0.4s, timer and image 0.3–0.6s, buttons 0.4–0.8s and shine
            // 0.6–0.65s.
            specialOfferOpenSequence.Append(bannerSizeTweener);

            // Animate banner to full alpha
            specialOfferBannerCanvas.alpha = 0f;
            Tweener soBannerAlphaTweener = specialOfferBannerCanvas.DOFade(1, 0.25f);
            specialOfferOpenSequence.Insert(0.15f, soBannerAlphaTweener);

            // If there is an offer with an end, animate the alpha from 0 to 1 and size from 0.5 to 1

            if (currentDisplayedOffer.specialOfferEndsContainer.activeSelf)
            {
                currentDisplayedOffer.soTimerCanvas.alpha = 0;
                Tweener soTimerAlphaTweener = currentDisplayedOffer.soTimerCanvas.DOFade(1, 0.2f);
                specialOfferOpenSequence.Insert(0.3f, soTimerAlphaTweener);

                currentDisplayedOffer.soTimerRect.localScale = Vector3.one * 0.5f;
                Tweener soTimerScaleTweener = currentDisplayedOffer.soTimerRect.DOScale(1, 0.3f).SetEase(Ease.OutBack);
                specialOfferOpenSequence.Insert(0.3f, soTimerScaleTweener);
            }

            // Animate image to full alpha and size
            currentDisplayedOffer.soImageCanvas.alpha = 0f;
            Tweener soImageAlphaTweener = currentDisplayedOffer.soImageCanvas.DOFade(1, 0.3f);
            specialOfferOpenSequence.Insert(0.3f, soImageAlphaTweener);

            currentDisplayedOffer.soImageRect.localScale = Vector3.one * 0.5f;
            Tweener soImageScaleTweener = currentDisplayedOffer.soImageRect.DOScale(1, 0.3f).SetEase(Ease.OutBack);
            specialOfferOpenSequence.Insert(0.3f, soImageScaleTweener);

            // Animate button to full alpha and size
            currentDisplayedOffer.soButtonCanvas.alpha = 0f;
            Tweener soButtonAlphaTweener = currentDisplayedOffer.soButtonCanvas.DOFade(1, 0.2f);
            currentDisplayedOffer.soLinkButtonCanvas.alpha = 0f;
            Tweener linkButtonAlphaTweener = currentDisplayedOffer.soLinkButtonCanvas.DOFade(1, 0.2f);
            specialOfferOpenSequence.Insert(0.4f, soButtonAlphaTweener);
            specialOfferOpenSequence.Insert(0.4f, linkButtonAlphaTweener);

            currentDisplayedOffer.soButtonRect.localScale = Vector3.one * 0.5f;
            Tweener soButtonScaleTweener = currentDisplayedOffer.soButtonRect.DOScale(1, 0.4f).SetEase(Ease.OutBack);
            currentDisplayedOffer.soLinkButtonRect.localScale = Vector3.one * 0.5f;
            Tweener linkButtonScaleTweener = currentDisplayedOffer.soLinkButtonRect.DOScale(1, 0.4f).SetEase(Ease.OutBack);
            specialOfferOpenSequence.Insert(0.4f, soButtonScaleTweener);
            specialOfferOpenSequence.Insert(0.4f, linkButtonScaleTweener);

            // Fade image shine
            currentDisplayedOffer.soImageShineCanvas.alpha = 0f;
            Tweener soImageShineTweener = currentDisplayedOffer.soImageShineCanvas.DOFade(1, 0.05f);
            specialOfferOpenSequence.Insert(0.6f, soImageShineTweener);
            // AppendCallback is placed after the longest tween, so it runs at about 0.8s, when the
            // button scaling ends.
            specialOfferOpenSequence.AppendCallback(() =>
            {
                // The LayoutElement is switched off so the normal layout decides the banner height
                // again instead of the tweened value.
                soContainerLayout.enabled = false;
                //Update position Index of background container
                if (infiniteScroll != null)
                {
                    infiniteScroll.Init();
                    // On the first showing only, the scroll jumps to the first active page whose
                    // current offer is a GoStore promo, skipping index 0. The counter i advances
                    // for every container checked, active or not, and its value is what
                    // ScrollToNextPage receives. Example: pages 0 and 1 are inactive or plain and
                    // page 2 is GoStore, giving ScrollToNextPage(2).
                    if(!shownOnce)
                    {
                        int i = 0;

						foreach (SpecialOfferUI specialOfferContainer in specialOfferContainers)
                        {
							CurrentOffer currentOffer = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(specialOfferContainer.trackId);
                            if (specialOfferContainer.gameObject.activeInHierarchy && currentOffer != null && !string.IsNullOrEmpty(currentOffer.Offer) && currentOffer.Promo == CurrentOffer.PromoMode.GoStore && i != 0)
                            {
                                infiniteScroll.ScrollToNextPage(i);
                                break;
                            }
                            i++;
                        }
                    }
                }
                // Marked after the scroll check, so that check still sees the first-time state.
                if (!shownOnce)
                {
                    shownOnce = true;
                }

                specialOfferAnimating = false;
                specialOfferShowing = true;
            });
            specialOfferOpenSequence.Play();
        }


        /// <summary>
        /// Public entry for closing. It does nothing when this object is inactive in the hierarchy,
        /// when the container is already hidden, or while a close is running, so repeated calls
        /// from CheckForBadState start only one close.
        /// </summary>
        public void DisableSpecialOffer()
        {
            if (!gameObject.activeInHierarchy) return;

            if (specialOfferContainer.activeSelf && !specialOfferHiding)
            {
                HideSpecialOffer();
            }
        }

        private void HideSpecialOffer()
        {
            // The container is reactivated so the close tweens stay visible. The hiding flag makes
            // ShowSpecialOffer return early until the callback clears it. The LayoutElement takes
            // over the height so the banner can shrink.
            specialOfferContainer.SetActive(true);
            specialOfferHiding = true;
            soContainerLayout.enabled = true;

            // Kill all running animations if there were any
            if (specialOfferOpenSequence != null)
            {
                specialOfferOpenSequence.Kill();
                specialOfferOpenSequence = null;
            }
            if (specialOfferCloseSequence != null)
            {
                specialOfferCloseSequence.Kill();
                specialOfferCloseSequence = null;
            }

            // Special offer close animation
            specialOfferCloseSequence = DOTween.Sequence();
            Canvas.ForceUpdateCanvases();

            // Image sink out and fade out
            Tweener soImageAlphaTweener = currentDisplayedOffer.soImageCanvas.DOFade(0, 0.2f).SetEase(Ease.InQuad);
            specialOfferCloseSequence.Append(soImageAlphaTweener);
            Tweener soImageScaleTweener = currentDisplayedOffer.soImageRect.DOScale(0.5f, 0.2f).SetEase(Ease.InQuad);
            specialOfferCloseSequence.Join(soImageScaleTweener);

            // Hide banner
            Tweener soBannerAlphaTweener = specialOfferBannerCanvas.DOFade(0, 0.2f);
            specialOfferCloseSequence.Join(soBannerAlphaTweener);

            // Hide timer at the same time as image
            if (currentDisplayedOffer.specialOfferEndsContainer.activeSelf)
            {
                Tweener soTimerAlphaTweener = currentDisplayedOffer.soTimerCanvas.DOFade(0, 0.2f);
                specialOfferCloseSequence.Join(soTimerAlphaTweener);
            }

            // Hide buttons at the same time as image
            Tweener soButtonAlphaTweener = currentDisplayedOffer.soButtonCanvas.DOFade(0, 0.2f);
            Tweener soLinkButtonAlphaTweener = currentDisplayedOffer.soLinkButtonCanvas.DOFade(0, 0.2f);
            specialOfferCloseSequence.Join(soButtonAlphaTweener);
            specialOfferCloseSequence.Join(soLinkButtonAlphaTweener);

            Tweener soButtonScaleTweener = currentDisplayedOffer.soButtonRect.DOScale(0.5f, 0.2f).SetEase(Ease.InBack);
            Tweener soLinkButtonScaleTweener = currentDisplayedOffer.soLinkButtonRect.DOScale(0.5f, 0.2f).SetEase(Ease.InBack);
            specialOfferCloseSequence.Join(soButtonScaleTweener);
            specialOfferCloseSequence.Join(soLinkButtonScaleTweener);

            // Jump out image shine
            Tweener soImageShineTweener = currentDisplayedOffer.soImageShineCanvas.DOFade(0, 0.1f);
            specialOfferCloseSequence.Join(soImageShineTweener);

            // Banner gets shorter
            TweenerCore<float, float, FloatOptions> bannerSizeTweener = DOTween.To(()=> soContainerLayout.preferredHeight, (x) => soContainerLayout.preferredHeight = x, 1, 0.4f).SetEase(Ease.InCubic);
            specialOfferCloseSequence.Join(bannerSizeTweener);

            specialOfferCloseSequence.AppendCallback(() =>
            {
                // The flags are cleared before the follow-up calls, so ShowSpecialOffer's hiding
                // guard lets a pending show through.
                specialOfferHiding = false;
                specialOfferShowing = false;
                soContainerLayout.enabled = false;
                specialOfferContainer.SetActive(false);

                MainMenuUI mainMenu = GameMaster.instance.pmc.mainMenu;
                // Only the launch carousel passes a pending shop scroll on to the main menu.
                if (this == mainMenu.launchCarousel && mainMenu.shopScrollPending)
                {
                    mainMenu.ScrollToShopPage(false);
                }
                if (showSpecialOfferPending)
                    ShowSpecialOffer();

                // A pending offer update runs only after the close has finished, when the
                // container is already inactive.
                if (specialOfferUpdatePending)
                {
                    UpdateSpecialOffers();
                }
            });
            specialOfferCloseSequence.Play();
        }
        #endregion

        /// <summary>
        /// Gives the scroll's LayoutElement the height of the tallest page whose own active flag is
        /// set; with no such page, both heights become 0. Example: active pages 300 and 420 tall
        /// and an inactive one 600 tall give 420.
        /// </summary>
        public void UpdateScrollSize()
        {
            if (infiniteScroll != null)
            {
                // Init and the forced canvas update run first, so the sizeDelta values read below
                // are current.
                infiniteScroll.Init();
                Canvas.ForceUpdateCanvases();

                float maxMinHeight = 0;
                foreach(SpecialOfferUI spOffer in specialOfferContainers)
                {
                    if (spOffer.gameObject.activeSelf)
                    {
                        if(spOffer.GetComponent<RectTransform>().sizeDelta.y > maxMinHeight)
                        {
                            maxMinHeight = spOffer.GetComponent<RectTransform>().sizeDelta.y;
                        }
                    }
                }

                infiniteScroll.GetComponent<LayoutElement>().minHeight = maxMinHeight;
                infiniteScroll.GetComponent<LayoutElement>().preferredHeight = maxMinHeight;
            }
        }

        /// <summary>
        /// Called by SpecialOfferUI when a reward animation finishes
        /// </summary>
        /// <param name="rewardSource">SpecialOfferUI that fired it. This carousel is the parent obj of the SpecialOfferUI that fired it</param>
        public void FinishSpecialOfferRewardAnimation(SpecialOfferUI rewardSource = null)
        {
            // Acts only while the flag is set and clears it first, so a second call for the same
            // reward is ignored. It then starts the banner close, makes the source page forget its
            // last offer, and refreshes every page.
            if (specialOfferRewardAnimating)
            {
                specialOfferRewardAnimating = false;
                DisableSpecialOffer();
                if (rewardSource != null)
                    rewardSource.LastOffer = null;
                UpdateSpecialOffers();
            }
        }

        public void UpdateSpecialOffers()
        {
            foreach (SpecialOfferUI specialOfferContainer in specialOfferContainers)
            {
                specialOfferContainer.UpdateSpecialOffer();
            }
        }

        /// <summary>
        /// Refreshes every page, syncs the indicator blips, may rotate one page, and finally checks
        /// for a bad display state.
        /// </summary>
        public void UIUpdate()
        {
            MetaRuleset metaRule = GameMaster.instance.MetaRuleset;
			foreach (SpecialOfferUI specialOfferContainer in specialOfferContainers)
            {
                specialOfferContainer.UIUpdate();
            }

            //Setup the blips to show which page is active
            if (infiniteScroll != null && infiniteScroll._itemCount < 2 && blipContainer.activeSelf)
            {
                blipContainer.SetActive(false);
            }
            else if (infiniteScroll != null && infiniteScroll._itemCount >= 2 && !blipContainer.activeSelf)
            {
                blipContainer.SetActive(true);
            }
            // The null check sits in the loop condition, so without a scroll no blip is touched.
            // Blips past the page count are hidden, and child 0 of a blip marks the selected page.
            for (int i = 0; infiniteScroll != null && i < blips.Length; i++)
            {
                if (blips[i].activeSelf && i >= infiniteScroll._itemCount)
                    blips[i].SetActive(false);
                else if (!blips[i].activeSelf && i < infiniteScroll._itemCount)
                    blips[i].SetActive(true);

                // currentPage can run past the page count in either direction, so it is folded
                // into the range 0 to count-1.
                if (infiniteScroll._itemCount != 0)
                {
                    int currentSelection = 0;
                    if (infiniteScroll.currentPage >= 0)
                    {
                        currentSelection = infiniteScroll.currentPage % infiniteScroll._itemCount;
                    }
                    else
                    {
                        // C#'s % keeps the sign of a negative dividend, so a multiple of the count
                        // large enough to make the sum non-negative is added first. Example: with
                        // count 3 and page -4, -4/3 is -1, the multiple is (1+1)*3 = 6, and
                        // (-4+6)%3 = 2. Page -1 gives (0+1)*3 = 3 and (-1+3)%3 = 2.
                        int blipMultiple = (Mathf.Abs(infiniteScroll.currentPage / infiniteScroll._itemCount) + 1) * infiniteScroll._itemCount;
                        currentSelection = (infiniteScroll.currentPage + blipMultiple) % infiniteScroll._itemCount;
                    }
                    if (blips[i].transform.GetChild(0).gameObject.activeSelf && i != currentSelection)
                        blips[i].transform.GetChild(0).gameObject.SetActive(false);
                    else if (!blips[i].transform.GetChild(0).gameObject.activeSelf && i == currentSelection)
                        blips[i].transform.GetChild(0).gameObject.SetActive(true);
                }
            }

            //Check other background pages to see if they are eligible to appear. Rotate the main ui on a loop 
            if (gameObject.activeInHierarchy && !specialOfferPurchasePending && !specialOfferRewardAnimating && !specialOfferHiding && !specialOfferUpdatePending && !showSpecialOfferPending && !specialOfferAnimating && infiniteScroll != null)
            {
                // Rotates one page when there are several pages, the scroll is idle,
                // OfferCarouselTurnTime seconds of unscaled time have passed since the last move,
                // and no active offer is about to end. Unscaled time is unaffected by
                // Time.timeScale.
                if (infiniteScroll._itemCount > 1 && !infiniteScroll.isMoving && Time.unscaledTime > infiniteScroll.lastMove + metaRule.StoreRules.OfferCarouselTurnTime && !SpecialOfferEndingSoon()) 
                {
                    //Scroll to the next page
                    infiniteScroll.ScrollToNextPage(1);
                }
            }

            CheckForBadState();
        }

        //Checks to see if we are failing to display a background
        private void CheckForBadState()
        {
            // Uses the same idle conditions as auto-rotation, so layouts in the middle of an
            // animation are not judged broken.
            if (gameObject.activeInHierarchy && !specialOfferPurchasePending && !specialOfferRewardAnimating && !specialOfferHiding && !specialOfferUpdatePending && !showSpecialOfferPending && !specialOfferAnimating && infiniteScroll != null)
            {
                bool brokenBehaviour = false;
                bool foundBackdrop = false;

                ScrollRect scrollRect = infiniteScroll.GetComponent<ScrollRect>();

				foreach (SpecialOfferUI btSpecialOfferUI in specialOfferContainers)
                {
                    CurrentOffer currentOffer = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(btSpecialOfferUI.trackId);

                    // A page counts as lacking its image when no load is pending and its sprite is
                    // missing or has a name containing Whitefill.
                    bool canDisplayBack = (!btSpecialOfferUI.ImageLoadPending && (btSpecialOfferUI.specialOfferImage.sprite == null || btSpecialOfferUI.specialOfferImage.sprite.name.Contains("Whitefill")));

                    //Remove background that shouldn't be active anymore and should be removed
                    if (btSpecialOfferUI.gameObject.activeInHierarchy && currentOffer != null && !string.IsNullOrEmpty(currentOffer.Offer) && canDisplayBack)
                    {
                        // The loop does not stop here, so every page in this state is deactivated
                        // in one pass.
                        brokenBehaviour = true;
                        btSpecialOfferUI.gameObject.SetActive(false);
                    }

                    //Check to see if we are even near a background

                    RectTransform backdropRect = btSpecialOfferUI.GetComponent<RectTransform>();

                    // The two tests reduce to: the page's x lies strictly between v and v+1000,
                    // where v is the negated content x. Example: content at -800 gives v = 800, so
                    // a page at 1200 counts and one at exactly 800 does not.
                    if (-scrollRect.content.anchoredPosition.x + 500 < backdropRect.anchoredPosition.x + 500)
                    {
                        if (-scrollRect.content.anchoredPosition.x + 500 > backdropRect.anchoredPosition.x - 500)
                        {
                            if (!foundBackdrop)
                            {
                                foundBackdrop = true;
                            }
                        }
                    }
                }

                // Either a deactivated page or no page inside that window starts the close.
                if (brokenBehaviour || !foundBackdrop)
                {
                    DisableSpecialOffer();
                }
            }
        }

		/// <summary>
		/// ShowSpecialOffer's gate. It returns true at the first page that is active itself, has a
		/// non-empty current offer, and has a missing or Whitefill sprite. Unlike CheckForBadState,
		/// it tests activeSelf and ignores ImageLoadPending, so a page still loading also blocks
		/// the show.
		/// </summary>
		private bool SpecialOfferImageNotLoaded()
        {
			foreach (SpecialOfferUI btSpecialOfferUI in specialOfferContainers)
            {
				CurrentOffer currentOffer = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(btSpecialOfferUI.trackId);
                bool canBeDisplayed = (btSpecialOfferUI.specialOfferImage.sprite == null || btSpecialOfferUI.specialOfferImage.sprite.name.Contains("Whitefill"));
				if (btSpecialOfferUI.gameObject.activeSelf && currentOffer != null && !string.IsNullOrEmpty(currentOffer.Offer) && canBeDisplayed)
                {
                    Debug.Log(string.Format("Offer {0} image not available. Canceling carousel activation", btSpecialOfferUI.trackId));
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// True when any page active in the hierarchy has a current offer whose effective end,
		/// minus moveDelay, has passed on the client UTC clock. UIUpdate holds auto-rotation while
		/// this is true.
		/// </summary>
		private bool SpecialOfferEndingSoon()
        {
			foreach (SpecialOfferUI btSpecialOfferUI in specialOfferContainers)
			{
				if (btSpecialOfferUI.gameObject.activeInHierarchy)
				{
					CurrentOffer currentOffer = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(btSpecialOfferUI.trackId);
					if (currentOffer != null && !String.IsNullOrEmpty(currentOffer.Offer))
					{
						// Starting at MaxValue means an offer with neither DropAfter nor End never
						// counts as ending; subtracting 5 seconds from MaxValue stays in range.
						DateTime? endDate = DateTime.MaxValue;

						//If DropAfter exists and it's earlier than 'End', we use that as the EndDate
						if (currentOffer.DropAfter.HasValue)
						{
							endDate = currentOffer.DropAfter.Value;
						}

						if (currentOffer.End.HasValue)
						{
							// The earlier of DropAfter and End wins. Example: DropAfter 30s away
							// and End 60s away leave 30s; minus 5 gives 25s, so the offer counts
							// as ending 25s from now.
							if (endDate > currentOffer.End.Value)
							{
								endDate = currentOffer.End.Value;
							}
						}

                        //Adjust End date by moveDelay seconds so an offer close to its end counts as ending.
                        endDate = endDate - (new TimeSpan(0,0,(int)moveDelay));

						//The offer is ending soon.
						if (GameMaster.instance.ClientTimeUTC() > endDate.Value)
						{
							return true;
						}
					}
				}

			}

			return false;
        }

        /// <summary>
        /// Passes the shop refresh on to every page, active or not.
        /// </summary>
        public void OnShopRefresh()
        {
            foreach (SpecialOfferUI specialOfferContainer in specialOfferContainers)
            {
                specialOfferContainer.OnShopRefresh();
            }
        }
    }
}
