/*
 * Declares an empty class with a do-nothing constructor and no state.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{	
	public class BoundaryLine
    {
		public BoundaryLine()
		{
			
		}
	}
}
