/*
 * Fills one news entry from Setup's arguments: the date, the texts, up to two action buttons,
 * reward amounts, a chest, and a clan or profile info button. Setup first hides every optional
 * part and then shows only those whose argument is set, so a reused item shows no leftovers. The
 * buttons run the actions stored by Setup. The info button fetches a clan or a sender profile
 * through a web request and shows it on the main menu.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsItem : MonoBehaviour
{
	public Text HeadLine;
	public Text News;
	public Text Date;
	public GameObject ButtonDisabler;
	public GameObject Button2Disabler;
	public GameObject ClanInfoButtonDisabler;
	public Text Button;
	public Text Button2;
	public ChestUI chestRewardChestUI;

	public TextMeshProUGUI xpRewardText;
	public TextMeshProUGUI goldRewardText;
	public TextMeshProUGUI gemRewardText;

	Action ButtonAction;
	Action Button2Action;

	string clanId = string.Empty;
	string senderId = string.Empty;

	public void Setup(DateTime date, string headline, string news, string buttonText = null, Action buttonDo = null, string button2Text = null, Action button2Do = null, int xpReward = 0, int goldReward = 0, int gemReward = 0, string clanId = "", int chestId = 0, int prestigeTier = 0, string senderId = "")
	{
		// DateTime.MinValue means "no date" and leaves the field blank; other dates are shown as
		// two-digit month/day/year.
		this.Date.text = date == DateTime.MinValue ? string.Empty : string.Format("{0:MM/dd/yy}", date);
		this.HeadLine.text = headline;
		this.News.text = news;
		this.clanId = clanId;
		this.senderId = senderId;

		ButtonDisabler.SetActive(false);
		Button2Disabler.SetActive(false);
		xpRewardText.transform.parent.gameObject.SetActive(false);
		goldRewardText.transform.parent.gameObject.SetActive(false);
		gemRewardText.transform.parent.gameObject.SetActive(false);
		// The chest's enclosing object is two levels above the chest UI.
		chestRewardChestUI.transform.parent.parent.gameObject.SetActive(false);

		if (!string.IsNullOrEmpty(buttonText))
		{
			ButtonDisabler.SetActive(true);
			this.Button.text = buttonText;
			// The action is stored only when button text is given, so a call without text keeps
			// any earlier action.
			this.ButtonAction = buttonDo;
		}

		if (!string.IsNullOrEmpty(button2Text))
		{
			Button2Disabler.SetActive(true);
			this.Button2.text = button2Text;
			this.Button2Action = button2Do;
		}

		if (xpReward != 0)
		{
			// "N0" gives no decimals and adds group separators, for example 12500 becomes "12,500"
			// in an English culture.
			xpRewardText.text = xpReward.ToString("N0");
			xpRewardText.transform.parent.gameObject.SetActive(true);
		}

		if (goldReward != 0)
		{
			goldRewardText.text = goldReward.ToString("N0");
			goldRewardText.transform.parent.gameObject.SetActive(true);
		}

		if (gemReward != 0)
		{
			gemRewardText.text = gemReward.ToString("N0");
			gemRewardText.transform.parent.gameObject.SetActive(true);
		}

		if (chestId != 0)
		{
			chestRewardChestUI.transform.parent.parent.gameObject.SetActive(true);
			// The chest UI returned by the sprite manager takes the place of the field, so later
			// calls work on that object.
			chestRewardChestUI = SpriteManager.instance.ReplaceChestUI(chestId, prestigeTier, chestRewardChestUI);
		}

		// The info button shows when either a clan id or a sender id is present.
		ClanInfoButtonDisabler.SetActive(!string.IsNullOrEmpty(this.clanId) || !string.IsNullOrEmpty(this.senderId));
	}

	public void DoButton()
	{
		this.ButtonAction();
	}

	public void DoButton2()
	{
		this.Button2Action();
	}

	public void DoClanInfoButton()
	{
		if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
		{
			// A clan id takes priority over the sender id. The page scrolls at once, and the clan
			// screen is filled when the response arrives.
			if (!string.IsNullOrEmpty(clanId))
			{
				ClanInfoWebRequest webRequest = new ClanInfoWebRequest();
				webRequest.Send(this.clanId, (ClanInfoPayload clanInfoPayload) =>
				{
					GameMaster.instance.pmc.mainMenu.clanScreen.ShowClanInfo(clanInfoPayload);
				});
				GameMaster.instance.pmc.mainMenu.ScrollToClanPage();
			}
			else if (!string.IsNullOrEmpty(this.senderId))
			{
				PublicProfileWebRequest webRequest = new PublicProfileWebRequest();
				// The profile is shown through OpenProfile once the request returns.
				webRequest.Send(this.senderId, OpenProfile);
			}
		}
	}

	public void OpenProfile(PlayerProfile profile)
	{
		// The menu chain is checked again because the callback runs later, when the menu may be
		// gone.
		if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
		{
			GameMaster.instance.pmc.mainMenu.playerProfileUI.Show(profile);
		}
	}
}
