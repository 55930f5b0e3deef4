using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Picks the player's language out of a customer-service inbox text. Such a text is either
	/// plain, shown as it is, or a JSON object of language code to text, e.g.
	/// {"en":"Hello","de":"Hallo"}; like the news, it falls back to "en" when the current language
	/// has no entry.
	/// </summary>
	public static class ExtractLocalizedMessage
	{
		public static string Extract(string localizedPayload)
		{
			if (string.IsNullOrEmpty(localizedPayload) || !localizedPayload.TrimStart().StartsWith("{"))
			{
				return localizedPayload;
			}

			JObject texts;
			try
			{
				texts = JObject.Parse(localizedPayload);
			}
			catch (JsonReaderException)
			{
				// Text that only starts with a brace is plain text.
				return localizedPayload;
			}

			JToken text = texts[LocalizationManager.CurrentLanguageCode.ToLower()] ?? texts["en"];
			return text != null ? (string)text : localizedPayload;
		}
	}
}
