/*
 * Selectable color themes, numbered from one, so a default value of zero names no theme.
 */
using UnityEngine;

public enum ColorStyleThemeType{
    Calvelin = 1,
    Tellaza = 2,
    TonyLorvetor = 3,
}
