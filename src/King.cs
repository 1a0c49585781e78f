/*
 * Lists a king's one-step moves plus castling entries, and decides castling from the board's
 * castle-rights flags, path clearance and attack queries. MightMove accepts a target found in the
 * move list, or one that passes a castle test from the king's current square. Attacks is narrower
 * and only reports adjacent squares holding an opposing piece. Each of the four castle checks
 * hard-codes the king's home square and its landing square, so it returns false for any other
 * pair.
 */
using System.Collections.Generic;
using UnityEngine;

public class King : Chessman
{

    public bool isOnCheck;

    public override List<PossibleMove> PossibleMoves(BoardManager board)
    {
        List<PossibleMove> list = new List<PossibleMove>();

        Chessman c;
        // The row above is scanned as three squares from x-1 to x+1. Columns off the board are
        // skipped one at a time, while the whole row is skipped when the king is on y=7. From
        // (0,3), only (0,4) and (1,4) are tried.
        int x = CurrentX - 1, y = CurrentY + 1;
        if (CurrentY != 7)
        {
            for (int i = 0; i < 3; i++)
            {
                if (x >= 0 && x < 8)
                {
                    c = BoardManager.Instance.Chessmans[x, y];
                    if (c == null)
                        list.Add(new PossibleMove(new Vector2(x,y)));
                    else if (isWhite != c.isWhite)
                        list.Add(new PossibleMove(new Vector2(x,y), true, c));
                }
                x++;
            }
        }
        // The same three-square scan is done for the row below, skipped when the king is on y=0.
        x = CurrentX - 1;
        y = CurrentY - 1;
        if (CurrentY != 0)
        {
            for (int i = 0; i < 3; i++)
            {
                if (x >= 0 && x < 8)
                {
                    c = BoardManager.Instance.Chessmans[x, y];
                    if (c == null)
                        list.Add(new PossibleMove(new Vector2(x, y)));
                    else if (isWhite != c.isWhite)
                        list.Add(new PossibleMove(new Vector2(x, y), true, c));
                }
                x++;
            }
        }

        // These are the left and right neighbours on the king's own row; the king's own square is
        // never tested.
        if (CurrentX != 0)
        {
            c = BoardManager.Instance.Chessmans[CurrentX - 1, CurrentY];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(CurrentX-1,CurrentY)));
            else if (isWhite != c.isWhite)
                list.Add(new PossibleMove(new Vector2(CurrentX-1,CurrentY), true, c));
        }

        if (CurrentX != 7)
        {
            c = BoardManager.Instance.Chessmans[CurrentX + 1, CurrentY];
            if (c == null)
                list.Add(new PossibleMove(new Vector2(CurrentX + 1, CurrentY)));
            else if (isWhite != c.isWhite)
                list.Add(new PossibleMove(new Vector2(CurrentX + 1, CurrentY), true, c));
        }
        // Castle entries are recorded at the rook's corner square, with two squares passed after
        // the two flags. The second flag is true for the long side and false for the short side.
        // For white long, the corner is (0,0) and the trailing squares are (2,0) and (3,0), where
        // king and rook stand after a queenside castle in standard chess.
        if (isWhite)
        {
            if (WhiteKingCanCastleLong(board, new Vector2(4, 0), new Vector2(2, 0)))
                list.Add(new PossibleMove(new Vector2(0, 0), true, true,
                    new Vector2(2, 0), new Vector2(3, 0)));

            if (WhiteKingCanCastleShort(board, new Vector2(4, 0), new Vector2(6, 0)))
                list.Add(new PossibleMove(new Vector2(7, 0), true, false,
                    new Vector2(6, 0), new Vector2(5, 0)));
        }
        else
        {
            if (BlackKingCanCastleLong(board, new Vector2(4, 7), new Vector2(2, 7)))
                list.Add(new PossibleMove(new Vector2(0, 7), true, true,
                    new Vector2(2, 7), new Vector2(3, 7)));

            if (BlackKingCanCastleShort(board, new Vector2(4, 7), new Vector2(6, 7)))
                list.Add(new PossibleMove(new Vector2(7, 7), true, false,
                    new Vector2(6, 7), new Vector2(5, 7)));
        }

        return list;
    }

    /// <summary>
    /// The castle tests sit inside the loop, so a king with an empty move list returns false
    /// without trying any of them.
    /// </summary>
    public override bool MightMove(BoardManager board, Vector2 to)
    {
        List<PossibleMove> pm = PossibleMoves(board);
        for (int i = 0; i < pm.Count; i++)
        {
            if (pm[i].position.x == to.x && pm[i].position.y == to.y)
                return true;
            // Castling is also accepted when the king stands on its start square and the target
            // is the castle square. This is why both the from and to values are tested here.
            if (isWhite)
            {
                if (WhiteKingCanCastleLong(board, new Vector2(CurrentX, CurrentY), to)
                    || WhiteKingCanCastleShort(board, new Vector2(CurrentX, CurrentY), to))
                    return true;
            }
            if (!isWhite)
            {
                if (BlackKingCanCastleLong(board, new Vector2(CurrentX, CurrentY), to)
                    || BlackKingCanCastleShort(board, new Vector2(CurrentX, CurrentY), to))
                    return true;
            }

        }

        return false;
    }

    /// <summary>
    /// Only an occupied enemy square within one step in both x and y counts; an empty or friendly
    /// square returns false. The square is read before the distance test, so to must lie inside the
    /// grid.
    /// </summary>
    public override bool Attacks(BoardManager board, Vector2 to)
    {
        Chessman c = BoardManager.Instance.Chessmans[(int)to.x, (int)to.y];

        if (Mathf.Abs(CurrentX - to.x) <= 1
            && Mathf.Abs(CurrentY - to.y) <= 1
            && c != null
            && isWhite != c.isWhite)
            return true;

        return false;
    }

    /// <summary>
    /// Returns true only for from (4,0) and to (2,0), when white still holds long-castle rights,
    /// IsPathClear accepts the span from (0,0) to (4,0), the piece is white, and none of (4,0),
    /// (3,0) or (2,0) is reported attacked by black.
    /// </summary>
    public bool WhiteKingCanCastleLong(BoardManager board, Vector2 from, Vector2 to)
    {
        if (from.x == 4 && from.y == 0 && to.x == 2 && to.y == 0)
        {
            if (board.Status.WhiteCouldCastleLong
                && board.IsPathClear(new Vector2(0, 0), new Vector2(4, 0))
                && isWhite && !board.IsAttackedByBlack(4, 0)
                    && !board.IsAttackedByBlack(3, 0) && !board.IsAttackedByBlack(2, 0))
                return true;
        }
        return false;
    }

    /// <summary>
    /// The short side mirrors this: from (4,0) to (6,0), with the path from (4,0) to (7,0), and
    /// (4,0), (5,0) and (6,0) free of black attack.
    /// </summary>
    public bool WhiteKingCanCastleShort(BoardManager board, Vector2 from, Vector2 to)
    {
        if (from.x == 4 && from.y == 0 && to.x == 6 && to.y == 0)
        {
            if (board.Status.WhiteCouldCastleShort
                && board.IsPathClear(new Vector2(4, 0), new Vector2(7, 0))
                && isWhite && !board.IsAttackedByBlack(4, 0)
                    && !board.IsAttackedByBlack(5, 0) && !board.IsAttackedByBlack(6, 0))
                return true;
        }
        return false;
    }

    /// <summary>
    /// The black versions use row 7 and ask whether white attacks the king's start, passing and
    /// landing squares.
    /// </summary>
    public bool BlackKingCanCastleLong(BoardManager board, Vector2 from, Vector2 to)
    {
        if (from.x == 4 && from.y == 7 && to.x == 2 && to.y == 7)
        {
            if (board.Status.BlackCouldCastleLong
                && board.IsPathClear(new Vector2(0, 7), new Vector2(4, 7))
                && !isWhite && !board.IsAttackedByWhite(4, 7)
                    && !board.IsAttackedByWhite(3, 7) && !board.IsAttackedByWhite(2, 7))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Short side for black: from (4,7) to (6,7), with the path from (4,7) to (7,7), and (4,7),
    /// (5,7) and (6,7) free of white attack.
    /// </summary>
    public bool BlackKingCanCastleShort(BoardManager board, Vector2 from, Vector2 to)
    {
        if (from.x == 4 && from.y == 7 && to.x == 6 && to.y == 7)
        {
            if (board.Status.BlackCouldCastleShort
                && board.IsPathClear(new Vector2(4, 7), new Vector2(7, 7))
                && !isWhite && !board.IsAttackedByWhite(4, 7)
                    && !board.IsAttackedByWhite(5, 7) && !board.IsAttackedByWhite(6, 7))
                return true;
        }
        return false;
    }
}
