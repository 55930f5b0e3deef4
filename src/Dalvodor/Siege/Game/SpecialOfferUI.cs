/*
 * Shows one special offer from the player's OfferState, chosen by trackId, inside a carousel, and
 * keeps its countdown, price colour and image current. UpdateSpecialOffer decides whether and what
 * to show, then EnableSpecialOffer starts the SetUpSpecialOffer coroutine on the shop, which fills
 * labels, loads the image and asks the carousel to show it. UIUpdate runs the deferred rebuild or
 * refreshes the countdown, and on expiry disables the offer and requests new ones. Images are
 * cached as PNG files under persistentDataPath/offers, with last-use times kept as JSON in the
 * PlayerPrefs key "ImageRecord" and pruned after seven days. The carousel flags (update pending,
 * hiding, purchase pending, reward animating) are shared state that gates when a rebuild may run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Linq;

namespace Dalvodor.Siege.Game
{
    public class SpecialOfferUI : MonoBehaviour
    {
        /// <summary>
        /// Offer track this instance reads from OfferState; the value "launch" gets special
        /// handling in OnLinkPress and in the GoStore promo branch.
        /// </summary>
        public string trackId;

        /// <summary>
        /// Offer id last sent to display; UpdateSpecialOffer skips the rebuild while the current
        /// offer still matches it, and it is reset to null whenever the offer is disabled so the
        /// next offer is always rebuilt.
        /// </summary>
        public string LastOffer { get; set; }
        public SpecialOfferCarouselUI carousel;
        public GameObject specialOfferEndsContainer;
        public GameObject specialOfferButton;
        public GameObject specialOfferLinkButton;
        public TextMeshProUGUI specialOfferEndsLabel;
        public TextMeshProUGUI specialOfferButtonLabel;
        public TextMeshProUGUI specialOfferLinkButtonLabel;
        public LayoutElement specialOfferImageLayout;
        public Image specialOfferImage;
        public RectTransform specialOfferImageShine;
        public Image specialOfferGoldIcon;
        public Image specialOfferGemIcon;
        /// <summary>
        /// Handle of the setup coroutine; it is started on the ShopUI component, so it must also be
        /// stopped through ShopUI, as Unity stops coroutines only on the behaviour that started
        /// them.
        /// </summary>
        public Coroutine specialOfferCoroutine;
        public RectTransform soImageRect;
        public RectTransform soTimerRect;
        public CanvasGroup soTimerCanvas;
        public CanvasGroup soImageCanvas;
        public CanvasGroup soImageShineCanvas;
        public RectTransform soButtonRect;
        public CanvasGroup soButtonCanvas;
        public RectTransform soLinkButtonRect;
        public CanvasGroup soLinkButtonCanvas;
        /// <summary>
        /// Link target for the link button, set by SetUpSpecialOffer; OnLinkPress treats a value
        /// containing '.' as a URL and any other non-empty value as an in-app navigation target.
        /// </summary>
        string buttonLink = string.Empty;
        /// <summary>
        /// True from the start of SetUpSpecialOffer until the cached or downloaded image result is
        /// known, whether or not a texture was obtained.
        /// </summary>
        public bool ImageLoadPending { get; set; }
        
        /// <summary>
        /// Caches the rects and canvas groups of the offer parts; the two button rects come from
        /// the buttons' parent objects, while their canvas groups come from the buttons themselves.
        /// </summary>
        private void Init()
        {
            soTimerRect = specialOfferEndsContainer.GetComponent<RectTransform>();
            soTimerCanvas = specialOfferEndsContainer.GetComponent<CanvasGroup>();
            soImageRect = specialOfferImageLayout.GetComponent<RectTransform>();
            soImageCanvas = specialOfferImageLayout.GetComponent<CanvasGroup>();
            soImageShineCanvas = specialOfferImageShine.GetComponent<CanvasGroup>();
            soButtonRect = specialOfferButton.transform.parent.GetComponent<RectTransform>();
            soButtonCanvas = specialOfferButton.GetComponent<CanvasGroup>();
            soLinkButtonRect = specialOfferLinkButton.transform.parent.GetComponent<RectTransform>();
            soLinkButtonCanvas = specialOfferLinkButton.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Consumes the pending-update flag with one full rebuild; otherwise, while the container
        /// is visible and not hiding, only refreshes the countdown.
        /// </summary>
        public void UIUpdate()
        {
            if (carousel.specialOfferUpdatePending)
            {
                carousel.specialOfferUpdatePending = false;

                UpdateSpecialOffer();
            }
            else if (carousel.specialOfferContainer.activeSelf && !carousel.specialOfferHiding)
            {
                CurrentOffer currentOffer = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(trackId);
                if (currentOffer == null)
                {
                    // With no current offer for this track the whole offer object is hidden.
                    gameObject.SetActive(false);
                    return;
                }

                DateTime? timerEnd = null;

                // Deadline shown depends on the timer mode: End uses End, Maximum uses DropAfter,
                // Minimum uses KeepUntil, Off shows no countdown; any other value throws.
                switch (currentOffer.TimerMode)
                {
                    case CurrentOffer.OfferTimerMode.Off:
                        break;
                    case CurrentOffer.OfferTimerMode.End:
                        timerEnd = currentOffer.End;
                        break;
                    case CurrentOffer.OfferTimerMode.Maximum:
                        timerEnd = currentOffer.DropAfter;
                        break;
                    case CurrentOffer.OfferTimerMode.Minimum:
                        timerEnd = currentOffer.KeepUntil;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (timerEnd != null)
                {
                    // A negative remainder means the deadline has passed; e.g. deadline 12:00:30
                    // and client time 12:00:00 gives 30 seconds to display.
                    var timeLeft = timerEnd.Value - GameMaster.instance.ClientTimeUTC();
                    if (timeLeft.TotalSeconds >= 0)
                    {
                        specialOfferEndsLabel.text = $"{ScriptLocalization.Get("OfferEnds")} <color=#F2DC8BFF>{UIStringUtils.TimeStringForSeconds(timeLeft)}</color>";
                        gameObject.SetActive(true);
                    }
                    else if (gameObject.activeInHierarchy)
                    {
                        // Expired while visible: the offer is disabled, LastOffer cleared so a
                        // replacement is rebuilt, and a new-offers request is sent only if none is
                        // already in route, so repeated frames do not send duplicates.
                        carousel.DisableSpecialOffer();
                        LastOffer = null;

                        if (!CheckNewOffersRequest.OfferInRoute)
                        {
                            CheckNewOffersRequest request = new CheckNewOffersRequest();
                            request.Send();
                        }
                    }
                }
                else
                {
                    // Without a deadline the object just stays active; no countdown text is
                    // refreshed.
                    gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Full rebuild of the displayed offer; if the shop is not active in the hierarchy or the
        /// carousel is hiding, it sets the pending flag for UIUpdate to retry, but during a pending
        /// purchase or reward animation it returns without setting it.
        /// </summary>
        public void UpdateSpecialOffer()
        {
            if (!GameMaster.instance.pmc.mainMenu.Shop.gameObject.activeInHierarchy || carousel.specialOfferHiding)
            {
                carousel.specialOfferUpdatePending = true;
                return;
            }
            if (carousel.specialOfferPurchasePending || carousel.specialOfferRewardAnimating)
                return;

            // Running a rebuild counts as the answer to any outstanding new-offers request, so the
            // in-route flag is cleared.
            CheckNewOffersRequest.OfferInRoute = false;

            Player player = GameMaster.instance.pmc.player;
            OfferState offerState = player.OfferState;
            var co = offerState.GetCurrentOffer(trackId);
            if (co == null || string.IsNullOrEmpty(co.Offer))
            {
                // Only an active offer is disabled, so an already hidden one keeps its LastOffer.
                if (gameObject.activeSelf)
                {
                    carousel.DisableSpecialOffer();
                    LastOffer = null;
                }
            }
            else
            {
                // Cutoff is the earlier of DropAfter and End, less one minute; e.g. DropAfter
                // 18:00 and End 17:30 give 17:29, so at 17:29:30 the offer is only logged and not
                // shown. With neither set the cutoff is DateTime.MaxValue less one minute.
                DateTime utcDateTime = DateTime.MaxValue;

                if (co.DropAfter != null) utcDateTime = co.DropAfter.Value;

                if (co.End != null)
                {
                    if (co.End.Value < utcDateTime)
                        utcDateTime = co.End.Value;
                }

                utcDateTime -= new TimeSpan(0, 1, 0);
                if (GameMaster.instance.ClientTimeUTC() > utcDateTime)
                {
                    Debug.LogWarning("Not showing offer " + co.Offer);
                    Debug.LogWarning("DropAfter " + co.DropAfter);
                    if (co.End != null)
                        Debug.LogWarning("End.Vale " + co.End.Value);
                    return;
                }
                // Rebuild only for a different offer id or when the carousel object is inactive;
                // the same offer already shown is left untouched.
                if (co.Offer != LastOffer || !carousel.gameObject.activeSelf)
                {
                    DateTime? timerEnd = null;

                    switch (co.TimerMode)
                    {
                        case CurrentOffer.OfferTimerMode.Off:
                            break;
                        case CurrentOffer.OfferTimerMode.End:
                            timerEnd = co.End;
                            break;
                        case CurrentOffer.OfferTimerMode.Maximum:
                            timerEnd = co.DropAfter;
                            break;
                        case CurrentOffer.OfferTimerMode.Minimum:
                            timerEnd = co.KeepUntil;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // ButtonText may carry a link: "#key#target" gives the localized key and
                    // target (Split yields "", key, target); "label#target" gives the raw label
                    // and target; text without '#' is the link-button label with no link.
                    string buttonText = null, linkText = null, linkButtonText = null;

                    if (!string.IsNullOrEmpty(co.ButtonText) && co.ButtonText[0] == '#')
                    {
                        var parts = co.ButtonText.Split('#');
                        linkButtonText = parts.Length > 1 ? ScriptLocalization.Get(parts[1]) : string.Empty;
                        linkText = parts.Length > 2 ? parts[2] : string.Empty;
                    }
                    else if (!string.IsNullOrEmpty(co.ButtonText) && co.ButtonText.Contains('#'))
                    {
                        var parts = co.ButtonText.Split('#');
                        linkButtonText = parts.Length > 0 ? parts[0] : string.Empty;
                        linkText = parts.Length > 1 ? parts[1] : string.Empty;
                    }
                    else if (!string.IsNullOrEmpty(co.ButtonText))
                    {
                        linkButtonText = co.ButtonText;
                    }

                    // Main button text per purchase type: Free is localized, Gem and Coin show the
                    // quantity, NONE leaves it null so the button is hidden.
                    switch (co.Type)
                    {
                        case CurrentOffer.OfferPurchaseType.Free:
                            buttonText = ScriptLocalization.Get("Free");
                            break;
                        case CurrentOffer.OfferPurchaseType.IAP:
                            // IAP offers are hidden and recorded first, then shown only from the
                            // SKU callback once a price string for the SKU exists; the return
                            // skips the synchronous EnableSpecialOffer below, and the callback
                            // uses the captured texts and timer.
                            carousel.DisableSpecialOffer();
                            LastOffer = co.Offer;
                            IAPManager.AddNewSKU(co.IAPSKU, () =>
                            {
                                if (GameMaster.instance.gemStorePrices.ContainsKey(co.IAPSKU))
                                {
                                    buttonText = GameMaster.instance.gemStorePrices[co.IAPSKU];
                                    EnableSpecialOffer(co.ImageURL, buttonText, linkButtonText, linkText, timerEnd, co.Type, co.quantity);
                                }
                            });
                            return;
                        case CurrentOffer.OfferPurchaseType.Gem:
                            buttonText = co.quantity.ToString();
                            break;
                        case CurrentOffer.OfferPurchaseType.Coin:
                            buttonText = co.quantity.ToString();
                            break;
                        case CurrentOffer.OfferPurchaseType.NONE:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    EnableSpecialOffer(co.ImageURL, buttonText, linkButtonText, linkText, timerEnd, co.Type, co.quantity);

                    // Recorded after the setup starts, so the next UpdateSpecialOffer for the same
                    // offer does nothing.
                    LastOffer = co.Offer;

                }
            }
        }

        /// <summary>
        /// Returns early without a GameMaster, pmc or player; any running setup is stopped first so
        /// only the newest offer's setup from this instance writes the labels and image.
        /// </summary>
        public void EnableSpecialOffer(string imageUrl, string buttonText, string linkButtonText, string buttonLink, DateTime? offerEnds, CurrentOffer.OfferPurchaseType purchaseType, int cost = 0)
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null)
                return;

            ShopUI shopUI = GameMaster.instance.pmc.mainMenu.Shop;

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            if (specialOfferCoroutine != null)
            {
                shopUI.StopCoroutine(specialOfferCoroutine);
                specialOfferCoroutine = null;
            }

            specialOfferCoroutine = shopUI.StartCoroutine(SetUpSpecialOffer(imageUrl, buttonText, linkButtonText, buttonLink, offerEnds, purchaseType, cost));
        }

        /// <summary>
        /// Fills labels, icons and colours, loads the image, then applies the promo mode and shows
        /// the carousel; failures hide the offer.
        /// </summary>
        IEnumerator SetUpSpecialOffer(string imageUrl, string buttonText, string linkButtonText, string buttonLink, DateTime? offerEnds, CurrentOffer.OfferPurchaseType purchaseType, int cost = 0)
        {
            var gm = GameMaster.instance;
            var player = GameMaster.instance.pmc.player;
            ShopUI shopUI = GameMaster.instance.pmc.mainMenu.Shop;
            ImageLoadPending = true;
            // Each check waits a single frame only; the conditions are not tested again after the
            // wait.
            if (carousel.specialOfferPurchasePending || carousel.specialOfferRewardAnimating)
            {
                yield return null;
            }
            if (carousel.soContainerLayout.enabled || carousel.specialOfferRewardAnimating)
            {
                yield return null;
            }
            // A null or empty text hides the corresponding button, and a null deadline hides the
            // countdown container.
            specialOfferButton.SetActive(!string.IsNullOrEmpty(buttonText));
            specialOfferButtonLabel.text = buttonText;
            specialOfferLinkButton.SetActive(!string.IsNullOrEmpty(linkButtonText));
            specialOfferLinkButtonLabel.text = linkButtonText;
            specialOfferEndsContainer.SetActive(offerEnds != null);
            this.buttonLink = buttonLink;
            // Countdown text is computed once here; UIUpdate keeps it current afterwards.
            if (offerEnds != null) specialOfferEndsLabel.text = $"{ScriptLocalization.Get("OfferEnds")} <color=#F2DC8BFF>{UIStringUtils.TimeStringForSeconds(offerEnds.Value - gm.ClientTimeUTC())}</color>";
            // Coin and Gem offers show their currency icon and colour the price by comparing cost
            // with the balance; other types hide both icons and use the can-afford colour.
            switch (purchaseType)
            {
                case CurrentOffer.OfferPurchaseType.Coin:
                    specialOfferGemIcon.gameObject.SetActive(false);
                    specialOfferGoldIcon.gameObject.SetActive(true);
                    if (cost <= player.PlayerProgress.Gold)
                    {
                        specialOfferButtonLabel.color = shopUI.canAffordColor;
                    }
                    else
                    {
                        specialOfferButtonLabel.color = shopUI.cantAffordColor;
                    }
                    break;
                case CurrentOffer.OfferPurchaseType.Gem:
                    specialOfferGemIcon.gameObject.SetActive(true);
                    specialOfferGoldIcon.gameObject.SetActive(false);
                    if (cost <= player.PlayerProgress.Gems)
                    {
                        specialOfferButtonLabel.color = shopUI.canAffordColor;
                    }
                    else
                    {
                        specialOfferButtonLabel.color = shopUI.cantAffordColor;
                    }
                    break;
                default:
                    specialOfferGemIcon.gameObject.SetActive(false);
                    specialOfferGoldIcon.gameObject.SetActive(false);
                    specialOfferButtonLabel.color = shopUI.canAffordColor;
                    break;
            }

            // Stale cache entries are pruned before the lookup, so an image unused for seven days
            // is downloaded again.
            ClearOldImageRecords();

            // On a cache miss the image is downloaded, decoded into an ARGB32 texture and saved to
            // the cache; on a download error tex stays null and the failure branch below runs.
            Texture2D tex = LoadImageFromCache(imageUrl);
            if (tex == null)
            {
                WWW www = new WWW(imageUrl);
                yield return www;
                if (string.IsNullOrEmpty(www.error) && www.texture != null)
                {
                    tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    www.LoadImageIntoTexture(tex);
                    SaveImageToCache(imageUrl, tex);
                }
            }
            ImageLoadPending = false;
            if (tex != null)
            {
                // An IAP offer without a price text is not shown even with a loaded image; it
                // falls through to the error branch.
                if (purchaseType != CurrentOffer.OfferPurchaseType.IAP || (!string.IsNullOrEmpty(buttonText)))
                {
                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    float width = soImageRect.sizeDelta.x;
                    // Height follows the image aspect ratio at the current width; e.g. a 1024x512
                    // image in a 600-wide rect gets preferred height 300.
                    specialOfferImageLayout.preferredHeight = ((float)tex.height / (float)tex.width) * width;
                    specialOfferImage.sprite = sprite;

                    var cOff = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer(trackId);
                    carousel.showSpecialOfferPending = true;
                    // Tab marks the main menu as having an offer for this track; GoStore scrolls
                    // to the shop page once per offer id when not on page 0, but only marks the
                    // scroll as pending while a "launch" offer exists.
                    switch (cOff.Promo)
                    {
                        case CurrentOffer.PromoMode.Tab:
                            GameMaster.instance.pmc.mainMenu.SetHasSpecialOffer(true, trackId);
                            break;
                        case CurrentOffer.PromoMode.GoStore:
                            if (GameMaster.instance.pmc.mainMenu.currentTierPage != 0 && ShopUI.GoStoreLastOffer != cOff.Offer)
                            {
                                var currentOffer = GameMaster.instance.pmc.player.OfferState.GetCurrentOffer("launch");
                                if (currentOffer != null)
                                {
                                    GameMaster.instance.pmc.mainMenu.shopScrollPending = true;
                                }
                                else
                                {
                                    ShopUI.GoStoreLastOffer = cOff.Offer;
                                    GameMaster.instance.pmc.mainMenu.ScrollToShopPage(false);
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // Shown at once only on page 0 with no page change or carousel animation
                    // running; otherwise the launch carousel is still shown if it never was, and
                    // any other carousel only updates its scroll size.
                    if (GameMaster.instance.pmc.mainMenu.currentTierPage == 0 && !GameMaster.instance.pmc.mainMenu.changingPages &&
                            !carousel.specialOfferHiding && !carousel.specialOfferAnimating && !carousel.specialOfferShowing)
                    {
                        carousel.ShowSpecialOffer();
                    }
                    else
                    {
                        if (carousel == GameMaster.instance.pmc.mainMenu.launchCarousel && !carousel.shownOnce)
                        {
                            carousel.ShowSpecialOffer();
                        }
                        else
                        {
                            carousel.UpdateScrollSize();
                        }
                    }
                    // Success ends the coroutine here, skipping the hide-and-log code below.
                    yield break;
                }
            }
            // Either failure hides the offer object; the log tells a missing IAP price apart from
            // a failed image load.
            if (purchaseType == CurrentOffer.OfferPurchaseType.IAP && string.IsNullOrEmpty(buttonText))
            {
                gameObject.SetActive(false);
                Debug.LogError("Special offer button text missing");
            }
            else
            {
                gameObject.SetActive(false);
                Debug.LogError("Special offer image failed to load texture: " + imageUrl);
            }
        }

        /// <summary>
        /// Coin, Gem and Free offers send a purchase request with this component as source, IAP
        /// starts a store purchase; each sets the purchase-pending flag, which blocks
        /// UpdateSpecialOffer. NONE does nothing.
        /// </summary>
        public void OnSpecialOfferButtonPress()
        {
            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null)
                return;

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = pmc.player;

            CurrentOffer currentOffer = player.OfferState.GetCurrentOffer(trackId);

            switch (currentOffer.Type)
            {
                case CurrentOffer.OfferPurchaseType.Coin:
                    if (player.PlayerProgress.Gold >= currentOffer.quantity)
                    {
                        PurchaseOfferWebRequest purchaseWR = new PurchaseOfferWebRequest();
                        purchaseWR.Send(currentOffer.Track, currentOffer.Offer, string.Empty, this);
                        carousel.specialOfferPurchasePending = true;
                    }
                    else
                    {
                        // Short on gold: the popup is given the gems needed to cover the gold
                        // balance and this method as its callback.
                        PurchaseCoinsForGemsPopup.instance.ShowPopup(GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(currentOffer.quantity, player.PlayerProgress), OnSpecialOfferButtonPress, pmc);
                    }
                    break;
                case CurrentOffer.OfferPurchaseType.Gem:
                    if (player.PlayerProgress.Gems >= currentOffer.quantity)
                    {
                        PurchaseOfferWebRequest purchaseWR = new PurchaseOfferWebRequest();
                        purchaseWR.Send(currentOffer.Track, currentOffer.Offer, string.Empty, this);
                        carousel.specialOfferPurchasePending = true;
                    }
                    else
                    {
                        NotEnoughGemsPopup.instance.ShowPopup(pmc);
                    }
                    break;
                case CurrentOffer.OfferPurchaseType.IAP:
                    // Source and track are recorded before BeginPurchase so the IAP manager knows
                    // which offer the purchase belongs to.
                    GameMaster.instance.iapManager.pendingOfferSource = this;
                    IAPManager.currentPurchaseTrack = trackId;
                    GameMaster.instance.iapManager.BeginPurchase(currentOffer.IAPSKU, "OFFER", currentOffer.Offer);
                    carousel.specialOfferPurchasePending = true;
                    break;
                case CurrentOffer.OfferPurchaseType.Free:
                    PurchaseOfferWebRequest purchaseWR1 = new PurchaseOfferWebRequest();
                    purchaseWR1.Send(currentOffer.Track, currentOffer.Offer, string.Empty, this);
                    carousel.specialOfferPurchasePending = true;
                    break;
            }
        }

        /// <summary>
        /// A non-empty link without '.' navigates inside the app and also closes a "launch" offer;
        /// a link with '.' opens as a URL and leaves the offer shown; an empty link just closes the
        /// offer.
        /// </summary>
        public void OnLinkPress()
        {
            if (!string.IsNullOrEmpty(buttonLink) && !buttonLink.Contains("."))
            {
                GameMaster.instance.DoAppNavigation(buttonLink);
                if (trackId == "launch")
                {
                    carousel.DisableSpecialOffer();
                }
            }
            else if (!string.IsNullOrEmpty(buttonLink) && buttonLink.Contains("."))
            {
                Application.OpenURL(buttonLink);
            }
            else
            {
                carousel.DisableSpecialOffer();
            }
        }

        /// <summary>
        /// Recolours the price after balances change, using the same afford rules as
        /// SetUpSpecialOffer; with no current offer the label is left unchanged.
        /// </summary>
        public void OnShopRefresh()
        {
            var pmc = GameMaster.instance.pmc;
            Player player = pmc.player;
            var currentOffer = player.OfferState.GetCurrentOffer(trackId);
            if (currentOffer != null)
            {
                switch (currentOffer.Type)
                {
                    case CurrentOffer.OfferPurchaseType.Coin:
                        if (currentOffer.quantity <= pmc.player.PlayerProgress.Gold)
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.canAffordColor;
                        }
                        else
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.cantAffordColor;
                        }
                        break;
                    case CurrentOffer.OfferPurchaseType.Gem:
                        if (currentOffer.quantity <= pmc.player.PlayerProgress.Gems)
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.canAffordColor;
                        }
                        else
                        {
                            specialOfferButtonLabel.color = pmc.mainMenu.Shop.cantAffordColor;
                        }
                        break;
                    default:
                        specialOfferButtonLabel.color = pmc.mainMenu.Shop.canAffordColor;
                        break;
                }
            }
        }

        /// <summary>
        /// The cache file name is the URL part after the last '/'; e.g. ".../img/sale.png" gives
        /// "sale.png". A slash at position 0 or as the last character, or no slash, saves nothing,
        /// and URLs sharing a final segment share one file.
        /// </summary>
        public void SaveImageToCache(string imageUrl, Texture2D texture)
        {
            int lastIndx = imageUrl.LastIndexOf('/');
            if (lastIndx > 0 && lastIndx < imageUrl.Length - 1)
            {
                string savePath = Application.persistentDataPath + "/offers/";

                //Check if directory doesn't exist 
                if (!Directory.Exists(savePath))
                {
                    //Create directory if it doesn't exist
                    Directory.CreateDirectory(savePath);
                }

                string file = imageUrl.Substring(lastIndx + 1);

                var bytes = texture.EncodeToPNG();
                File.WriteAllBytes(savePath + file, bytes);

                //Save Data
                var testSave = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));
                Dictionary<string, DateTime> imageRecord = testSave == null ? new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(testSave);
                DateTime now = GameMaster.instance.ClientTimeUTC();
                // Saving refreshes the last-use time, which restarts the seven-day pruning clock
                // for this file.
                if (imageRecord.ContainsKey(file))
                {
                    imageRecord[file] = now;
                }
                else
                {
                    imageRecord.Add(file, now);
                }

                PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));
            }
        }

        /// <summary>
        /// Uses the same file-name rule as SaveImageToCache; a hit needs both a record entry and
        /// the file on disk, and refreshes the last-use time so images still in use are not pruned.
        /// Otherwise returns null.
        /// </summary>
        public Texture2D LoadImageFromCache(string imageUrl)
        {
            int lastIndx = imageUrl.LastIndexOf('/');
            if (lastIndx > 0 && lastIndx < imageUrl.Length - 1)
            {
                string file = imageUrl.Substring(lastIndx + 1);

                string savePath = Application.persistentDataPath + "/offers/";

                //Check if directory doesn't exist 
                if (!Directory.Exists(savePath))
                {
                    //Create directory if it doesn't exist
                    Directory.CreateDirectory(savePath);
                }

                //Check if Data Exists
                var testSave = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));
                Dictionary<string, DateTime> imageRecord = testSave == null ? new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(testSave);
                DateTime now = GameMaster.instance.ClientTimeUTC();
                if (imageRecord.ContainsKey(file) && File.Exists(savePath + file))
                {
                    imageRecord[file] = now;
                    PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));

                    var bytes = File.ReadAllBytes(savePath + file);
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false) { filterMode = FilterMode.Bilinear };
                    // LoadImage replaces the 2x2 placeholder size with the decoded image size.
                    tex.LoadImage(bytes);
                    return tex;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes cached files whose last use is seven or more days old and files with no record
        /// at all, then drops expired records even if their file is gone, and saves the record. If
        /// the folder is missing it is created and the method returns without saving.
        /// </summary>
        public void ClearOldImageRecords()
        {
            var testSave = PlayerPrefs.GetString("ImageRecord", JsonConvert.SerializeObject(new Dictionary<string, DateTime>()));
            Dictionary<string, DateTime> imageRecord = testSave == null ? new Dictionary<string, DateTime>() : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(testSave);
            DateTime now = GameMaster.instance.ClientTimeUTC();
            string savePath = Application.persistentDataPath + "/offers/";

            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(savePath);
            FileInfo[] info = dir.GetFiles();

            foreach (FileInfo f in info)
            {
                var file = f.Name;
                // Example: last used on day 1 at noon, now day 8 at noon gives exactly seven days,
                // and <= makes that expired.
                if ((imageRecord.ContainsKey(file) && File.Exists(savePath + file)) && imageRecord[file] + TimeSpan.FromDays(7) <= now)
                {
                    File.Delete(savePath + file);
                    imageRecord.Remove(file);
                }
                else if (!imageRecord.ContainsKey(file))
                {
                    File.Delete(savePath + file);
                }
            }

            // Expired keys are collected first because removing from a dictionary while
            // enumerating its Keys throws.
            List<string> keysToRemove = new List<string>();

            foreach (var key in imageRecord.Keys)
            {
                if (imageRecord[key] + TimeSpan.FromDays(7) <= now)
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (var key in keysToRemove)
            {
                imageRecord.Remove(key);
            }

            PlayerPrefs.SetString("ImageRecord", JsonConvert.SerializeObject(imageRecord));
        }
    }
}
