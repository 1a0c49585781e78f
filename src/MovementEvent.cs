/*
 * Serializable Unity event whose listeners receive two Vector2 values.
 */
using UnityEngine;

[System.Serializable]
public class MovementEvent : UnityEngine.Events.UnityEvent<Vector2, Vector2> { }
