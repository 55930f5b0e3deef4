/*
 * Gathers keyboard, controller button and controller axis state for two players into per-player
 * arrays, then serves it through getters keyed by an enum and a player id (0 or 1). Awake sizes
 * the arrays, gives each player a default controller suffix and builds a ComputedPlayerInputConfig
 * from each player's config and suffix. The Check* methods poll Unity's Input and overwrite the
 * arrays, and the Get* methods only read them, so a frame's state exists only after that frame's
 * Check* calls. CheckForControllerReset can move a player to another controller and rebuilds that
 * player's computed config. Keys are read straight from the PlayerInputConfig, while button and
 * axis names come from the computed config.
 */
using System;
using UnityEngine;

public class GameInputManager : MonoBehaviour
{   
    /// <summary>
    /// Static handle set in Awake so other scripts can reach the manager without holding a
    /// reference; if several instances run Awake, the last one to run is the one stored.
    /// </summary>
    public static GameInputManager instance;
	
	// Start Unity-access variables
	public PlayerInputConfig p1InputConfig;
	/// <summary>
	/// Both player configs are assigned in the Inspector and read in Awake to build the computed
	/// configs, so they must be set before the scene starts. Their key fields are passed to Input
	/// directly, and their button and axis codes decide whether a control is polled at all.
	/// </summary>
	public PlayerInputConfig p2InputConfig;
	// End Unity-access variables

	ComputedPlayerInputConfig p1ComputedInputConfig;
	/// <summary>
	/// Built from a player config plus a controller suffix; its button and axis fields are the
	/// names handed to Input.GetButton*, Input.GetButtonDown/Up and Input.GetAxisRaw. It is
	/// replaced with a new object, never edited, whenever the suffix changes.
	/// </summary>
	ComputedPlayerInputConfig p2ComputedInputConfig;

	/// <summary>
	/// Per-player caches with one slot per enum value: key arrays are indexed by (int)InputKey,
	/// button arrays by (int)InputButton and the axis array by (int)InputAxis. Each slot holds what
	/// the matching Check* call last read and stays false or 0 until a call writes it.
	/// </summary>
	private bool[] getKeyDownP1;
	private bool[] getKeyUpP1;
	private bool[] getKeyP1;
	private bool[] getButtonDownP1;
	private bool[] getButtonUpP1;
	private bool[] getButtonP1;
	private float[] getAxisP1;

	/// <summary>
	/// Player 2 mirrors of the arrays above, filled by the same Check* methods from p2InputConfig
	/// and p2ComputedInputConfig.
	/// </summary>
	private bool[] getKeyDownP2;
	private bool[] getKeyUpP2;
	private bool[] getKeyP2;
	private bool[] getButtonDownP2;
	private bool[] getButtonUpP2;
	private bool[] getButtonP2;
	private float[] getAxisP2;

	/// <summary>
	/// Suffixes stored in playerInputSuffix; CheckForControllerReset tests the names Back_n, LB_n
	/// and RB_n with the same digits, so each suffix picks one of four controllers.
	/// </summary>
	const string CONTROLLER_1_SUFFIX = "_1";
	const string CONTROLLER_2_SUFFIX = "_2";
	const string CONTROLLER_3_SUFFIX = "_3";
	const string CONTROLLER_4_SUFFIX = "_4";

	/// <summary>
	/// Index 0 holds player 1's controller suffix and index 1 holds player 2's; Awake sets the
	/// defaults and CheckForControllerReset changes them.
	/// </summary>
	private string[] playerInputSuffix = new String[2];

	// Start Unity-access variables
	public FreeCameraConfig freeCameraConfig;
	// End Unity-access variables

	void Awake()
    {
		// Awake runs before any Start for objects active at scene load, so the singleton and
		// arrays exist before other scripts' Start methods reach the manager.
		instance = this;
		
		// Player 1 initialization
		getKeyDownP1		= new bool[25];
		// These array lengths are fixed: every enum value used as an index must be below 25 for
		// keys and below 18 for buttons and axes. Otherwise the Check* writes and Get* reads throw
		// IndexOutOfRangeException.
		getKeyUpP1			= new bool[25];
		getKeyP1 			= new bool[25];
		getButtonDownP1		= new bool[18];
		getButtonUpP1		= new bool[18];
		getButtonP1			= new bool[18];
		getAxisP1			= new float[18];

		// Player 2 initialization
		getKeyDownP2		= new bool[25];
		// Player 2 uses the same lengths, since both players share the same enums.
		getKeyUpP2			= new bool[25];
		getKeyP2			= new bool[25];
		getButtonDownP2		= new bool[18];
		getButtonUpP2		= new bool[18];
		getButtonP2			= new bool[18];
		getAxisP2			= new float[18];

		// player input mapping: playerId -> controller as in control panel
		playerInputSuffix[0]= CONTROLLER_2_SUFFIX;
		// Default mapping puts player 1 (id 0) on suffix _2 and player 2 (id 1) on _1 until a
		// reset combination picks otherwise.
		playerInputSuffix[1]= CONTROLLER_1_SUFFIX;

		// The computed configs are built after the suffixes are set, since their names depend on
		// them. Any later suffix change needs a rebuild, which CheckForControllerReset does by
		// replacing the object.
		p1ComputedInputConfig = new ComputedPlayerInputConfig(p1InputConfig, playerInputSuffix[0]);
		p2ComputedInputConfig = new ComputedPlayerInputConfig(p2InputConfig, playerInputSuffix[1]);
    }

