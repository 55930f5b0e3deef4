/*
 * One leaderboard row, filled from a LeaderboardEntryData and clickable for details. SetupItemData
 * skips rebinding when the same entry Id is already shown. Otherwise it alternates the background
 * by row count and writes the rank, name, thousands-separated points and optional profile image.
 * OnClick opens a profile for player, friend and last-season views, or goes to the clan page and
 * requests clan info for clan views.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryUI : MonoBehaviour
{
	public Image[] bgImages;
	public TextMeshProUGUI rankDisplay;
	public Text nameDisplay;
	public TextMeshProUGUI victoryPointDisplay;
	public Image profileImage;
	private LeaderboardEntryData myData;

	public BattleScreenUI BattleScreenUi { get; set; }

	public void SetupItemData(LeaderboardEntryData data, int count)
	{
		// A repeated Id returns early, so the background keeps its old parity even if count
		// changed.
		if (myData != null && myData.Id == data.Id)
		{
			return;
		}

		foreach (var bg in bgImages)
		{
			// count % 2 alternates between the first two sprites: row 0 uses index 0 and row 1
			// uses index 1.
			bg.sprite = SpriteManager.instance.leaderboardSprites[count % 2];
		}

		myData = data;
		rankDisplay.text = data.rank.ToString();
		nameDisplay.text = data.name;
		victoryPointDisplay.text = data.victoryPoints.ToString("N0");
		if (data.image == null)
		{
			profileImage.gameObject.SetActive(false);
		}
		else
		{
			profileImage.sprite = data.image;
		}

		// Shows the image again when a later entry has one, after an earlier entry without one hid
		// it.
		profileImage.gameObject.SetActive(data.image != null);
	}

	public void OnClick()
	{
		// If any link in this chain is missing, the click does nothing.
		if (GameMaster.instance == null ||
		    GameMaster.instance.pmc == null
		    || GameMaster.instance.pmc.mainMenu == null ||
		    myData == null
		    || BattleScreenUi == null)
		{
			return;
		}

		if (myData.lbViewType == LeaderboardView.Player ||
		    myData.lbViewType == LeaderboardView.Friends ||
		    myData.lbViewType == LeaderboardView.LastSeason)
		{
			BattleScreenUi.ViewProfile(myData.Id);
		}

		if (myData.lbViewType == LeaderboardView.Clans)
		{
			GameMaster.instance.pmc.mainMenu.ScrollToClanPage();
			// The clan screen is filled only when the request's callback returns with the payload.
			new ClanInfoWebRequest().Send(myData.Id, (clanInfoPayload) =>
			{
				GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(clanInfoPayload);
			});
		}
	}
}
