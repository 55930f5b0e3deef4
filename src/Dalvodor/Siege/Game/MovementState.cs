namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Movement may be paused on the client-side, the moving unit will display as
	/// Idle even though the server-side unit is still set to moving. Check desired 
	/// movement for all movement-related decisions.
	/// </summary>
	public enum MovementState
	{
		/// <summary>
		/// Unit is not playing any attacks or moving.  Unit is not required to stay put.
		/// </summary>
		Idle,

		/// <summary>
		/// Unit has acquired a target
		/// </summary>
		FollowingAttackOrders,

		/// <summary>
		/// Knockback, sap, or jump
		/// </summary>
		ForcedMovement,

		/// <summary>
		/// Under the effect of something like Coldsnap
		/// </summary>
		Immobilized,
	}
}