	/// <summary>
	/// Lets a controller claim a player slot: holding Back with LB on controller n gives player 1
	/// suffix n, and Back with RB gives it to player 2. It reads held state with Input.GetButton,
	/// so the combination takes effect on every call while held, rebuilding the computed config
	/// each time. Checks run in controller order 1 to 4, so if the combination is held on several
	/// controllers in one call, the highest-numbered one is the final choice. The player 1 and
	/// player 2 checks are independent, so both can change in the same call.
	/// </summary>
	public void CheckForControllerReset(){
		// player input mapping: before deciding the player, press Back + LB on a controller to pick it as player 1
		if(Input.GetButton("Back_1") && Input.GetButton("LB_1")){ 
			// Only the suffix and computed config change; keyboard keys come from p1InputConfig
			// and are not affected by the controller choice.
			playerInputSuffix[0] = CONTROLLER_1_SUFFIX;
			p1ComputedInputConfig = new ComputedPlayerInputConfig(p1InputConfig, playerInputSuffix[0]);
		}
		if(Input.GetButton("Back_2") && Input.GetButton("LB_2")){ 
			playerInputSuffix[0] = CONTROLLER_2_SUFFIX;
			p1ComputedInputConfig = new ComputedPlayerInputConfig(p1InputConfig, playerInputSuffix[0]);
		}
		if(Input.GetButton("Back_3") && Input.GetButton("LB_3")){ 
			// Example: holding Back_3 and LB_3 sets playerInputSuffix[0] to "_3" and rebuilds
			// p1ComputedInputConfig, so player 1's buttons and axes read controller 3 from the
			// next Check* call on.
			playerInputSuffix[0] = CONTROLLER_3_SUFFIX;
			p1ComputedInputConfig = new ComputedPlayerInputConfig(p1InputConfig, playerInputSuffix[0]);
		}
		if(Input.GetButton("Back_4") && Input.GetButton("LB_4")){ 
			playerInputSuffix[0] = CONTROLLER_4_SUFFIX;
			p1ComputedInputConfig = new ComputedPlayerInputConfig(p1InputConfig, playerInputSuffix[0]);
		}
		// player input mapping: before deciding the player, press Back + RB on a controller to pick it as player 2
		if(Input.GetButton("Back_1") && Input.GetButton("RB_1")){ 
			// Same pattern for player 2 with RB; it writes index 1 and rebuilds
			// p2ComputedInputConfig.
			playerInputSuffix[1] = CONTROLLER_1_SUFFIX;
			p2ComputedInputConfig = new ComputedPlayerInputConfig(p2InputConfig, playerInputSuffix[1]);
		}
		if(Input.GetButton("Back_2") && Input.GetButton("RB_2")){ 
			playerInputSuffix[1] = CONTROLLER_2_SUFFIX;
			p2ComputedInputConfig = new ComputedPlayerInputConfig(p2InputConfig, playerInputSuffix[1]);
		}
		if(Input.GetButton("Back_3") && Input.GetButton("RB_3")){ 
			playerInputSuffix[1] = CONTROLLER_3_SUFFIX;
			p2ComputedInputConfig = new ComputedPlayerInputConfig(p2InputConfig, playerInputSuffix[1]);
		}
		if(Input.GetButton("Back_4") && Input.GetButton("RB_4")){ 
			playerInputSuffix[1] = CONTROLLER_4_SUFFIX;
			p2ComputedInputConfig = new ComputedPlayerInputConfig(p2InputConfig, playerInputSuffix[1]);
		}		
	}

	/// <summary>
	/// Records, for each keyboard action, whether its key went down this frame; Unity's GetKeyDown
	/// is true only in the frame of the press. All 19 listed InputKey actions are read for both
	/// players, with no None filter, unlike the button and axis checks. Results stay in the arrays
	/// until the next call. Calling it twice in one frame stores the same values, and skipping a
	/// frame leaves the earlier frame's values in place.
	/// </summary>
	public void CheckKeyDownState(){
		// Key fields are used as they stand, with no controller suffix; both players read the same
		// keyboard, each through their own bindings.
		getKeyDownP1[(int)InputKey.SpawnUnit1] 						= Input.GetKeyDown(p1InputConfig.spawnUnit1Key);
		getKeyDownP1[(int)InputKey.SpawnUnit2] 						= Input.GetKeyDown(p1InputConfig.spawnUnit2Key);
		getKeyDownP1[(int)InputKey.SpawnUnit3] 						= Input.GetKeyDown(p1InputConfig.spawnUnit3Key);
		getKeyDownP1[(int)InputKey.SpawnUnit4] 						= Input.GetKeyDown(p1InputConfig.spawnUnit4Key);
		getKeyDownP1[(int)InputKey.SelectCard1] 					= Input.GetKeyDown(p1InputConfig.selectCard1Key);
		getKeyDownP1[(int)InputKey.SelectCard2] 					= Input.GetKeyDown(p1InputConfig.selectCard2Key);
		getKeyDownP1[(int)InputKey.SelectCard3] 					= Input.GetKeyDown(p1InputConfig.selectCard3Key);
		getKeyDownP1[(int)InputKey.PlayCard] 						= Input.GetKeyDown(p1InputConfig.playCardKey);
		getKeyDownP1[(int)InputKey.CancelCardActivation] 			= Input.GetKeyDown(p1InputConfig.cancelCardActivationKey);
		getKeyDownP1[(int)InputKey.MoveCameraUp] 					= Input.GetKeyDown(p1InputConfig.moveCameraUpKey);
		getKeyDownP1[(int)InputKey.MoveCameraDown] 					= Input.GetKeyDown(p1InputConfig.moveCameraDownKey);
		getKeyDownP1[(int)InputKey.MoveCameraLeft] 					= Input.GetKeyDown(p1InputConfig.moveCameraLeftKey);
		getKeyDownP1[(int)InputKey.MoveCameraRight] 				= Input.GetKeyDown(p1InputConfig.moveCameraRightKey);
		// Cheat actions share the array with gameplay actions and are polled for both players;
		// nothing in this class gates them.
		getKeyDownP1[(int)InputKey.FullManaCheat] 						= Input.GetKeyDown(p1InputConfig.fullManaKey);	
		getKeyDownP1[(int)InputKey.IncreaseGameSpeedCheat] 				= Input.GetKeyDown(p1InputConfig.increaseGameSpeedKey);	
		getKeyDownP1[(int)InputKey.EndGameCheat] 						= Input.GetKeyDown(p1InputConfig.endGameKey);	
		getKeyDownP1[(int)InputKey.IncreaseP1UnitDamageCheat] 			= Input.GetKeyDown(p1InputConfig.increaseP1UnitDamageKey);	
		getKeyDownP1[(int)InputKey.IncreaseP2UnitDamageCheat] 			= Input.GetKeyDown(p1InputConfig.increaseP2UnitDamageKey);	
		getKeyDownP1[(int)InputKey.MulliganHandCheat] 					= Input.GetKeyDown(p1InputConfig.mulliganHandKey);

		// Player 2 reads the same actions from p2InputConfig into its own array, so the two
		// players can use the same or different key bindings.
		getKeyDownP2[(int)InputKey.SpawnUnit1] 						= Input.GetKeyDown(p2InputConfig.spawnUnit1Key);
		getKeyDownP2[(int)InputKey.SpawnUnit2] 						= Input.GetKeyDown(p2InputConfig.spawnUnit2Key);
		getKeyDownP2[(int)InputKey.SpawnUnit3] 						= Input.GetKeyDown(p2InputConfig.spawnUnit3Key);
		getKeyDownP2[(int)InputKey.SpawnUnit4] 						= Input.GetKeyDown(p2InputConfig.spawnUnit4Key);
		getKeyDownP2[(int)InputKey.SelectCard1] 					= Input.GetKeyDown(p2InputConfig.selectCard1Key);
		getKeyDownP2[(int)InputKey.SelectCard2] 					= Input.GetKeyDown(p2InputConfig.selectCard2Key);
		getKeyDownP2[(int)InputKey.SelectCard3] 					= Input.GetKeyDown(p2InputConfig.selectCard3Key);
		getKeyDownP2[(int)InputKey.PlayCard] 						= Input.GetKeyDown(p2InputConfig.playCardKey);
		getKeyDownP2[(int)InputKey.CancelCardActivation] 			= Input.GetKeyDown(p2InputConfig.cancelCardActivationKey);
		getKeyDownP2[(int)InputKey.MoveCameraUp] 					= Input.GetKeyDown(p2InputConfig.moveCameraUpKey);
		getKeyDownP2[(int)InputKey.MoveCameraDown] 					= Input.GetKeyDown(p2InputConfig.moveCameraDownKey);
		getKeyDownP2[(int)InputKey.MoveCameraLeft] 					= Input.GetKeyDown(p2InputConfig.moveCameraLeftKey);
		getKeyDownP2[(int)InputKey.MoveCameraRight] 				= Input.GetKeyDown(p2InputConfig.moveCameraRightKey);
		getKeyDownP2[(int)InputKey.FullManaCheat] 						= Input.GetKeyDown(p2InputConfig.fullManaKey);	
		getKeyDownP2[(int)InputKey.IncreaseGameSpeedCheat] 				= Input.GetKeyDown(p2InputConfig.increaseGameSpeedKey);	
		getKeyDownP2[(int)InputKey.EndGameCheat] 						= Input.GetKeyDown(p2InputConfig.endGameKey);	
		getKeyDownP2[(int)InputKey.IncreaseP1UnitDamageCheat] 			= Input.GetKeyDown(p2InputConfig.increaseP1UnitDamageKey);	
		getKeyDownP2[(int)InputKey.IncreaseP2UnitDamageCheat] 			= Input.GetKeyDown(p2InputConfig.increaseP2UnitDamageKey);	
		getKeyDownP2[(int)InputKey.MulliganHandCheat] 					= Input.GetKeyDown(p2InputConfig.mulliganHandKey);
	}

