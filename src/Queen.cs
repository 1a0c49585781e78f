/*
 * Combines rook and bishop movement. Four straight rays run along the row and column, then four
 * diagonal rays follow, each walked square by square from the queen's position over
 * BoardManager.Instance's Chessmans grid. A ray ends at the board edge or at the first occupied
 * square, which is listed as a capture only if it holds a piece of the other colour. MightMove
 * checks a target against that list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Queen : Chessman
{
    public override List<PossibleMove> PossibleMoves(BoardManager board)
    {
        List<PossibleMove> list = new List<PossibleMove>();
        Chessman c;

        // The row rays use i as x and keep y fixed at CurrentY. i is stepped before the bound
        // test, so the queen's own square is skipped.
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
                // A same-colour blocker ends the ray without an entry, so a queen boxed in by its
                // own pieces gets an empty list.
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
        // The column rays reuse i as y, with x fixed at CurrentX.
        i = CurrentY;
        while(true)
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
        while(true)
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

        // The diagonals need j as a second counter, and both counters are reset to the queen's
        // square before each ray. From (3,3), the first diagonal visits (2,4), (1,5) and (0,6),
        // and stops when i reaches -1.
        i = CurrentX;
        int j = CurrentY;

        while (true)
        {
            i--; j++;
            // Either coordinate leaving the grid ends the diagonal, so rays from edge squares
            // produce nothing.
            if (i < 0 || j >= 8)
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
            i++; j++;
            if (i >= 8 || j >= 8)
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
