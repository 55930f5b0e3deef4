/// A data class used to store the mapping of inputs.

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable, so Unity can store and edit the bindings as fields of a component or asset.
/// </summary>
[System.Serializable]
public class PlayerInputConfig {
    /// <summary>
    /// Keyboard and controller bindings come in pairs per action. Only the controller ones are
    /// converted into names by ComputedPlayerInputConfig.
    /// </summary>
    public KeyCode spawnUnit1Key;
    public KeyCode spawnUnit2Key;
    public KeyCode spawnUnit3Key;
    public KeyCode spawnUnit4Key;
    public ControllerButtonCode spawnUnit1Button;
    public ControllerButtonCode spawnUnit2Button;
    public ControllerButtonCode spawnUnit3Button;
    public ControllerButtonCode spawnUnit4Button;

    public KeyCode selectCard1Key;
    public KeyCode selectCard2Key;
    public KeyCode selectCard3Key;
    /// <summary>
    /// Card selection on a controller uses directional axis codes rather than buttons.
    /// </summary>
    public ControllerAxisDirectionalCode selectCard1Axis;
    public ControllerAxisDirectionalCode selectCard2Axis;
    public ControllerAxisDirectionalCode selectCard3Axis;

    public KeyCode playCardKey;
    public ControllerButtonCode playCardButton;

    public KeyCode cancelCardActivationKey;
    public ControllerButtonCode cancelCardActivationButton;

    /// <summary>
    /// The camera moves on four keys, or on four axis directions on a controller.
    /// </summary>
    public KeyCode moveCameraUpKey;
    public KeyCode moveCameraDownKey;
    public KeyCode moveCameraLeftKey;
    public KeyCode moveCameraRightKey;
    public ControllerAxisDirectionalCode moveCameraUpAxis;
    public ControllerAxisDirectionalCode moveCameraDownAxis;
    public ControllerAxisDirectionalCode moveCameraLeftAxis;
    public ControllerAxisDirectionalCode moveCameraRightAxis;

    public KeyCode fullManaKey;
    public ControllerButtonCode fullManaButton;

    public KeyCode increaseGameSpeedKey;
    public ControllerButtonCode increaseGameSpeedButton;

    public KeyCode endGameKey;
    public ControllerButtonCode endGameButton;

    /// <summary>
    /// Separate P1 and P2 bindings let each side's unit damage be raised on its own.
    /// </summary>
    public KeyCode increaseP1UnitDamageKey;
    public KeyCode increaseP2UnitDamageKey;
    public ControllerButtonCode increaseP1UnitDamageButton;
    public ControllerButtonCode increaseP2UnitDamageButton;

    /// <summary>
    /// Has no controller counterpart and is not carried into ComputedPlayerInputConfig.
    /// </summary>
    public KeyCode mulliganHandKey;
}

/// <summary>
/// Keyboard-only bindings for a free camera. Only keys are mapped, with no controller fields.
/// </summary>
[System.Serializable]
public class FreeCameraConfig {
    public KeyCode rotateCamera1Key;
    public KeyCode rotateCamera2Key;
    public KeyCode rotateCamera3Key;
    public KeyCode rotateCamera4Key;

    public KeyCode moveCameraUpKey;
    public KeyCode moveCameraDownKey;
    public KeyCode moveCameraLeftKey;
    public KeyCode moveCameraRightKey;

    /// <summary>
    /// Raising and lowering are separate from the flat up, down, left and right moves.
    /// </summary>
    public KeyCode raiseCameraKey;
    public KeyCode lowerCameraKey;
}

/// <summary>
/// Holds controller input names built once from a PlayerInputConfig for one controller, so lookups
/// need no string work per frame.
/// </summary>
public class ComputedPlayerInputConfig {
    public string spawnUnit1Button;
    public string spawnUnit2Button;
    public string spawnUnit3Button;
    public string spawnUnit4Button;

    public string selectCard1Axis;
    public string selectCard2Axis;
    public string selectCard3Axis;

    public string playCardButton;

    public string cancelCardActivationButton;

    public string moveCameraUpAxis;
    public string moveCameraDownAxis;
    public string moveCameraLeftAxis;
    public string moveCameraRightAxis;

    public string fullManaButton;

    public string increaseGameSpeedButton;

    public string endGameButton;

    public string increaseP1UnitDamageButton;
    public string increaseP2UnitDamageButton;

    /// <summary>
    /// Each button name is the enum member's name with the controller suffix appended. Axis names
    /// are built the same way, then trimmed.
    /// </summary>
    public ComputedPlayerInputConfig(PlayerInputConfig inputConfig, string controllerSuffix) {
        // For example, a member named "X" with suffix "_1" gives "X_1".
        spawnUnit1Button = inputConfig.spawnUnit1Button.ToString() + controllerSuffix;
        spawnUnit2Button = inputConfig.spawnUnit2Button.ToString() + controllerSuffix;
        spawnUnit3Button = inputConfig.spawnUnit3Button.ToString() + controllerSuffix;
        spawnUnit4Button = inputConfig.spawnUnit4Button.ToString() + controllerSuffix;

        string tempAxis = inputConfig.selectCard1Axis.ToString() + controllerSuffix;
        // Removes four characters starting six from the end, keeping the last two. A 12-character
        // string keeps indices 0–5 and 10–11. The combined string must be at least 6 characters
        // long or Remove throws.
        selectCard1Axis = tempAxis.Remove(tempAxis.Length - 6, 4);
        tempAxis = inputConfig.selectCard2Axis.ToString() + controllerSuffix;
        selectCard2Axis = tempAxis.Remove(tempAxis.Length - 6, 4);
        tempAxis = inputConfig.selectCard3Axis.ToString() + controllerSuffix;
        selectCard3Axis = tempAxis.Remove(tempAxis.Length - 6, 4);

        // Single-button actions follow the same name-plus-suffix rule as the spawn buttons.
        playCardButton = inputConfig.playCardButton.ToString() + controllerSuffix;

        cancelCardActivationButton = inputConfig.cancelCardActivationButton.ToString() + controllerSuffix;

        // Camera axes use the same four-character trim as card selection.
        tempAxis = inputConfig.moveCameraUpAxis.ToString() + controllerSuffix;
        moveCameraUpAxis = tempAxis.Remove(tempAxis.Length - 6, 4);
        tempAxis = inputConfig.moveCameraDownAxis.ToString() + controllerSuffix;
        moveCameraDownAxis = tempAxis.Remove(tempAxis.Length - 6, 4);
        tempAxis = inputConfig.moveCameraLeftAxis.ToString() + controllerSuffix;
        moveCameraLeftAxis = tempAxis.Remove(tempAxis.Length - 6, 4);
        tempAxis = inputConfig.moveCameraRightAxis.ToString() + controllerSuffix;
        moveCameraRightAxis = tempAxis.Remove(tempAxis.Length - 6, 4);

        fullManaButton = inputConfig.fullManaButton.ToString() + controllerSuffix;

        increaseGameSpeedButton = inputConfig.increaseGameSpeedButton.ToString() + controllerSuffix;

        endGameButton = inputConfig.endGameButton.ToString() + controllerSuffix;

        // Both damage buttons share one controller suffix here. Separate instances are built for
        // different suffixes.
        increaseP1UnitDamageButton = inputConfig.increaseP1UnitDamageButton.ToString() + controllerSuffix;
        increaseP2UnitDamageButton = inputConfig.increaseP2UnitDamageButton.ToString() + controllerSuffix;
    }
}