	/// <summary>
	/// Records button presses for this frame. Each action is polled only if its button in the raw
	/// PlayerInputConfig is not ControllerButtonCode.None, while the name actually queried comes
	/// from the computed config, which carries the controller suffix. A skipped slot keeps its last
	/// value, which is false from Awake if it was never polled. There are no button entries for
	/// card selection, camera movement or MulliganHandCheat; those come only through keys or axes.
	/// </summary>
	public void CheckButtonDownState(){
		// The None test reads the raw config enum, but the query uses the computed config's name,
		// so an unmapped action is never looked up by name.
		if(p1InputConfig.spawnUnit1Button != ControllerButtonCode.None){		
			getButtonDownP1[(int)InputButton.SpawnUnit1] 			= Input.GetButtonDown(p1ComputedInputConfig.spawnUnit1Button);
		}
		if(p1InputConfig.spawnUnit2Button != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.SpawnUnit2] 			= Input.GetButtonDown(p1ComputedInputConfig.spawnUnit2Button);
		}
		if(p1InputConfig.spawnUnit3Button != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.SpawnUnit3] 			= Input.GetButtonDown(p1ComputedInputConfig.spawnUnit3Button);
		}
		if(p1InputConfig.spawnUnit4Button != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.SpawnUnit4] 			= Input.GetButtonDown(p1ComputedInputConfig.spawnUnit4Button);
		}
		if(p1InputConfig.playCardButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.PlayCard] 				= Input.GetButtonDown(p1ComputedInputConfig.playCardButton);
		}
		if(p1InputConfig.cancelCardActivationButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.CancelCardActivation] 	= Input.GetButtonDown(p1ComputedInputConfig.cancelCardActivationButton);
		}
		// Cheat buttons use the same filter, so a cheat mapped to None cannot fire from the
		// controller even if it still has a key binding.
		if(p1InputConfig.fullManaButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.FullManaCheat] 				= Input.GetButtonDown(p1ComputedInputConfig.fullManaButton);
		}
		if(p1InputConfig.increaseGameSpeedButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.IncreaseGameSpeedCheat] 	= Input.GetButtonDown(p1ComputedInputConfig.increaseGameSpeedButton);
		}
		if(p1InputConfig.endGameButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.EndGameCheat] 				= Input.GetButtonDown(p1ComputedInputConfig.endGameButton);
		}	
		if(p1InputConfig.increaseP1UnitDamageButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.IncreaseP1UnitDamageCheat] 	= Input.GetButtonDown(p1ComputedInputConfig.increaseP1UnitDamageButton);
		}		
		if(p1InputConfig.increaseP2UnitDamageButton != ControllerButtonCode.None){
			getButtonDownP1[(int)InputButton.IncreaseP2UnitDamageCheat] 	= Input.GetButtonDown(p1ComputedInputConfig.increaseP2UnitDamageButton);
		}

		// Player 2 applies the same None filter to p2InputConfig and queries
		// p2ComputedInputConfig, so it reads the controller chosen for player 2.
		if(p2InputConfig.spawnUnit1Button != ControllerButtonCode.None){		
			getButtonDownP2[(int)InputButton.SpawnUnit1] 			= Input.GetButtonDown(p2ComputedInputConfig.spawnUnit1Button);
		}
		if(p2InputConfig.spawnUnit2Button != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.SpawnUnit2] 			= Input.GetButtonDown(p2ComputedInputConfig.spawnUnit2Button);
		}
		if(p2InputConfig.spawnUnit3Button != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.SpawnUnit3] 			= Input.GetButtonDown(p2ComputedInputConfig.spawnUnit3Button);
		}
		if(p2InputConfig.spawnUnit4Button != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.SpawnUnit4] 			= Input.GetButtonDown(p2ComputedInputConfig.spawnUnit4Button);
		}
		if(p2InputConfig.playCardButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.PlayCard] 				= Input.GetButtonDown(p2ComputedInputConfig.playCardButton);
		}
		if(p2InputConfig.cancelCardActivationButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.CancelCardActivation] 	= Input.GetButtonDown(p2ComputedInputConfig.cancelCardActivationButton);
		}
		if(p2InputConfig.fullManaButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.FullManaCheat] 				= Input.GetButtonDown(p2ComputedInputConfig.fullManaButton);
		}
		if(p2InputConfig.increaseGameSpeedButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.IncreaseGameSpeedCheat] 	= Input.GetButtonDown(p2ComputedInputConfig.increaseGameSpeedButton);
		}
		if(p2InputConfig.endGameButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.EndGameCheat] 				= Input.GetButtonDown(p2ComputedInputConfig.endGameButton);
		}	
		if(p2InputConfig.increaseP1UnitDamageButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.IncreaseP1UnitDamageCheat] 	= Input.GetButtonDown(p2ComputedInputConfig.increaseP1UnitDamageButton);
		}		
		if(p2InputConfig.increaseP2UnitDamageButton != ControllerButtonCode.None){
			getButtonDownP2[(int)InputButton.IncreaseP2UnitDamageCheat] 	= Input.GetButtonDown(p2ComputedInputConfig.increaseP2UnitDamageButton);
		}
	}

	/// <summary>
	/// Release counterpart of CheckKeyDownState: each slot is true only in the frame the key is let
	/// go, for the same 19 actions per player.
	/// </summary>
	public void CheckKeyUpState(){
		getKeyUpP1[(int)InputKey.SpawnUnit1] 						= Input.GetKeyUp(p1InputConfig.spawnUnit1Key);
		getKeyUpP1[(int)InputKey.SpawnUnit2] 						= Input.GetKeyUp(p1InputConfig.spawnUnit2Key);
		getKeyUpP1[(int)InputKey.SpawnUnit3] 						= Input.GetKeyUp(p1InputConfig.spawnUnit3Key);
		getKeyUpP1[(int)InputKey.SpawnUnit4] 						= Input.GetKeyUp(p1InputConfig.spawnUnit4Key);
		getKeyUpP1[(int)InputKey.SelectCard1] 						= Input.GetKeyUp(p1InputConfig.selectCard1Key);
		getKeyUpP1[(int)InputKey.SelectCard2] 						= Input.GetKeyUp(p1InputConfig.selectCard2Key);
		getKeyUpP1[(int)InputKey.SelectCard3] 						= Input.GetKeyUp(p1InputConfig.selectCard3Key);
		getKeyUpP1[(int)InputKey.PlayCard] 							= Input.GetKeyUp(p1InputConfig.playCardKey);
		getKeyUpP1[(int)InputKey.CancelCardActivation] 				= Input.GetKeyUp(p1InputConfig.cancelCardActivationKey);
		getKeyUpP1[(int)InputKey.MoveCameraUp] 						= Input.GetKeyUp(p1InputConfig.moveCameraUpKey);
		getKeyUpP1[(int)InputKey.MoveCameraDown] 					= Input.GetKeyUp(p1InputConfig.moveCameraDownKey);
		getKeyUpP1[(int)InputKey.MoveCameraLeft] 					= Input.GetKeyUp(p1InputConfig.moveCameraLeftKey);
		getKeyUpP1[(int)InputKey.MoveCameraRight] 					= Input.GetKeyUp(p1InputConfig.moveCameraRightKey);
		getKeyUpP1[(int)InputKey.FullManaCheat] 							= Input.GetKeyUp(p1InputConfig.fullManaKey);	
		getKeyUpP1[(int)InputKey.IncreaseGameSpeedCheat] 				= Input.GetKeyUp(p1InputConfig.increaseGameSpeedKey);	
		getKeyUpP1[(int)InputKey.EndGameCheat] 							= Input.GetKeyUp(p1InputConfig.endGameKey);	
		getKeyUpP1[(int)InputKey.IncreaseP1UnitDamageCheat] 				= Input.GetKeyUp(p1InputConfig.increaseP1UnitDamageKey);	
		getKeyUpP1[(int)InputKey.IncreaseP2UnitDamageCheat] 				= Input.GetKeyUp(p1InputConfig.increaseP2UnitDamageKey);	
		getKeyUpP1[(int)InputKey.MulliganHandCheat] 						= Input.GetKeyUp(p1InputConfig.mulliganHandKey);

		// Player 2 releases are read from p2InputConfig with the same action list as player 1.
		getKeyUpP2[(int)InputKey.SpawnUnit1] 						= Input.GetKeyUp(p2InputConfig.spawnUnit1Key);
		getKeyUpP2[(int)InputKey.SpawnUnit2] 						= Input.GetKeyUp(p2InputConfig.spawnUnit2Key);
		getKeyUpP2[(int)InputKey.SpawnUnit3] 						= Input.GetKeyUp(p2InputConfig.spawnUnit3Key);
		getKeyUpP2[(int)InputKey.SpawnUnit4] 						= Input.GetKeyUp(p2InputConfig.spawnUnit4Key);
		getKeyUpP2[(int)InputKey.SelectCard1] 						= Input.GetKeyUp(p2InputConfig.selectCard1Key);
		getKeyUpP2[(int)InputKey.SelectCard2] 						= Input.GetKeyUp(p2InputConfig.selectCard2Key);
		getKeyUpP2[(int)InputKey.SelectCard3] 						= Input.GetKeyUp(p2InputConfig.selectCard3Key);
		getKeyUpP2[(int)InputKey.PlayCard] 							= Input.GetKeyUp(p2InputConfig.playCardKey);
		getKeyUpP2[(int)InputKey.CancelCardActivation] 				= Input.GetKeyUp(p2InputConfig.cancelCardActivationKey);
		getKeyUpP2[(int)InputKey.MoveCameraUp] 						= Input.GetKeyUp(p2InputConfig.moveCameraUpKey);
		getKeyUpP2[(int)InputKey.MoveCameraDown] 					= Input.GetKeyUp(p2InputConfig.moveCameraDownKey);
		getKeyUpP2[(int)InputKey.MoveCameraLeft] 					= Input.GetKeyUp(p2InputConfig.moveCameraLeftKey);
		getKeyUpP2[(int)InputKey.MoveCameraRight] 					= Input.GetKeyUp(p2InputConfig.moveCameraRightKey);
		getKeyUpP2[(int)InputKey.FullManaCheat] 							= Input.GetKeyUp(p2InputConfig.fullManaKey);	
		getKeyUpP2[(int)InputKey.IncreaseGameSpeedCheat] 				= Input.GetKeyUp(p2InputConfig.increaseGameSpeedKey);	
		getKeyUpP2[(int)InputKey.EndGameCheat] 							= Input.GetKeyUp(p2InputConfig.endGameKey);	
		getKeyUpP2[(int)InputKey.IncreaseP1UnitDamageCheat] 				= Input.GetKeyUp(p2InputConfig.increaseP1UnitDamageKey);	
		getKeyUpP2[(int)InputKey.IncreaseP2UnitDamageCheat] 				= Input.GetKeyUp(p2InputConfig.increaseP2UnitDamageKey);
		getKeyUpP2[(int)InputKey.MulliganHandCheat] 						= Input.GetKeyUp(p2InputConfig.mulliganHandKey);
	}

	/// <summary>
	/// Release counterpart of CheckButtonDownState with the same None filter, so unmapped actions
	/// keep false.
	/// </summary>
	public void CheckButtonUpState(){
		if(p1InputConfig.spawnUnit1Button != ControllerButtonCode.None){		
			getButtonUpP1[(int)InputButton.SpawnUnit1] 				= Input.GetButtonUp(p1ComputedInputConfig.spawnUnit1Button);
		}
		if(p1InputConfig.spawnUnit2Button != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.SpawnUnit2] 				= Input.GetButtonUp(p1ComputedInputConfig.spawnUnit2Button);
		}
		if(p1InputConfig.spawnUnit3Button != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.SpawnUnit3] 				= Input.GetButtonUp(p1ComputedInputConfig.spawnUnit3Button);
		}
		if(p1InputConfig.spawnUnit4Button != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.SpawnUnit4] 				= Input.GetButtonUp(p1ComputedInputConfig.spawnUnit4Button);
		}
		if(p1InputConfig.playCardButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.PlayCard] 				= Input.GetButtonUp(p1ComputedInputConfig.playCardButton);
		}
		if(p1InputConfig.cancelCardActivationButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.CancelCardActivation] 	= Input.GetButtonUp(p1ComputedInputConfig.cancelCardActivationButton);
		}
		if(p1InputConfig.fullManaButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.FullManaCheat] 				= Input.GetButtonUp(p1ComputedInputConfig.fullManaButton);
		}
		if(p1InputConfig.increaseGameSpeedButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.IncreaseGameSpeedCheat] 		= Input.GetButtonUp(p1ComputedInputConfig.increaseGameSpeedButton);
		}
		if(p1InputConfig.endGameButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.EndGameCheat] 				= Input.GetButtonUp(p1ComputedInputConfig.endGameButton);
		}	
		if(p1InputConfig.increaseP1UnitDamageButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.IncreaseP1UnitDamageCheat] 	= Input.GetButtonUp(p1ComputedInputConfig.increaseP1UnitDamageButton);
		}		
		if(p1InputConfig.increaseP2UnitDamageButton != ControllerButtonCode.None){
			getButtonUpP1[(int)InputButton.IncreaseP2UnitDamageCheat] 	= Input.GetButtonUp(p1ComputedInputConfig.increaseP2UnitDamageButton);
		}

		// Player 2 releases read the controller named by playerInputSuffix[1] through
		// p2ComputedInputConfig.
		if(p2InputConfig.spawnUnit1Button != ControllerButtonCode.None){		
			getButtonUpP2[(int)InputButton.SpawnUnit1] 				= Input.GetButtonUp(p2ComputedInputConfig.spawnUnit1Button);
		}
		if(p2InputConfig.spawnUnit2Button != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.SpawnUnit2] 				= Input.GetButtonUp(p2ComputedInputConfig.spawnUnit2Button);
		}
		if(p2InputConfig.spawnUnit3Button != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.SpawnUnit3] 				= Input.GetButtonUp(p2ComputedInputConfig.spawnUnit3Button);
		}
		if(p2InputConfig.spawnUnit4Button != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.SpawnUnit4] 				= Input.GetButtonUp(p2ComputedInputConfig.spawnUnit4Button);
		}
		if(p2InputConfig.playCardButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.PlayCard] 				= Input.GetButtonUp(p2ComputedInputConfig.playCardButton);
		}
		if(p2InputConfig.cancelCardActivationButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.CancelCardActivation] 	= Input.GetButtonUp(p2ComputedInputConfig.cancelCardActivationButton);
		}
		if(p2InputConfig.fullManaButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.FullManaCheat] 				= Input.GetButtonUp(p2ComputedInputConfig.fullManaButton);
		}
		if(p2InputConfig.increaseGameSpeedButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.IncreaseGameSpeedCheat] 		= Input.GetButtonUp(p2ComputedInputConfig.increaseGameSpeedButton);
		}
		if(p2InputConfig.endGameButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.EndGameCheat] 				= Input.GetButtonUp(p2ComputedInputConfig.endGameButton);
		}	
		if(p2InputConfig.increaseP1UnitDamageButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.IncreaseP1UnitDamageCheat] 	= Input.GetButtonUp(p2ComputedInputConfig.increaseP1UnitDamageButton);
		}		
		if(p2InputConfig.increaseP2UnitDamageButton != ControllerButtonCode.None){
			getButtonUpP2[(int)InputButton.IncreaseP2UnitDamageCheat] 	= Input.GetButtonUp(p2ComputedInputConfig.increaseP2UnitDamageButton);
		}
	}

	/// <summary>
	/// Records held state for every key action of both players, then the free-camera keys. Unlike
	/// the down and up checks, it also fills the RotateCamera, RaiseCamera and LowerCamera slots,
	/// which only freeCameraConfig supplies. Where a slot is written twice in this method, the last
	/// assignment is the value GetKey returns.
	/// </summary>
	public void CheckKeyState(){
		// Held checks cover the same gameplay and cheat actions as CheckKeyDownState, so GetKey is
		// true in every frame a key stays down, including the frame of the press.
		getKeyP1[(int)InputKey.SpawnUnit1] 							= Input.GetKey(p1InputConfig.spawnUnit1Key);
		getKeyP1[(int)InputKey.SpawnUnit2] 							= Input.GetKey(p1InputConfig.spawnUnit2Key);
		getKeyP1[(int)InputKey.SpawnUnit3] 							= Input.GetKey(p1InputConfig.spawnUnit3Key);
		getKeyP1[(int)InputKey.SpawnUnit4] 							= Input.GetKey(p1InputConfig.spawnUnit4Key);
		getKeyP1[(int)InputKey.SelectCard1] 						= Input.GetKey(p1InputConfig.selectCard1Key);
		getKeyP1[(int)InputKey.SelectCard2] 						= Input.GetKey(p1InputConfig.selectCard2Key);
		getKeyP1[(int)InputKey.SelectCard3] 						= Input.GetKey(p1InputConfig.selectCard3Key);
		getKeyP1[(int)InputKey.PlayCard] 							= Input.GetKey(p1InputConfig.playCardKey);
		getKeyP1[(int)InputKey.CancelCardActivation] 				= Input.GetKey(p1InputConfig.cancelCardActivationKey);
		getKeyP2[(int)InputKey.MoveCameraUp] 						= Input.GetKey(p2InputConfig.moveCameraUpKey);
		getKeyP2[(int)InputKey.MoveCameraDown] 						= Input.GetKey(p2InputConfig.moveCameraDownKey);
		getKeyP2[(int)InputKey.MoveCameraLeft] 						= Input.GetKey(p2InputConfig.moveCameraLeftKey);
		getKeyP2[(int)InputKey.MoveCameraRight] 					= Input.GetKey(p2InputConfig.moveCameraRightKey);
		getKeyP1[(int)InputKey.MoveCameraUp] 						= Input.GetKey(p1InputConfig.moveCameraUpKey);
		getKeyP1[(int)InputKey.MoveCameraDown] 						= Input.GetKey(p1InputConfig.moveCameraDownKey);
		getKeyP1[(int)InputKey.MoveCameraLeft] 						= Input.GetKey(p1InputConfig.moveCameraLeftKey);
		getKeyP1[(int)InputKey.MoveCameraRight] 					= Input.GetKey(p1InputConfig.moveCameraRightKey);
		// Cheat keys are read every call, so a reader of GetKey sees a cheat on every frame it is
		// held, while GetKeyDown gives a single-frame trigger.
		getKeyP1[(int)InputKey.FullManaCheat] 							= Input.GetKey(p1InputConfig.fullManaKey);	
		getKeyP1[(int)InputKey.IncreaseGameSpeedCheat] 					= Input.GetKey(p1InputConfig.increaseGameSpeedKey);	
		getKeyP1[(int)InputKey.EndGameCheat] 							= Input.GetKey(p1InputConfig.endGameKey);	
		getKeyP1[(int)InputKey.IncreaseP1UnitDamageCheat] 				= Input.GetKey(p1InputConfig.increaseP1UnitDamageKey);
		getKeyP1[(int)InputKey.IncreaseP2UnitDamageCheat] 				= Input.GetKey(p1InputConfig.increaseP2UnitDamageKey);
		getKeyP1[(int)InputKey.MulliganHandCheat] 						= Input.GetKey(p1InputConfig.mulliganHandKey);

		// Player 2's gameplay keys come from p2InputConfig, whatever controller suffix player 2
		// has.
		getKeyP2[(int)InputKey.SpawnUnit1] 							= Input.GetKey(p2InputConfig.spawnUnit1Key);
		getKeyP2[(int)InputKey.SpawnUnit2] 							= Input.GetKey(p2InputConfig.spawnUnit2Key);
		getKeyP2[(int)InputKey.SpawnUnit3] 							= Input.GetKey(p2InputConfig.spawnUnit3Key);
		getKeyP2[(int)InputKey.SpawnUnit4] 							= Input.GetKey(p2InputConfig.spawnUnit4Key);
		getKeyP2[(int)InputKey.SelectCard1] 						= Input.GetKey(p2InputConfig.selectCard1Key);
		getKeyP2[(int)InputKey.SelectCard2] 						= Input.GetKey(p2InputConfig.selectCard2Key);
		getKeyP2[(int)InputKey.SelectCard3] 						= Input.GetKey(p2InputConfig.selectCard3Key);
		getKeyP2[(int)InputKey.PlayCard] 							= Input.GetKey(p2InputConfig.playCardKey);
		getKeyP2[(int)InputKey.CancelCardActivation] 				= Input.GetKey(p2InputConfig.cancelCardActivationKey);
		getKeyP2[(int)InputKey.FullManaCheat] 							= Input.GetKey(p2InputConfig.fullManaKey);
		getKeyP2[(int)InputKey.IncreaseGameSpeedCheat] 					= Input.GetKey(p2InputConfig.increaseGameSpeedKey);
		getKeyP2[(int)InputKey.EndGameCheat] 							= Input.GetKey(p2InputConfig.endGameKey);
		getKeyP2[(int)InputKey.IncreaseP1UnitDamageCheat] 				= Input.GetKey(p2InputConfig.increaseP1UnitDamageKey);	
		getKeyP2[(int)InputKey.IncreaseP2UnitDamageCheat] 				= Input.GetKey(p2InputConfig.increaseP2UnitDamageKey);	
		getKeyP2[(int)InputKey.MulliganHandCheat] 						= Input.GetKey(p2InputConfig.mulliganHandKey);

		// player1 can control the camera as well but with different keys
		getKeyP1[(int)InputKey.RotateCamera1]						= Input.GetKey(freeCameraConfig.rotateCamera1Key);
		// Player 1 and player 2 read the same freeCameraConfig fields, so one held key sets the
		// slot for both players.
		getKeyP1[(int)InputKey.RotateCamera2]						= Input.GetKey(freeCameraConfig.rotateCamera2Key);
		getKeyP1[(int)InputKey.RotateCamera3]						= Input.GetKey(freeCameraConfig.rotateCamera3Key);
		getKeyP1[(int)InputKey.RotateCamera4]						= Input.GetKey(freeCameraConfig.rotateCamera4Key);
		getKeyP1[(int)InputKey.RaiseCamera]							= Input.GetKey(freeCameraConfig.raiseCameraKey);
		getKeyP1[(int)InputKey.LowerCamera]							= Input.GetKey(freeCameraConfig.lowerCameraKey);
		getKeyP1[(int)InputKey.MoveCameraUp] 						= Input.GetKey(freeCameraConfig.moveCameraUpKey);
		getKeyP1[(int)InputKey.MoveCameraDown] 						= Input.GetKey(freeCameraConfig.moveCameraDownKey);
		getKeyP1[(int)InputKey.MoveCameraLeft] 						= Input.GetKey(freeCameraConfig.moveCameraLeftKey);
		getKeyP1[(int)InputKey.MoveCameraRight] 					= Input.GetKey(freeCameraConfig.moveCameraRightKey);

		// player2 can control the camera as well but with different keys
		getKeyP2[(int)InputKey.RotateCamera1]						= Input.GetKey(freeCameraConfig.rotateCamera1Key);
		getKeyP2[(int)InputKey.RotateCamera2]						= Input.GetKey(freeCameraConfig.rotateCamera2Key);
		getKeyP2[(int)InputKey.RotateCamera3]						= Input.GetKey(freeCameraConfig.rotateCamera3Key);
		getKeyP2[(int)InputKey.RotateCamera4]						= Input.GetKey(freeCameraConfig.rotateCamera4Key);
		getKeyP2[(int)InputKey.RaiseCamera]							= Input.GetKey(freeCameraConfig.raiseCameraKey);
		getKeyP2[(int)InputKey.LowerCamera]							= Input.GetKey(freeCameraConfig.lowerCameraKey);
		getKeyP2[(int)InputKey.MoveCameraUp] 						= Input.GetKey(freeCameraConfig.moveCameraUpKey);
		getKeyP2[(int)InputKey.MoveCameraDown] 						= Input.GetKey(freeCameraConfig.moveCameraDownKey);
		getKeyP2[(int)InputKey.MoveCameraLeft] 						= Input.GetKey(freeCameraConfig.moveCameraLeftKey);
		getKeyP2[(int)InputKey.MoveCameraRight] 					= Input.GetKey(freeCameraConfig.moveCameraRightKey);
	}

	/// <summary>
	/// Held counterpart of CheckButtonDownState: polls the same eleven button actions per player
	/// with the same None filter, so GetButton stays true on every frame the mapped button is held.
	/// </summary>
	public void CheckButtonState(){
		if(p1InputConfig.spawnUnit1Button != ControllerButtonCode.None){		
			getButtonP1[(int)InputButton.SpawnUnit1] 				= Input.GetButton(p1ComputedInputConfig.spawnUnit1Button);
		}
		if(p1InputConfig.spawnUnit2Button != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.SpawnUnit2] 				= Input.GetButton(p1ComputedInputConfig.spawnUnit2Button);
		}
		if(p1InputConfig.spawnUnit3Button != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.SpawnUnit3] 				= Input.GetButton(p1ComputedInputConfig.spawnUnit3Button);
		}
		if(p1InputConfig.spawnUnit4Button != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.SpawnUnit4] 				= Input.GetButton(p1ComputedInputConfig.spawnUnit4Button);
		}	
		if(p1InputConfig.playCardButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.PlayCard] 					= Input.GetButton(p1ComputedInputConfig.playCardButton);
		}
		if(p1InputConfig.cancelCardActivationButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.CancelCardActivation] 		= Input.GetButton(p1ComputedInputConfig.cancelCardActivationButton);
		}
		if(p1InputConfig.fullManaButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.FullManaCheat] 					= Input.GetButton(p1ComputedInputConfig.fullManaButton);
		}
		if(p1InputConfig.increaseGameSpeedButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.IncreaseGameSpeedCheat] 		= Input.GetButton(p1ComputedInputConfig.increaseGameSpeedButton);
		}		
		if(p1InputConfig.endGameButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.EndGameCheat] 					= Input.GetButton(p1ComputedInputConfig.endGameButton);
		}		
		if(p1InputConfig.increaseP1UnitDamageButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.IncreaseP1UnitDamageCheat] 		= Input.GetButton(p1ComputedInputConfig.increaseP1UnitDamageButton);
		}		
		if(p1InputConfig.increaseP2UnitDamageButton != ControllerButtonCode.None){
			getButtonP1[(int)InputButton.IncreaseP2UnitDamageCheat] 		= Input.GetButton(p1ComputedInputConfig.increaseP2UnitDamageButton);
		}

		// Player 2 held buttons come from p2ComputedInputConfig, filtered by p2InputConfig.
		if(p2InputConfig.spawnUnit1Button != ControllerButtonCode.None){		
			getButtonP2[(int)InputButton.SpawnUnit1] 				= Input.GetButton(p2ComputedInputConfig.spawnUnit1Button);
		}
		if(p2InputConfig.spawnUnit2Button != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.SpawnUnit2] 				= Input.GetButton(p2ComputedInputConfig.spawnUnit2Button);
		}
		if(p2InputConfig.spawnUnit3Button != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.SpawnUnit3] 				= Input.GetButton(p2ComputedInputConfig.spawnUnit3Button);
		}
		if(p2InputConfig.spawnUnit4Button != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.SpawnUnit4] 				= Input.GetButton(p2ComputedInputConfig.spawnUnit4Button);
		}	
		if(p2InputConfig.playCardButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.PlayCard] 					= Input.GetButton(p2ComputedInputConfig.playCardButton);
		}
		if(p2InputConfig.cancelCardActivationButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.CancelCardActivation] 		= Input.GetButton(p2ComputedInputConfig.cancelCardActivationButton);
		}
		if(p2InputConfig.fullManaButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.FullManaCheat] 					= Input.GetButton(p2ComputedInputConfig.fullManaButton);
		}
		if(p2InputConfig.increaseGameSpeedButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.IncreaseGameSpeedCheat] 		= Input.GetButton(p2ComputedInputConfig.increaseGameSpeedButton);
		}		
		if(p2InputConfig.endGameButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.EndGameCheat] 					= Input.GetButton(p2ComputedInputConfig.endGameButton);
		}		
		if(p2InputConfig.increaseP1UnitDamageButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.IncreaseP1UnitDamageCheat] 		= Input.GetButton(p2ComputedInputConfig.increaseP1UnitDamageButton);
		}		
		if(p2InputConfig.increaseP2UnitDamageButton != ControllerButtonCode.None){
			getButtonP2[(int)InputButton.IncreaseP2UnitDamageCheat] 		= Input.GetButton(p2ComputedInputConfig.increaseP2UnitDamageButton);
		}	
	}

	/// <summary>
	/// Reads axis values with GetAxisRaw, which skips Unity's input smoothing, for card selection
	/// and camera movement. It reads only where the raw config's axis code is not None. The stored
	/// value keeps its sign, and GetAxisDirectionalPressed later decides, from the same config
	/// code, which sign counts as pressed.
	/// </summary>
	public void CheckAxisState(){
		if(p1InputConfig.selectCard1Axis != ControllerAxisDirectionalCode.None){
			// Example: a stick at rest reads 0 and pushed fully reads 1 or -1. The value is stored
			// with no threshold in this class, so any nonzero reading of the right sign later
			// counts as pressed.
			getAxisP1[(int)InputAxis.SelectCard1] 					= Input.GetAxisRaw(p1ComputedInputConfig.selectCard1Axis);
		}
		if(p1InputConfig.selectCard2Axis != ControllerAxisDirectionalCode.None){
			getAxisP1[(int)InputAxis.SelectCard2] 					= Input.GetAxisRaw(p1ComputedInputConfig.selectCard2Axis);
		}
		if(p1InputConfig.selectCard3Axis != ControllerAxisDirectionalCode.None){
			getAxisP1[(int)InputAxis.SelectCard3] 					= Input.GetAxisRaw(p1ComputedInputConfig.selectCard3Axis);
		}
		// Each camera direction has its own slot and its own config code, so up, down, left and
		// right are filtered and stored separately.
		if(p1InputConfig.moveCameraUpAxis != ControllerAxisDirectionalCode.None){
			getAxisP1[(int)InputAxis.MoveCameraUp] 					= Input.GetAxisRaw(p1ComputedInputConfig.moveCameraUpAxis);
		}
		if(p1InputConfig.moveCameraDownAxis != ControllerAxisDirectionalCode.None){
			getAxisP1[(int)InputAxis.MoveCameraDown] 				= Input.GetAxisRaw(p1ComputedInputConfig.moveCameraDownAxis);
		}
		if(p1InputConfig.moveCameraLeftAxis != ControllerAxisDirectionalCode.None){
			getAxisP1[(int)InputAxis.MoveCameraLeft] 				= Input.GetAxisRaw(p1ComputedInputConfig.moveCameraLeftAxis);
		}
		if(p1InputConfig.moveCameraRightAxis != ControllerAxisDirectionalCode.None){
			getAxisP1[(int)InputAxis.MoveCameraRight] 				= Input.GetAxisRaw(p1ComputedInputConfig.moveCameraRightAxis);
		}

		// Player 2 axes use the same filter and read from p2ComputedInputConfig.
		if(p2InputConfig.selectCard1Axis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.SelectCard1] 					= Input.GetAxisRaw(p2ComputedInputConfig.selectCard1Axis);
		}
		if(p2InputConfig.selectCard2Axis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.SelectCard2] 					= Input.GetAxisRaw(p2ComputedInputConfig.selectCard2Axis);
		}
		if(p2InputConfig.selectCard3Axis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.SelectCard3] 					= Input.GetAxisRaw(p2ComputedInputConfig.selectCard3Axis);
		}
		if(p2InputConfig.moveCameraUpAxis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.MoveCameraUp] 					= Input.GetAxisRaw(p2ComputedInputConfig.moveCameraUpAxis);
		}
		if(p2InputConfig.moveCameraDownAxis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.MoveCameraDown] 				= Input.GetAxisRaw(p2ComputedInputConfig.moveCameraDownAxis);
		}
		if(p2InputConfig.moveCameraLeftAxis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.MoveCameraLeft] 				= Input.GetAxisRaw(p2ComputedInputConfig.moveCameraLeftAxis);
		}
		if(p2InputConfig.moveCameraRightAxis != ControllerAxisDirectionalCode.None){
			getAxisP2[(int)InputAxis.MoveCameraRight] 				= Input.GetAxisRaw(p2ComputedInputConfig.moveCameraRightAxis);
		}
	}

	// ##################### variables for getters #####################
	public bool GetKeyDown(InputKey key, int playerId)
	{
		// Getters only read the arrays filled by the Check* calls and never poll Input themselves.
		// playerId 0 means player 1 and 1 means player 2, and the enum value must be below the
		// array length set in Awake.
		if(playerId == 0){
			return getKeyDownP1[(int)key];
		}
		else if(playerId == 1){
			return getKeyDownP2[(int)key];
		}
		// Any other playerId falls through to false rather than throwing.
		return false;
	}

	/// <summary>
	/// Same lookup over the release arrays; true only if the last CheckKeyUpState call saw the
	/// release.
	/// </summary>
	public bool GetKeyUp(InputKey key, int playerId)
	{
		if(playerId == 0){
			return getKeyUpP1[(int)key];
		}
		else if(playerId == 1){
			return getKeyUpP2[(int)key];
		}
		return false;
	}

	/// <summary>
	/// Held-key lookup over the arrays CheckKeyState fills, including the RotateCamera, RaiseCamera
	/// and LowerCamera slots that no other Check method writes.
	/// </summary>
	public bool GetKey(InputKey key, int playerId)
	{
		if(playerId == 0){
			return getKeyP1[(int)key];
		}
		else if(playerId == 1){
			return getKeyP2[(int)key];
		}
		return false;
	}

	/// <summary>
	/// Button-press lookup; an action whose button stays None in the player config keeps its Awake
	/// value and so returns false.
	/// </summary>
	public bool GetButtonDown(InputButton button, int playerId)
	{
		if(playerId == 0){
			return getButtonDownP1[(int)button];
		}
		else if(playerId == 1){
			return getButtonDownP2[(int)button];
		}
		return false;
	}

	/// <summary>
	/// Release lookup over the arrays CheckButtonUpState fills; false for unknown ids.
	/// </summary>
	public bool GetButtonUp(InputButton button, int playerId)
	{
		if(playerId == 0){
			return getButtonUpP1[(int)button];
		}
		else if(playerId == 1){
			return getButtonUpP2[(int)button];
		}
		return false;
	}

	/// <summary>
	/// Held-button lookup; true on every frame the last CheckButtonState saw the mapped button
	/// down.
	/// </summary>
	public bool GetButton(InputButton button, int playerId)
	{
		if(playerId == 0){
			return getButtonP1[(int)button];
		}
		else if(playerId == 1){
			return getButtonP2[(int)button];
		}
		return false;
	}

	/// <summary>
	/// Returns the signed raw value from the last CheckAxisState. It is 0 for ids other than 0 and
	/// 1, and for axes whose config code has stayed None.
	/// </summary>
	public float GetAxis(InputAxis axis, int playerId)
	{
		if(playerId == 0){
			return getAxisP1[(int)axis];
		}
		else if(playerId == 1){
			return getAxisP2[(int)axis];
		}
		return 0f;
	}

	/// <summary>
	/// Turns a signed axis reading into a pressed flag using the direction in the player's config.
	/// For any _NEG code listed, the action counts as pressed when the value is below zero; for
	/// every other code, None included, it counts when the value is above zero. Example:
	/// SelectCard1 mapped to DPad_XAxis_NEG with a reading of -1 returns true and +1 returns false,
	/// while under a code not listed +1 returns true. A reading of 0 is never pressed.
	/// </summary>
	public bool GetAxisDirectionalPressed(InputAxis axis, int playerId)
	{	
		switch(GetInputCodeFromInputAxis(axis, playerId)){
			// Only codes listed here count as negative; a new negative-direction code added to the
			// enum is tested for a positive value until it is added to this list.
			case ControllerAxisDirectionalCode.DPad_XAxis_NEG:
			case ControllerAxisDirectionalCode.DPad_YAxis_NEG:
			case ControllerAxisDirectionalCode.L_XAxis_NEG:
			case ControllerAxisDirectionalCode.L_YAxis_NEG:
			case ControllerAxisDirectionalCode.R_XAxis_NEG:
			case ControllerAxisDirectionalCode.R_YAxis_NEG:
			case ControllerAxisDirectionalCode.TiggersR_NEG:
			case ControllerAxisDirectionalCode.TiggersL_NEG:
			case ControllerAxisDirectionalCode.MouseScrollWheel_NEG:
				if(playerId == 0){
					return getAxisP1[(int)axis] < 0f;
				}
				// For a playerId other than 0, this reads player 2's array.
				return getAxisP2[(int)axis] < 0f;
			default:
				// An unmapped axis keeps 0 in its slot, so under this default branch it is never
				// pressed.
				if(playerId == 0){
					return getAxisP1[(int)axis] > 0f;
				}
				return getAxisP2[(int)axis] > 0f;
		}
	}

	/// <summary>
	/// Returns the ControllerAxisDirectionalCode stored in the raw config for the given player and
	/// axis, so the caller can tell which sign of the reading counts. An axis not listed, or a
	/// playerId other than 0 or 1, gives None.
	/// </summary>
	private ControllerAxisDirectionalCode GetInputCodeFromInputAxis(InputAxis axis, int playerId){
		if(playerId == 0){
			switch(axis){
				case InputAxis.SelectCard1:				
					return p1InputConfig.selectCard1Axis;
				case InputAxis.SelectCard2:				
					return p1InputConfig.selectCard2Axis;
				case InputAxis.SelectCard3:				
					return p1InputConfig.selectCard3Axis;
				case InputAxis.MoveCameraUp:				
					return p1InputConfig.moveCameraUpAxis;
				case InputAxis.MoveCameraDown:				
					return p1InputConfig.moveCameraDownAxis;
				case InputAxis.MoveCameraLeft:				
					return p1InputConfig.moveCameraLeftAxis;
				case InputAxis.MoveCameraRight:				
					return p1InputConfig.moveCameraRightAxis;
			}
		}
		else if(playerId == 1){
			switch(axis){
				case InputAxis.SelectCard1:				
					return p2InputConfig.selectCard1Axis;
				case InputAxis.SelectCard2:				
					return p2InputConfig.selectCard2Axis;
				case InputAxis.SelectCard3:				
					return p2InputConfig.selectCard3Axis;
				case InputAxis.MoveCameraUp:				
					return p2InputConfig.moveCameraUpAxis;
				case InputAxis.MoveCameraDown:				
					return p2InputConfig.moveCameraDownAxis;
				case InputAxis.MoveCameraLeft:				
					return p2InputConfig.moveCameraLeftAxis;
				case InputAxis.MoveCameraRight:				
					return p2InputConfig.moveCameraRightAxis;
			}
		}
		return ControllerAxisDirectionalCode.None;
	}
}
