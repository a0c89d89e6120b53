using UnityEngine;

/// <summary>
/// Tooltip behavior kinds; DEFAULT is the only member.
/// </summary>
public enum ToolTipBehavior {
    DEFAULT
}
