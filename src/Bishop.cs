/*
 * Computes a bishop's reachable squares by walking the four diagonals outward from its current
 * square on the 8x8 Chessmans grid of BoardManager.Instance, and answers MightMove by searching
 * that list. Each ray ends at the board edge or at the first occupied square. That square is kept
 * as a capture only when its piece is the other colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bishop : Chessman
{

    public override List<PossibleMove> PossibleMoves(BoardManager board)
    {
        List<PossibleMove> list = new List<PossibleMove>();

        Chessman c;
        int i = CurrentX;
        int j = CurrentY;

        // The first ray goes toward lower x and higher y. The step happens before the bounds test,
        // so the bishop's own square is never listed. From (2,0) this ray yields (1,1), then
        // (0,2), and stops when i becomes -1.
        while(true)
        {
            i--; j++;
            if (i < 0 || j >= 8)
                break;

            // The grid is read from the BoardManager singleton, not from the board argument.
            c = BoardManager.Instance.Chessmans[i, j];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(i, j)));
            else
            {
                // A same-colour blocker ends the ray without adding an entry.
                if (isWhite != c.isWhite)
                    list.Add(new PossibleMove(new Vector2(i, j), true, c));

                break;
            }
        }
        // Both counters are reset to the bishop's square before each new ray.
        i = CurrentX;
        j = CurrentY;
        while (true)
        {
            i++; j++;
            if (i >= 8 || j >= 8)
                break;

            c = BoardManager.Instance.Chessmans[i, j];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(i,j)));
            else
            {
                if (isWhite != c.isWhite)
                    list.Add(new PossibleMove(new Vector2(i,j), true, c));

                break;
            }
        }
        i = CurrentX;
        j = CurrentY;
        while (true)
        {
            i--; j--;
            if (i < 0 || j < 0)
                break;

            c = BoardManager.Instance.Chessmans[i, j];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(i, j)));
            else
            {
                if (isWhite != c.isWhite)
                    list.Add(new PossibleMove(new Vector2(i, j), true, c));
                break;
            }
        }
        i = CurrentX;
        j = CurrentY;

        while (true)
        {
            i++; j--;
            if (i >= 8 || j < 0)
                break;

            c = BoardManager.Instance.Chessmans[i, j];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(i, j)));
            else
            {
                if (isWhite != c.isWhite)
                    list.Add(new PossibleMove(new Vector2(i, j), true, c));

                break;
            }
        }
        return list;
    }


    /// <summary>
    /// Builds a fresh move list and matches the target on both x and y, so each call costs one full
    /// move generation.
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
