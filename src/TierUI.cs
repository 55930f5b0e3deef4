/*
 * Builds a scrolling list of eighteen tier entries, tier 17 at the top down to tier 0, with
 * season-reset markers between groups, then scrolls to the player's tier or plays a tier-up or
 * tier-down animation. Show destroys and re-creates every entry, and list index equals 17 minus
 * tier, which InverseTierPosition and GetTierScrollPos depend on. Other code requests an animation
 * through the static flags: Update starts DoTierChangeDelayed once the wait flag is clear, and
 * that coroutine calls DoTierChangeAnimation with PreviousTier after tierChangeLoadDelay. Each
 * frame Update also fades a sticky season-reset footer in or out based on where the markers sit on
 * screen.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;

public class TierUI : MonoBehaviour {

	public TierEntryUI tierEntryPrefab;
	public SeasonResetMarkerUI seasonResetMarkerPrefab;

	public RectTransform tierEntryContainer;
	public ScrollRect scroll;
	public PopupHandler disabler;
	public CanvasGroup contentGroup;
	public SeasonResetMarkerUI seasonResetFooter;
	public RectTransform footer;
	public PopupHandler prestigeBattleChestInfo;

	/// <summary>
	/// Consumed by Update only while tierChangeAnimationWait is false, so setting the wait flag
	/// holds a request back without losing it.
	/// </summary>
	public static bool tierChangeAnimationPending = false;
	public static bool tierChangeAnimationWait = false;
	public static int PreviousTier = 0;

	public Vector3 glowPunchSize;
	public Vector3 iconPunchSize;

	public Color greyscaleGlowColor;

	public float cardSaturationDelay;
	public float fadeInDuration = 0.5f;
	public AnimationCurve tierScrollAnimationCurve;
	public float tierChangeLoadDelay = 1.0f;
	public float tierUpAnimDuration = 0.2f;
	public Ease tierUpAnimEase = Ease.Linear;
	public float tierUpGlowScale = 1.2f;
	public Ease tierUpGlowEase = Ease.Linear;
	public float tierUpGlowScaleDuration = 0.35f;
	public float punchDuration = 0.4f;

	public string tierSectionLevelupSfx;
	public string tierCardLevelupSfx;

	List<TierEntryUI> tierEntries = new List<TierEntryUI>();
	List<SeasonResetMarkerUI> seasonResetMarkers = new List<SeasonResetMarkerUI>();

	/// <summary>
	/// Stays -1 until Show reads the player's tier; Reset puts it back before rebuilding.
	/// </summary>
	int playerTier = -1;

	Sequence tierUpSequence;
	Sequence tierDownSequence;

	Canvas canv;

	/// <summary>
	/// Walks up to the root transform and takes its Canvas; Update projects through that canvas's
	/// worldCamera, so the root needs a Canvas with a camera assigned.
	/// </summary>
	void Awake() {
		Transform canvasItr = transform;
		while( canvasItr.parent != null ) {
			canvasItr = canvasItr.parent;
		}
		canv = canvasItr.GetComponent<Canvas>();
	}

	public void Update() {
		if( tierChangeAnimationPending && !tierChangeAnimationWait ) {
			StartCoroutine( DoTierChangeDelayed() );
			// Cleared right after starting the coroutine so one request starts one animation.
			tierChangeAnimationPending = false;
		}

		bool aboveFooter = false;
		bool belowFooter = false;
		int belowFooterIndex = -1;
		float belowFooterNum = 0.0f;
		Vector2 footerPos = canv.worldCamera.WorldToViewportPoint(footer.position);
		// In viewport space 0 is the bottom and 1 the top. aboveFooter means some marker is
		// visible between the footer and the top edge, with belowFooterNum holding the y of the
		// last such marker. belowFooterIndex is the first marker at or below the footer, which is
		// the highest one there because markers were added from tier 17 down.
		for( int i = 0; i < seasonResetMarkers.Count; i++ ) {
			RectTransform rt = seasonResetMarkers[i].trans;
			Vector2 tierPos = canv.worldCamera.WorldToViewportPoint( rt.position );
			if( tierPos.y > footerPos.y && tierPos.y < 1.0f ) {
				aboveFooter = true;
				belowFooterNum = tierPos.y;
			}
			if( tierPos.y <= footerPos.y ) {
				belowFooter = true;
				if( belowFooterIndex == -1 ) {
					belowFooterIndex = i;
				}
			}
		}

		// The footer hides when a real marker is visible above it, or when no marker lies below
		// it. If that visible marker sits in the lower half of the view (y < 0.5), alpha is zeroed
		// first so the footer disappears at once instead of fading.
		if( seasonResetFooter.isShowing && ( aboveFooter || !belowFooter ) ) {
			if( aboveFooter && belowFooterNum < 0.5f ) {
				seasonResetFooter.canvG.alpha = 0.0f;
			}

			seasonResetFooter.FadeOut();
		}
		else {
			// With aboveFooter false here, the inner test always holds, so alpha is set to 1
			// before FadeIn. The footer then shows the reset value of the highest marker hidden
			// below it.
			if( !seasonResetFooter.isShowing && !aboveFooter && belowFooter && belowFooterIndex != -1 ) {
				if( ( aboveFooter && belowFooterNum < 0.5f ) || !aboveFooter ) {
					seasonResetFooter.canvG.alpha = 1.0f;
				}
				seasonResetFooter.FadeIn();
				seasonResetFooter.Initialize( seasonResetMarkers[belowFooterIndex].victoryPointReset );
			}
		}
	}

	IEnumerator DoTierChangeDelayed() {
		yield return new WaitForSeconds( tierChangeLoadDelay );

		DoTierChangeAnimation( GameMaster.instance.pmc, PreviousTier );
	}

	public void Reset() {
		playerTier = -1;
		Show( GameMaster.instance.pmc, false);
	}

	public void ShowPrestigeBattleChestInfo() {
		prestigeBattleChestInfo.Show();
	}

	public void HidePrestigeBattleChestInfo() {
		prestigeBattleChestInfo.Hide();
	}

	public void Show( PlayerModelCoordinator pmc, bool doingTierChangeAnim = false ) {
		MetaRuleset ruleset = GameMaster.instance.MetaRuleset;

		disabler.Show();

		// seasonReset tracks the reset value of the group being built. Because the loop reads
		// indexes 0 to 17, TierResetRules needs at least eighteen entries.
		int seasonReset = ruleset.TierResetRules[ruleset.TierResetRules.Count - 1];

		playerTier = pmc.player.PlayerProgress.Tier;

		tierEntryContainer.localPosition = Vector3.zero;

		ClearTierEntries();
		List<CardId> upcoming = Card.GetUpcomingCards( GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC() );
		for ( int i = 17; i >= 0; i-- ) {

			// A marker goes above tier i when its rule value drops below the tracked one, and
			// always at tier 8. It is labelled with the value of the tiers above it, then tracking
			// moves to tier i. Example: if tiers 11–17 hold 800 and tier 10 holds 500, a marker
			// showing 800 lands between tiers 11 and 10.
			if( ruleset.TierResetRules[i] < seasonReset || i == 8) {
				SeasonResetMarkerUI resetMarker = Instantiate( seasonResetMarkerPrefab, tierEntryContainer );
				resetMarker.Initialize( seasonReset );
				seasonResetMarkers.Add( resetMarker );
				seasonReset = ruleset.TierResetRules[i];
			}

			TierEntryUI entry = Instantiate(tierEntryPrefab, tierEntryContainer);
			entry.transform.localScale = Vector3.one;
			entry.Initialize( i, pmc, playerTier, doingTierChangeAnim, upcoming );

			tierEntries.Add( entry );
		}
		// Content starts invisible; SetScrollPosition or the animation's fade tween brings it
		// back.
		contentGroup.alpha = 0.0f;

		// During a tier-change animation, the animation coroutines set the scroll position
		// themselves.
		if( !doingTierChangeAnim ) {
			StartCoroutine( SetScrollPosition() );
		}

		pmc.mainMenu.headerUI.gameObject.SetActive(false);
	}

	IEnumerator SetScrollPosition() {

		// Waits one frame so the new entries' rect heights come from a layout pass before
		// GetTierScrollPos reads them.
		yield return null;

		scroll.verticalNormalizedPosition = GetTierScrollPos( playerTier );

		yield return new WaitForSeconds( 0.25f );

		contentGroup.DOFade( 1.0f, fadeInDuration );
	}

	public void Hide() {
		// The tier-up glow loops 99 times, so it is killed here and the glow scale is reset,
		// because Kill leaves it at whatever size it had reached.
		if( tierUpSequence != null ) {
			tierUpSequence.Kill();
			tierUpSequence = null;
			tierEntries[ InverseTierPosition( playerTier ) ].iconGlow.rectTransform.localScale = Vector3.one;
		}

		disabler.Hide();
		GameMaster.instance.pmc.mainMenu.headerUI.gameObject.SetActive(true);
	}

	void ClearTierEntries() {
		// Destroy takes effect at frame end, but the lists are cleared now so new entries are
		// indexed from 0.
		for( int i = tierEntries.Count - 1; i >= 0; i-- ) {
			Destroy( tierEntries[i].gameObject );
		}

		tierEntries.Clear();

		for( int i = seasonResetMarkers.Count - 1; i >= 0; i-- ) {
			Destroy( seasonResetMarkers[i].gameObject );
		}

		seasonResetMarkers.Clear();
	}

	public void DoTierChangeAnimation( PlayerModelCoordinator pmc, int previousTier ) {
		Show( pmc, true );

		// A rise plays the tier-up animation; an equal or lower tier takes the tier-down path.
		if( playerTier > previousTier ) {
			StartCoroutine( StartTierUpAnimation( pmc, previousTier ) );
		}
		else {
			StartCoroutine( StartTierDownAnimation( pmc, previousTier ) );
		}
	}

	IEnumerator StartTierUpAnimation( PlayerModelCoordinator pmc, int previousTier ) {

		yield return null;

		List<CardId> upcoming = Card.GetUpcomingCards(GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC());


		AudioManager.instance.PlayUISound(tierSectionLevelupSfx, 1.0f);
		// Starts at the old tier and greys the new tier's entry, and marks its cards unfound, so
		// the sequence can reveal them.
		scroll.verticalNormalizedPosition = GetTierScrollPos( previousTier );
		tierEntries[InverseTierPosition(playerTier)].SetGrayscale( pmc, true, false );

		for( int i = 0; i < tierEntries[ InverseTierPosition( playerTier ) ].cards.Count; i++ ) {
			tierEntries[ InverseTierPosition( playerTier ) ].cards[i].MarkCardUnfound();
		}

		tierUpSequence = DOTween.Sequence();

		Tweener fadeTween = ( contentGroup.DOFade( 1.0f, 0.25f ) );

		Tweener scrollTween = scroll.DOVerticalNormalizedPos( GetTierScrollPos( playerTier ), tierUpAnimDuration ).SetEase( tierScrollAnimationCurve ).OnComplete( ()=> {
			tierEntries[InverseTierPosition(playerTier)].iconGlow.color = tierEntries[InverseTierPosition(playerTier)].glowColor;
			tierEntries[InverseTierPosition(playerTier)].tierIcon.material = null;
			tierEntries[ InverseTierPosition( playerTier ) ].SetGrayscale( pmc, false, true );
		} );

		Tweener glowTween = tierEntries[ InverseTierPosition( playerTier ) ].iconGlow.rectTransform.DOScale( tierUpGlowScale, tierUpGlowScaleDuration ).SetEase( tierUpGlowEase ).SetLoops( 99, LoopType.Yoyo );

		Tweener glowPunch = tierEntries[ InverseTierPosition( playerTier ) ].iconGlow.rectTransform.DOPunchScale( this.glowPunchSize, punchDuration );
		Tweener iconPunch = tierEntries[ InverseTierPosition( playerTier ) ].tierIcon.rectTransform.DOPunchScale( this.iconPunchSize, punchDuration );

		tierEntries[ InverseTierPosition( playerTier ) ].iconShine.gameObject.SetActive( true );
		tierEntries[ InverseTierPosition( playerTier ) ].iconShine.anchoredPosition = new Vector2( -256, 0 );
		Tweener tierShineMove = tierEntries[InverseTierPosition(playerTier)].iconShine.DOAnchorPosX( 256, 0.5f );

		// Timeline: 0.25 s fade and 0.25 s pause, scroll to the new tier, whose completion
		// restores the entry's colours, then the icon punch. The shine sweep and glow punch start
		// at 1.6 s, and the looping glow pulse comes last.
		tierUpSequence.Append( fadeTween ).AppendInterval( 0.25f );
		tierUpSequence.Append( scrollTween ).Append( iconPunch );
		tierUpSequence.Insert( 1.6f, tierShineMove );
		tierUpSequence.Insert( 1.6f, glowPunch );
		tierUpSequence.Append( glowTween );
		tierUpSequence.Play();

		// Cards are revealed one per 0.22 s. A card shows as coming soon only if it is upcoming
		// and not owned; otherwise it shows as found.
		yield return new WaitForSeconds( tierUpAnimDuration + 0.9f );

		float delay = 0.22f;

		for( int i = 0; i < tierEntries[InverseTierPosition(playerTier)].cards.Count; i++ ) {
			yield return new WaitForSeconds( delay );
			AudioManager.instance.PlayUISound(tierCardLevelupSfx, 1.0f);
			if( upcoming.Contains(tierEntries[InverseTierPosition(playerTier)].cards[i].cardId) && !pmc.player.HasCard(tierEntries[InverseTierPosition(playerTier)].cards[i].cardId)) {
				tierEntries[InverseTierPosition(playerTier)].cards[i].MarkCardComingSoon();
			} else {
				tierEntries[InverseTierPosition(playerTier)].cards[i].MarkCardFound();
			}
			tierEntries[ InverseTierPosition( playerTier ) ].cards[i].contentRoot.GetComponent<RectTransform>().DOPunchScale( new Vector3(0.05f,0.05f,0.05f), 0.2f, 1, 1f );
			tierEntries[ InverseTierPosition( playerTier ) ].cards[i].tierOpenParticles.Play();
		}

		// Prestige rewards light up only when the new tier equals the season best tier and the
		// chest is still grey.
		if( playerTier == pmc.player.PlayerProgress.CurrentSeasonBestTier && tierEntries[ InverseTierPosition( playerTier ) ].prestigeChestReward.isGray ) {
			tierEntries[ InverseTierPosition( playerTier ) ].prestigeChestReward.SetGrayscale( false );
			tierEntries[ InverseTierPosition( playerTier ) ].prestigeChestFanfare.Play();
			tierEntries[ InverseTierPosition( playerTier ) ].prestigeBattleReward.SetGrayscale( false );
		}
	}

	IEnumerator StartTierDownAnimation( PlayerModelCoordinator pmc, int previousTier ) {

		yield return null;

		scroll.verticalNormalizedPosition = GetTierScrollPos( previousTier );

		tierDownSequence = DOTween.Sequence();

		List<CardId> upcoming = Card.GetUpcomingCards( GameMaster.instance.MetaRuleset, GameMaster.instance.ClientTimeUTC() );

		Tweener fadeTween = ( contentGroup.DOFade( 1.0f, 0.25f ) );
		Tweener scrollTween = scroll.DOVerticalNormalizedPos( GetTierScrollPos( playerTier ), tierUpAnimDuration ).SetEase( tierScrollAnimationCurve );

		Tweener glowPunch = tierEntries[ InverseTierPosition( playerTier ) ].iconGlow.rectTransform.DOPunchScale( new Vector3(0.05f,0.05f,0.05f), punchDuration );
		Tweener iconPunch = tierEntries[ InverseTierPosition( playerTier ) ].tierIcon.rectTransform.DOPunchScale( new Vector3(0.05f,0.05f,0.05f), punchDuration );
		// The entry one tier above the new one is treated as the tier being left, whatever
		// previousTier is.
		Tweener oldGlowPunch = tierEntries[ InverseTierPosition( playerTier + 1 ) ].iconGlow.rectTransform.DOPunchScale( new Vector3(0.05f,0.05f,0.05f), punchDuration );
		Tweener oldIconPunch = tierEntries[ InverseTierPosition( playerTier + 1 ) ].tierIcon.rectTransform.DOPunchScale( new Vector3(0.05f,0.05f,0.05f), punchDuration );
		Tweener newContainerPunch = tierEntries[ InverseTierPosition( playerTier ) ].GetComponent<RectTransform>().DOPunchScale( new Vector3( 0.02f, 0.02f, 0.02f ), punchDuration );

		// Fade (0.25 s) plus a 1.2 s interval puts the scroll start at 1.45 s. Insert returns the
		// sequence, so this OnComplete greys the old tier when the whole sequence ends. The new
		// tier's punches land at 2.2–2.3 s.
		tierDownSequence.Append( fadeTween ).AppendInterval( 1.2f );
		tierDownSequence.Insert( 0.3f, oldIconPunch ).OnComplete( () => {
			tierEntries[ InverseTierPosition( playerTier + 1 ) ].SetGrayscale( pmc, true, false );
		} );
		tierDownSequence.Insert( 0.4f, oldGlowPunch );
		tierDownSequence.Append( scrollTween );
		tierDownSequence.AppendInterval( 0.7f );
		tierDownSequence.Insert( 2.2f, iconPunch );
		tierDownSequence.Insert( 2.3f, glowPunch );
		tierDownSequence.Insert( 2.3f, newContainerPunch );
		tierDownSequence.Play();

		yield return new WaitForSeconds( 0.6f );

		float delay = 0.2f;

		// From 0.6 s the old tier's cards revert one per 0.2 s to coming soon if upcoming, else
		// unfound, with no ownership check.
		for( int i = 0; i < tierEntries[ InverseTierPosition( playerTier + 1 ) ].cards.Count; i++ ) {
			yield return new WaitForSeconds( delay );
			tierEntries[ InverseTierPosition( playerTier + 1 ) ].cards[i].contentRoot.GetComponent<RectTransform>().DOPunchScale( new Vector3(0.05f,0.05f,0.05f), 0.2f, 0, 0f );
			if( upcoming.Contains( tierEntries[ InverseTierPosition( playerTier + 1 ) ].cards[i].cardId ) ) {
				tierEntries[ InverseTierPosition( playerTier + 1 ) ].cards[i].MarkCardComingSoon();
			} else {
				tierEntries[ InverseTierPosition( playerTier + 1 ) ].cards[i].MarkCardUnfound();
			}
		}
	}

	/// <summary>
	/// topClipOff sums the heights of entries above the tier's list slot. size is the total entry
	/// height minus the viewport height less the bottom padding. ScrollRect uses 1 for the top,
	/// hence the subtraction. Example: 18 entries of 200, viewport 1000, padding 0 gives size 2600;
	/// tier 15 (index 2) gives 1 − 400/2600 ≈ 0.85. Marker heights are not counted, and the result
	/// is not clamped.
	/// </summary>
	public float GetTierScrollPos( int tier ) {
		float size = 0;
		float topClipOff = 0;
		for( int i = 0; i < tierEntries.Count; i++ ) {
			if( i < InverseTierPosition(tier) ){
				topClipOff += tierEntries[i].GetComponent<RectTransform>().rect.height;
			}
			size += tierEntries[i].GetComponent<RectTransform>().rect.height;
		}
		size -= scroll.viewport.rect.height - scroll.content.GetComponent<VerticalLayoutGroup>().padding.bottom;
		return 1.0f - ( topClipOff / size );
	}

	/// <summary>
	/// Show adds tier 17 first, so tier 17 maps to index 0 and tier 0 to index 17.
	/// </summary>
	int InverseTierPosition( int tier ) {
		return 17 - tier;
	}
}
