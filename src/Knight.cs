/*
 * Produces up to eight knight targets by testing each L-shaped offset through KnightMove.
 * KnightMove drops squares off the board and squares holding a same-colour piece. MightMove
 * searches the resulting list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Knight : Chessman
{
    public override List<PossibleMove> PossibleMoves(BoardManager board)
    {
        List<PossibleMove> list = new List<PossibleMove>();
        PossibleMove pm;


        // Offsets are tried in a fixed order, which sets the list order. From (0,0), only (1,2)
        // and (2,1) survive.
        pm = KnightMove(CurrentX - 1, CurrentY + 2);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX + 1, CurrentY + 2);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX + 2, CurrentY + 1);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX + 2, CurrentY - 1);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX - 1, CurrentY - 2);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX + 1, CurrentY - 2);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX - 2, CurrentY + 1);
        if (pm != null)
            list.Add(pm);
        pm = KnightMove(CurrentX - 2, CurrentY - 1);
        if (pm != null)
            list.Add(pm);


        return list;
    }

    /// <summary>
    /// Returns null for an off-board or friendly square, a plain move for an empty square, and a
    /// capture carrying the piece otherwise.
    /// </summary>
    public PossibleMove KnightMove(int x, int y)
    {
        if (x >= 0 && x < 8 && y >= 0 && y < 8)
        {
            Chessman c = BoardManager.Instance.Chessmans[x, y];
            if (c == null)
                return new PossibleMove(new Vector2(x, y)); 

            if (isWhite != c.isWhite)
                return new PossibleMove(new Vector2(x, y),true, c); 
        }
        return null;
    }

    /// <summary>
    /// Matches the target on exact x and y against a freshly built list.
    /// </summary>
    public override bool MightMove(BoardManager board, Vector2 to)
    {
        List<PossibleMove> pm = PossibleMoves(board);
        for (int i = 0; i < pm.Count; i++)
            if (pm[i].position.x == to.x && pm[i].position.y == to.y)
                return true;

        return false;
    }
}
