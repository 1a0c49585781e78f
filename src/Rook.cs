/*
 * Lists a rook's moves along its row and column. Four rays step right, left, up and down from its
 * square in BoardManager.Instance's grid. Each ray ends at the edge or at the first occupied
 * square, which is kept only as a capture of the other colour. MightMove searches that list for
 * the target.
 */
using System.Collections.Generic;
using UnityEngine;

public class Rook : Chessman
{
    public override List<PossibleMove> PossibleMoves(BoardManager board)
    {
        List<PossibleMove> list = new List<PossibleMove>();
        Chessman c;

        // i is advanced before the bound check, so the rook's own square is never listed. From
        // (7,y), this ray yields nothing.
        int i = CurrentX;
        while (true)
        {
            i++;
            if (i >= 8)
                break;
            c = BoardManager.Instance.Chessmans[i, CurrentY];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(i,CurrentY)));
            else
            {
                // A same-colour blocker ends the ray without adding an entry.
                if (c.isWhite != isWhite)
                    list.Add(new PossibleMove(new Vector2(i, CurrentY), true, c));
                break;
            }
        }
        i = CurrentX;
        while (true)
        {
            i--;
            if (i < 0)
                break;
            c = BoardManager.Instance.Chessmans[i, CurrentY];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(i, CurrentY)));
            else
            {
                if (c.isWhite != isWhite)
                    list.Add(new PossibleMove(new Vector2(i, CurrentY), true, c));
                break;
            }
        }
        // The column rays reuse i as y, with x held at CurrentX.
        i = CurrentY;
        while (true)
        {
            i++;
            if (i >= 8)
                break;
            c = BoardManager.Instance.Chessmans[CurrentX, i];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(CurrentX, i)));
            else
            {
                if (c.isWhite != isWhite)
                    list.Add(new PossibleMove(new Vector2(CurrentX, i), true, c));
                break;
            }
        }
        i = CurrentY;
        while (true)
        {
            i--;
            if (i < 0)
                break;
            c = BoardManager.Instance.Chessmans[CurrentX, i];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(CurrentX, i)));
            else
            {
                if (c.isWhite != isWhite)
                    list.Add(new PossibleMove(new Vector2(CurrentX, i), true, c));
                break;
            }
        }

        return list;
    }

    /// <summary>
    /// A rook's list never contains castle entries; those come only from King.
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
