#pragma warning disable 1591

using UnityEngine;


/// <summary>
/// Only two values, so upside-down and left or right landscape are not told apart.
/// </summary>
public enum UniWebViewOrientation {
    Portrait,
    LandScape
}

// Transition edge. Direction the view will move from when transition finished.
public enum UniWebViewTransitionEdge {
	None,       // No transition effect.
	Top,
	Left,
	Bottom,
	Right
}
