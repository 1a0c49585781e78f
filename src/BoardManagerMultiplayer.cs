/*
 * Empty subclass of BoardManager that adds nothing and inherits all behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoardManagerMultiplayer : BoardManager {
 }
