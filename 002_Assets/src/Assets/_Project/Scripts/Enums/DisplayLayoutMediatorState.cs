using UnityEngine;

/// <summary>
/// Display layout modes: idle, ready, game, override and editor, numbered zero to four.
/// </summary>
public enum DisplayLayoutMediatorState{
    IDLE,
    READY,
    GAME,
    OVERRIDE,
    EDITOR,
}
