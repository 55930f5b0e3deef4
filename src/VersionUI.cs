using UnityEngine;
using UnityEngine.UI;

	/// <summary>
	/// Fills the Text on the same object with "v" plus the game version, leaving it empty without
	/// GameMaster.
	/// </summary>
	public class VersionUI : MonoBehaviour 
	{
		private void Start() 
		{
			var textComponent = GetComponent<Text>();
			textComponent.text = string.Empty;

			if ( Dalvodor.Siege.Game.GameMaster.instance != null )
				textComponent.text = "v" + Dalvodor.Siege.Game.GameMaster.instance.GameVersion;
		}
	}
