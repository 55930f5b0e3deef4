/*
 * Drives in-app purchases through Unity IAP. Initialize collects the non-empty product ids from
 * the store rules, plus SKUs queued by AddNewSKU, and registers them all as consumables;
 * OnInitialized then hands the localized prices to GameMaster. BeginPurchase records the purchase
 * id and type in PlayerPrefs, locks the shop UI and starts the store purchase. The store then
 * calls ProcessPurchase, which caches the product, builds a verification record from the Google
 * receipt and sends it to the server request chosen by the purchase type. ConfirmPendingPurchase
 * closes the store transaction, unlocks the UI, reports successful purchases to the
 * TiltingPointSDK and Facebook, and clears the cached product so another purchase can start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using TiltingPoint;
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using Facebook.Unity;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    // Adapted from boilerplate purchasing code example
    public class IAPManager : IStoreListener
    {
        /// <summary>
        /// SKUs added at runtime through AddNewSKU. The list is static so these SKUs are re-added
        /// each time Initialize rebuilds the product list.
        /// </summary>
        static List<string> skusList = new List<string>();
        /// <summary>
        /// Callbacks to run when the store next finishes initializing, keyed by SKU. OnInitialized
        /// removes only the entries whose callback is not null.
        /// </summary>
        static Dictionary<string, System.Action> WhenNewSKUReady = new Dictionary<string, System.Action>();

        private IStoreController _controller;
        private IExtensionProvider _extensions;
        /// <summary>
        /// The product whose transaction is being verified. ProcessPurchase sets it and the end of
        /// ConfirmPendingPurchase clears it. While it is not null, OutstandingPurchaseExists is
        /// true and BeginPurchase refuses to start another purchase.
        /// </summary>
        private Product currentlyPurchasingProduct;

        /// <summary>
        /// Set to true only by OnInitialized. While it is false, BeginPurchase shows a
        /// purchasing-not-available alert instead of buying.
        /// </summary>
        private bool iapInitialized;

        //Used for 'free' backgrounds to hook in opening the free background purchase UI message
        public SpecialOfferUI pendingOfferSource { get; set; }

        /// <summary>
        /// Caller-supplied id of the purchase in progress. It is kept in PlayerPrefs rather than a
        /// field so it persists across app restarts, since the store may deliver a still-pending
        /// transaction to ProcessPurchase in a later session. MEGAOFFER and OFFER requests send it
        /// to the server, and MEGAOFFER rewards are looked up by it.
        /// </summary>
        public static string currentPurchaseId
        {
            get
            {
                return PlayerPrefs.GetString("iap:currentPurchaseId", string.Empty);
            }
            set
            {
                PlayerPrefs.SetString("iap:currentPurchaseId", value);
            }
        }

        /// <summary>
        /// Track value sent with OFFER purchases; it is emptied once an OFFER request has been
        /// sent.
        /// </summary>
        public static string currentPurchaseTrack
        {
            get
            {
                return PlayerPrefs.GetString("iap:currentPurchaseTrack", string.Empty);
            }
            set
            {
                PlayerPrefs.SetString("iap:currentPurchaseTrack", value);
            }
        }

        /// <summary>
        /// Purchase kind stored by BeginPurchase. ProcessPendingPurchase and ConfirmPendingPurchase
        /// switch on it with GEMS, TIERBUNDLE, MEGAOFFER and OFFER; an empty or any other value
        /// takes their default branches.
        /// </summary>
        public static string currentPurchaseType
        {
            get
            {
                return PlayerPrefs.GetString("iap:currentPurchaseType", string.Empty);
            }
            set
            {
                PlayerPrefs.SetString("iap:currentPurchaseType", value);
            }
        }

        /// <summary>
        /// Builds a fresh product configuration and starts Unity IAP initialization. The result
        /// arrives later in OnInitialized or OnInitializeFailed, so iapInitialized is reset first
        /// and purchases are refused until the store reports back.
        /// </summary>
        public void Initialize(MetaRuleset rules)
        {
            iapInitialized = false;
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Ids are gathered from gem items, tier bundles, SKU-type mega offers, common offer
            // SKUs and runtime SKUs, in that order. The ContainsKey checks drop repeats, so an id
            // shared by two rules reaches the builder once.
            Dictionary<string, UnityEngine.Purchasing.ProductType> productIdsAndTypes = new Dictionary<string, UnityEngine.Purchasing.ProductType>();
            foreach (IapRule rule in rules.StoreRules.GemItems)
            {
                if (!string.IsNullOrEmpty(rule.IAPId) && !productIdsAndTypes.ContainsKey(rule.IAPId))
                {
                    productIdsAndTypes.Add(rule.IAPId, UnityEngine.Purchasing.ProductType.Consumable);
                }
            }

            foreach (TierBundleRuleV2 rule in rules.StoreRules.TierBundleItemsV2)
            {
                if (string.IsNullOrEmpty(rule.BundleStoreId))
                    continue;

                if (!string.IsNullOrEmpty(rule.BundleStoreId) && !productIdsAndTypes.ContainsKey(rule.BundleStoreId))
                {
                    productIdsAndTypes.Add(rule.BundleStoreId, UnityEngine.Purchasing.ProductType.Consumable);
                }
            }

            foreach (MegaOfferRule rule in rules.StoreRules.MegaOfferRules)
            {
                // A mega offer bought some other way than with a store SKU has no store product to
                // register.
                if (rule.PurchaseType != OfferPurchaseType.SKU)
                    continue;

                if (!string.IsNullOrEmpty(rule.StoreId) && !productIdsAndTypes.ContainsKey(rule.StoreId))
                {
                    productIdsAndTypes.Add(rule.StoreId, UnityEngine.Purchasing.ProductType.Consumable);
                }
            }

            foreach (string offerSKU in rules.StoreRules.CommonOfferSKUs)
            {
                if (!string.IsNullOrEmpty(offerSKU) && !productIdsAndTypes.ContainsKey(offerSKU))
                {
                    productIdsAndTypes.Add(offerSKU, UnityEngine.Purchasing.ProductType.Consumable);
                }
            }

            // Runtime SKUs skip the empty-string check that the rule ids get.
            foreach (string sku in skusList)
            {
                if (!productIdsAndTypes.ContainsKey(sku))
                {
                    productIdsAndTypes.Add(sku, UnityEngine.Purchasing.ProductType.Consumable);
                }
            }

            foreach (var kvp in productIdsAndTypes)
            {
                builder.AddProduct(kvp.Key, kvp.Value);
            }

            DoWebTrace("IAP Start Initialize", "Initializing UnityPurchasing");

            // Passes this object as the listener, so Unity IAP calls OnInitialized,
            // OnInitializeFailed, ProcessPurchase and OnPurchaseFailed on this instance.
            UnityPurchasing.Initialize(this, builder);

        }

        /// <summary>
        /// Makes a SKU purchasable at runtime. If GameMaster already holds a price for it, the
        /// callback runs at once. Otherwise the SKU and callback are queued, and the whole store is
        /// re-initialized with the current ruleset through GameMaster's IAPManager; the callback
        /// then runs from OnInitialized. Queuing a SKU that is already waiting throws, because
        /// Dictionary.Add rejects a duplicate key.
        /// </summary>
        public static void AddNewSKU(string sku, System.Action whenReady = null)
        {
            if (GameMaster.instance.gemStorePrices.ContainsKey(sku))
            {
                if (null != whenReady)
                    whenReady();
                return;
            }
            WhenNewSKUReady.Add(sku, whenReady);
            skusList.Add(sku);
            GameMaster.instance.iapManager.Initialize(GameMaster.instance.MetaRuleset);
        }

        /// <summary>
        /// Stores the controller and extensions that purchasing needs, reports prices keyed by
        /// store-specific id to GameMaster, then runs the queued AddNewSKU callbacks.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _controller = controller;
            _extensions = extensions;

            var storePrices = new Dictionary<string, string>();
            string newSKUProductInfoString = string.Empty;
            foreach (var product in controller.products.all)
            {
                // A product whose store id is gems_small and whose price string is $0.99 gives
                // storePrices["gems_small"] = "$0.99", plus a block of three lines and a separator
                // in the trace text.
                storePrices[product.definition.storeSpecificId] = product.metadata.localizedPriceString;
                newSKUProductInfoString += "product ID: " + product.definition.storeSpecificId;
                newSKUProductInfoString += "\nLocalPriceString: [" + product.metadata.localizedPriceString + "]";
                newSKUProductInfoString += "\nLocalPrice: " + product.metadata.localizedPrice;
                newSKUProductInfoString += "\n------------------------\n";
            }
            DoWebTrace("IAP Initialized", newSKUProductInfoString);
            GameMaster.instance.IAPsInitialized(storePrices);


            // Keys are collected first and removed afterwards, because removing from the
            // dictionary while enumerating its Keys would throw.
            List<string> removables = new List<string>();
            foreach (string sku in WhenNewSKUReady.Keys)
            {
                if (null != WhenNewSKUReady[sku])
                {
                    WhenNewSKUReady[sku]();
                    removables.Add(sku);
                }
            }
            foreach (string sku in removables)
            {
                WhenNewSKUReady.Remove(sku);
            }

            iapInitialized = true;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            DoWebTrace("IAP Initialize FAIL", "UnityPurchasing Initialize FAILED " + error);
            // An empty price table is reported so that GameMaster still gets its initialization
            // call when the store fails.
            GameMaster.instance.IAPsInitialized(new Dictionary<string, string>());
            iapInitialized = false;
        }

        /// <summary>
        /// Starts a store purchase after three guards: it does nothing while the app is closing,
        /// shows an alert if the store is not initialized, and shows another alert if a purchase is
        /// still being verified. Otherwise it stores the id and type, shows the waiting display and
        /// disables the gem and server buttons. OnPurchaseFailed or ConfirmPendingPurchase turns
        /// these back on.
        /// </summary>
        public void BeginPurchase(string productId, string type, string uniqueId)
        {
            if (GameMaster.instance != null && GameMaster.instance.appIsClosing)
            {
                return;
            }
            // if we are not initialized, report that purchasing is not available
            if (false == iapInitialized)
            {
                TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Purchasing Not Available"), ScriptLocalization.Get("Ok"), () => { });
                return;
            }

            DoWebTrace("IAP StartPurchase", "Starting purchase " + productId);
            // if we have any existing purchases pending finish them first
            if (OutstandingPurchaseExists())
            {
                DoWebTrace("IAP StartPurchase FAIL", "Starting purchase error: Existing Purchase Pending");
                if (TiltingPointSDK.Instance != null)
                {
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Existing Purchase Pending"), ScriptLocalization.Get("Ok"), () => { });
                }
                return;
            }

            // Both values are written before InitiatePurchase, because ProcessPurchase may run in
            // a later session and reads them back from PlayerPrefs.
            currentPurchaseId = uniqueId;
            currentPurchaseType = type;

            NetworkIssueDisplay.instance.ShowWaitingDisplay();
            ShopUI.instance.SetGemButtonsInteractable(false);
            ButtonLimiter.DisableServerButtons(string.Empty);
            // purchasing happens automatically with the boilerplate code after this command 
            _controller.InitiatePurchase(productId);
        }

        /// <summary>
        /// True only between ProcessPurchase and the end of ConfirmPendingPurchase, not in the gap
        /// between InitiatePurchase and ProcessPurchase.
        /// </summary>
        public bool OutstandingPurchaseExists()
        {
            return currentlyPurchasingProduct != null;
        }

        /// <summary>
        /// Called when a purchase completes.
        /// May be called at any time after OnInitialized().
        /// From the boilerplate code. Start validation here
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Cache the purchased product and start the async receipt upload
            currentlyPurchasingProduct = e.purchasedProduct;
            DoWebTrace("IAP Processing Purchase", "Processing Purchase: " + e.purchasedProduct.definition.storeSpecificId);
            // The product must be cached before this call, because ProcessPendingPurchase reads
            // every detail from currentlyPurchasingProduct.
            ProcessPendingPurchase();

            // Pending tells Unity IAP to keep the transaction open. It finishes only when
            // ConfirmPendingPurchase passes the product to the controller.
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Shows a localized alert naming the reason, or the enum name for reasons not listed.
        /// UserCancelled and Unknown close without an alert. In every case the waiting display is
        /// hidden and the buttons come back; currentlyPurchasingProduct is left as it is.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            DoWebTrace("IAP Process Purchase FAIL", "Process Purchase FAIL " + i.definition.storeSpecificId + ": " + p);
            switch (p)
            {

                case PurchaseFailureReason.PurchasingUnavailable:
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Purchase Unavailable"), ScriptLocalization.Get("Ok"), () => { });
                    break;

                case PurchaseFailureReason.ExistingPurchasePending:
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Existing Purchase Pending"), ScriptLocalization.Get("Ok"), () => { });
                    break;

                case PurchaseFailureReason.PaymentDeclined:
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Payment Decline"), ScriptLocalization.Get("Ok"), () => { });
                    break;

                case PurchaseFailureReason.ProductUnavailable:
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Product Unavailable"), ScriptLocalization.Get("Ok"), () => { });
                    break;

                case PurchaseFailureReason.SignatureInvalid:
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), "Signature Invalid"), ScriptLocalization.Get("Ok"), () => { });
                    break;

                case PurchaseFailureReason.UserCancelled:
                case PurchaseFailureReason.Unknown:
                    break;

                default:
                    TiltingPointSDK.Instance.ShowNativeAlert(ScriptLocalization.Get("IAPErrorTitle"), string.Format(ScriptLocalization.Get("IAPError"), p), ScriptLocalization.Get("Ok"), () => { });
                    break;
            }

            NetworkIssueDisplay.instance.HideWaitingDisplay();
            ShopUI.instance.SetGemButtonsInteractable(true);
            ButtonLimiter.EnableServerButtons();
        }

        /// <summary>
        /// Builds the verification record sent to the server from the cached product, so
        /// currentlyPurchasingProduct must be set, as ProcessPurchase does first.
        /// </summary>
        public void ProcessPendingPurchase()
        {
            IAPVerifyInfo verifyInfo = new IAPVerifyInfo
            {
                iapID = currentlyPurchasingProduct.definition.storeSpecificId,
                transactionID = currentlyPurchasingProduct.transactionID,
                currencyCode = currentlyPurchasingProduct.metadata.isoCurrencyCode,
                localizedPrice = Convert.ToDouble(currentlyPurchasingProduct.metadata.localizedPrice),
                localizedPriceString = currentlyPurchasingProduct.metadata.localizedPriceString,
                build = GameMaster.instance.GameVersion,
                ts = GameMaster.instance.ClientTimeUTC(),
                culture = System.Globalization.CultureInfo.CurrentCulture.EnglishName,
            };
            // This log runs before the receipt fields are filled in, so it shows no payload or
            // signature.
            Debug.Log(JsonConvert.SerializeObject(verifyInfo));
            // The Unity IAP receipt is JSON whose Payload field holds a string. That string is
            // parsed again as JSON with signature and json fields, the Google Play receipt shape.
            var json = JObject.Parse(currentlyPurchasingProduct.receipt);
            string payload = json.Value<string>("Payload");
            verifyInfo.payload = payload;

            verifyInfo.platform = "Android";
            DoWebTrace("GoogleReceiptJson", currentlyPurchasingProduct.receipt);
            Dictionary<string, string> payloadJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(payload);
            // The signature is sent as base64 of its UTF-8 bytes; for example, the text abc
            // becomes YWJj.
            verifyInfo.googleSignature = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payloadJson["signature"]));
            verifyInfo.googlePurchaseData = payloadJson["json"];

            verifyInfo.sandbox = false;

            DoWebTrace("IAP Process Purchase sent to Web API", JsonConvert.SerializeObject(verifyInfo));

            // now that unity has the appropriate purchase sku, confirm with the server
            switch (currentPurchaseType)
            {
                // GEMS and TIERBUNDLE identify the product by its store id, while MEGAOFFER and
                // OFFER send the id stored by BeginPurchase.
                case "GEMS":
                    new PurchaseGemsWebRequest().Send(currentlyPurchasingProduct.definition.storeSpecificId, JsonConvert.SerializeObject(verifyInfo));
                    break;

                case "TIERBUNDLE":
                    new PurchaseTierBundleV2WebRequest().Send(currentlyPurchasingProduct.definition.storeSpecificId, JsonConvert.SerializeObject(verifyInfo));
                    break;

                case "MEGAOFFER":
                    new PurchaseMegaOfferWebRequest().Send(currentPurchaseId, JsonConvert.SerializeObject(verifyInfo));
                    break;

                case "OFFER":
                    // The offer source and the track are cleared right after the request is
                    // created, so they do not carry over into the next purchase.
                    new PurchaseOfferWebRequest().Send(currentPurchaseTrack, currentPurchaseId, JsonConvert.SerializeObject(verifyInfo), pendingOfferSource);
                    pendingOfferSource = null;
                    currentPurchaseTrack = string.Empty;
                    break;

                default:
                    // An unknown or empty type is confirmed at once as failed, so the store
                    // transaction is not left pending.
                    DoWebTrace("IAP ProcessPendingPurchase", "ProcessPendingPurchase doesn't know what we're buying anymore.  Just confirming with a failure.");
                    ConfirmPendingPurchase(false, 0);
                    break;
            }
        }

        /// <summary>
        /// Finishes the cached purchase. The store transaction is confirmed whether or not the
        /// server accepted it; only on success are the contents worked out and the purchase
        /// reported for tracking. It needs currentlyPurchasingProduct to be set, and it clears it
        /// at the end, which lets BeginPurchase start the next purchase.
        /// </summary>
        public void ConfirmPendingPurchase(bool succeeded, double localPrice)
        {
            NetworkIssueDisplay.instance.HideWaitingDisplay();
            ShopUI.instance.SetGemButtonsInteractable(true);
            ButtonLimiter.EnableServerButtons();
            DoWebTrace("IAP ConfirmPendingPurchaseResult", "ConfirmPendingPurchase from Web API: " + succeeded + ": " + currentlyPurchasingProduct.transactionID);

            _controller.ConfirmPendingPurchase(currentlyPurchasingProduct);

            DoWebTrace("IAP PurchaseConfirmed", "Purchase Confirmed" + currentlyPurchasingProduct.transactionID);
            if (succeeded)
            {
                List<EconomyWrapper> purchaseContents = new List<EconomyWrapper>();

                switch (currentPurchaseType)
                {
                    case "GEMS":
                        DoWebTrace("IAP GemPackDetected", "This is a gem pack: " + currentlyPurchasingProduct.transactionID);
                        // A result of -1 adds nothing, so tracking receives an empty contents list
                        // for that pack.
                        int gemCount = GameMaster.instance.MetaRuleset.StoreRules.GemsForStoreIAPID(currentlyPurchasingProduct.definition.storeSpecificId);
                        if (-1 != gemCount)
                        {
                            purchaseContents.Add(EconomyWrapper.CreateHardCurrency("gems", gemCount));
                        }
                        break;

                    case "TIERBUNDLE":
                        DoWebTrace("IAP TierBundleDetected", "This is a tier bundle: " + currentlyPurchasingProduct.transactionID);
                        TierBundleRuleV2 tierBundle = GameMaster.instance.MetaRuleset.StoreRules.GetTierBundleRuleV2ByStoreId(currentlyPurchasingProduct.definition.storeSpecificId);
                        if (tierBundle != null)
                        {
                            DoWebTrace("IAP FoundTierBundle", currentlyPurchasingProduct.transactionID);
                            // A bundle with 500 gems and 2000 gold gives two entries, gems 500 and
                            // gold 2000. Gold is listed even when it is zero, unlike the mega
                            // offer case below.
                            purchaseContents.Add(EconomyWrapper.CreateHardCurrency("gems", tierBundle.GemCount));
                            purchaseContents.Add(EconomyWrapper.CreateSoftCurrency("gold", tierBundle.GoldCount));
                        }
                        break;

                    case "MEGAOFFER":
                        DoWebTrace("IAP MegaOffer", "This is a mega offer: " + currentlyPurchasingProduct.transactionID);
                        MegaOfferRule megaOffer = GameMaster.instance.MetaRuleset.StoreRules.GetMegaOfferRule(currentPurchaseId);
                        if (null != megaOffer)
                        {
                            // Only positive awards are listed, so an offer with 0 gems and 1000
                            // gold adds just the gold entry.
                            if (megaOffer.GemAward > 0)
                            {
                                purchaseContents.Add(EconomyWrapper.CreateHardCurrency("gems", megaOffer.GemAward));
                            }
                            if (megaOffer.GoldAward > 0)
                            {
                                purchaseContents.Add(EconomyWrapper.CreateSoftCurrency("gold", megaOffer.GoldAward));
                            }

                        }
                        break;

                    case "OFFER":
                        DoWebTrace("IAP Offer", "This is an offer: " + currentlyPurchasingProduct.transactionID);
                        // Free background was fully handled by display messages at this point.  Fall through and send the purchase tracking.        
                        break;

                    default:
                        break;
                }

                // give TiltingPoint the necessary purchase info
                DoWebTrace("IAP ParseForPayload", "Json Pa: " + currentlyPurchasingProduct.transactionID);
                // The receipt's Payload string is read again, as in ProcessPendingPurchase, and
                // passed unparsed to TrackIAP and UploadReceipt.
                var json = JObject.Parse(currentlyPurchasingProduct.receipt);
                string payload = json.Value<string>("Payload");

                DoWebTrace("IAP Tracking", "via TiltingPoint TrackIAP");
                TiltingPointSDK.Instance.TrackIAP(
                           TiltingPointSDK.IapTrackingTypes.SuccessAutoDetermineTestMode,
                           localPrice,
                           currentlyPurchasingProduct.metadata.isoCurrencyCode,
                           currentlyPurchasingProduct.definition.storeSpecificId,
                           payload,
                           currentlyPurchasingProduct.transactionID,
                           "",
                           purchaseContents);

                // give TiltingPoint the purchase receipt to validate
                DoWebTrace("IAP ReceiptUploader", "Uploading receipt for: " + currentlyPurchasingProduct.transactionID);
                TiltingPointSDK.Instance.UploadReceipt(currentlyPurchasingProduct.transactionID, payload);

                // Facebook logging runs only when its SDK is initialized. It sits in try/catch so
                // a failure is traced without stopping the rest of the method, which must still
                // clear the cached product.
                if (FB.IsInitialized)
                {
                    DoWebTrace("IAP FBLogPurchaseStart", "Logging purchase for: " + currentlyPurchasingProduct.transactionID);

                    try
                    {
                        var params_0 = new Dictionary<string, object>();
                        params_0["siege_packagename"] = currentlyPurchasingProduct.definition.storeSpecificId;
                        // The double price is narrowed to float for FB.LogPurchase.
                        FB.LogPurchase((float)localPrice, currentlyPurchasingProduct.metadata.isoCurrencyCode, params_0);
                    }
                    catch (Exception e)
                    {
                        DoWebTrace("IAP FBLogPurchaseException", "Logging purchase for: " + currentlyPurchasingProduct.transactionID + "\nExceptionMessage: " + e.Message);
                    }
                    DoWebTrace("IAP FBLogPurchaseEnd", "Logging purchase for: " + currentlyPurchasingProduct.transactionID);
                }
            }

            DoWebTrace("IAP GemButtonsOn", "Purchase Confirmed" + currentlyPurchasingProduct.transactionID);
            // The transaction id is copied before the product reference is cleared, so the final
            // trace can still name it.
            string purchaseId = currentlyPurchasingProduct.transactionID;

            currentlyPurchasingProduct = null;

            DoWebTrace("IAP PurchaseComplete", "Purchase Completed" + purchaseId);
        }

        /// <summary>
        /// Asks the Apple extension to restore transactions and ignores the result callback.
        /// Restored transactions come back through ProcessPurchase. _extensions is set only by
        /// OnInitialized.
        /// </summary>
        public void RestorePurchases()
        {
            _extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
            {
            });
        }

        /// <summary>
        /// Every trace goes to the Unity log. It is also sent to the server as a WebTraceMessage,
        /// but only when GameMaster, its pmc and the player all exist and the player's dwtfi equals
        /// the fixed value compared below.
        /// </summary>
        private void DoWebTrace(string header, string msg)
        {
            Debug.Log("IAP:" + header + ":" + msg);

            if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null || GameMaster.instance.pmc.player.dwtfi != "gorilla")
            {
                return;
            }
            new WebTraceMessage().Send(header, msg);
        }


    }
}
