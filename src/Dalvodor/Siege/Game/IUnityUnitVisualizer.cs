/*
 * Unity-side view of a unit visualizer. It exposes transforms for effects and shaking, the team
 * renderer, radius, mana cost and titan flag, plus callbacks as effect visualizers attach or
 * detach and calls to hide or show the unit.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public interface IUnityUnitVisualizer
	{
		Transform effectParentTransform{ get; }
		Transform shakeTransform{ get; }
		Transform transform{ get; }
		Renderer unitTeamRenderer{ get; }
		float unitRadius{ get;  }
		float unitMilliManaCost{ get; }
		bool isTitan { get; }
		GameObject gameObject { get; }
		void OnEffectVisualizerAdded( UnitEffectVisualizer visualizer );
		void OnEffectVisualizerRemoved( UnitEffectVisualizer visualizer );

		void HideUnit();
		void UnhideUnit();
	}
}
