/*
 * Enumerations naming game input actions and controller axis directions. InputAxis and InputButton
 * list the same eighteen actions in the same order, so casting a value between them keeps its
 * name. InputKey starts with those same eighteen at the same values and adds a mulligan cheat and
 * camera rotate, raise and lower entries. Each of these three ends in MAX, which equals the number
 * of entries before it.
 */
using UnityEngine;

public enum InputAxis
{
    SpawnUnit1,
    SpawnUnit2,
    SpawnUnit3,
    SpawnUnit4,
    SelectCard1,
    SelectCard2,
    SelectCard3,
    PlayCard,
    CancelCardActivation,
    MoveCameraUp,
    MoveCameraDown,
    MoveCameraLeft,
    MoveCameraRight,
    FullManaCheat,
    IncreaseGameSpeedCheat,
    EndGameCheat,
    IncreaseP1UnitDamageCheat,
    IncreaseP2UnitDamageCheat,
    /// <summary>
    /// MAX is 18 here, one past the last action.
    /// </summary>
    MAX,
}

public enum InputButton
{
    SpawnUnit1,
    SpawnUnit2,
    SpawnUnit3,
    SpawnUnit4,
    SelectCard1,
    SelectCard2,
    SelectCard3,
    PlayCard,
    CancelCardActivation,
    MoveCameraUp,
    MoveCameraDown,
    MoveCameraLeft,
    MoveCameraRight,
    FullManaCheat,
    IncreaseGameSpeedCheat,
    EndGameCheat,
    IncreaseP1UnitDamageCheat,
    IncreaseP2UnitDamageCheat,
    MAX,
}

public enum InputKey
{
    SpawnUnit1,
    SpawnUnit2,
    SpawnUnit3,
    SpawnUnit4,
    SelectCard1,
    SelectCard2,
    SelectCard3,
    PlayCard,
    CancelCardActivation,
    MoveCameraUp,
    MoveCameraDown,
    MoveCameraLeft,
    MoveCameraRight,
    FullManaCheat,
    IncreaseGameSpeedCheat,
    EndGameCheat,
    IncreaseP1UnitDamageCheat,
    IncreaseP2UnitDamageCheat,
    MulliganHandCheat,
    RotateCamera1,
    RotateCamera2,
    RotateCamera3,
    RotateCamera4,
    RaiseCamera,
    LowerCamera,
    /// <summary>
    /// MAX is 25 here, because InputKey has seven more entries.
    /// </summary>
    MAX,
}

public enum ControllerAxisDirectionalCode
{
    /// <summary>
    /// None is 0, so a default value means no direction.
    /// </summary>
    None,

    DPad_XAxis_POS,
    DPad_XAxis_NEG,
    DPad_YAxis_POS,
    DPad_YAxis_NEG,

    L_XAxis_POS,
    L_XAxis_NEG,
    L_YAxis_POS,
    L_YAxis_NEG,

    R_XAxis_POS,
    R_XAxis_NEG,
    R_YAxis_POS,
    R_YAxis_NEG,

    TiggersR_POS,
    TiggersR_NEG,

    TiggersL_POS,
    TiggersL_NEG,

    MouseScrollWheel_POS,
    MouseScrollWheel_NEG,
}
