/*
 * Declares an empty class with no fields or methods.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class ScriptTemplate
	{
	}
}
