/*
 * Lists a game's possible states, from normal play and check through each win, draw, timeout and
 * surrender outcome.
 */
using System;

[Serializable]
public class GameState {

    public enum State
    {
        Normal,
        Check,
        Checkmate,
        Stalemate,
        Draw50Move,
        DrawInsufficientMaterial,
        DrawRepetition,
        BlackTimeOut,
        WhiteTimeOut,
        DrawTimeOut,
        WhiteSurrender,
        BlackSurrender,
        DrawDeal,
    }
}
