/// <summary>
/// Controller buttons a PlayerInputConfig can bind. The enum name is the input name without the
/// per-controller suffix (GameInputManager reads "Back_1", "LB_1" and so on), so the names must
/// match the input manager's axes. None is 0, the default value, so an unset code means no button
/// is bound.
/// </summary>
public enum ControllerButtonCode
{
    None,

    A,
    B,
    X,
    Y,

    LB,
    RB,

    Back,
    Start,

    LS,
    RS,
}
