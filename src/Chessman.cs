/*
 * Base for every piece: it holds the colour and grid coordinates, and lets subclasses supply move
 * lists. Attacks falls back to MightMove unless overridden, as King does.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Chessman : MonoBehaviour
{
    public bool isWhite;

    public int CurrentX { set; get; }
    public int CurrentY { set; get; }

    public void SetPosition(int x, int y)
    {
        CurrentX = x;
        CurrentY = y;
    }

    public virtual List<PossibleMove> PossibleMoves(BoardManager board) { return new List<PossibleMove>(); }
    public virtual bool Attacks(BoardManager board, Vector2 to) { return MightMove(board, to); }

    public abstract bool MightMove(BoardManager board, Vector2 to);
}
