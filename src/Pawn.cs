/*
 * Builds a pawn's moves from its colour: white advances toward higher y, black toward lower y. A
 * diagonal square is offered when it holds an opposing piece or matches BoardManager's
 * EnPassantMove pair. The square ahead is offered only when empty. A two-square advance is offered
 * from the starting row when both squares ahead are empty. MightMove searches that list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pawn : Chessman
{
    public override List<PossibleMove> PossibleMoves(BoardManager board)
    {
        List<PossibleMove> list = new List<PossibleMove>();

        Chessman c, c2;
        // enPassant holds an x at index 0 and a y at index 1, compared against each diagonal
        // target.
        int[] enPassant = BoardManager.Instance.EnPassantMove;

        if (isWhite)
        {
            // Column 0 has no left diagonal and row 7 has nothing ahead, so this guard keeps the
            // indices within 0..7.
            if (CurrentX != 0 && CurrentY != 7)
            {
                // En passant squares are added as plain moves with no piece attached. A white pawn
                // on (4,4) with EnPassantMove {3,5} gets (3,5).
                if (enPassant[0] == CurrentX - 1 && enPassant[1] == CurrentY + 1)
                     list.Add(new PossibleMove(new Vector2(CurrentX - 1, CurrentY + 1))); 

                c = BoardManager.Instance.Chessmans[CurrentX - 1, CurrentY + 1];
                if (c != null && !c.isWhite)
                    list.Add(new PossibleMove(new Vector2(CurrentX - 1, CurrentY + 1), true, c));
            }
            if (CurrentX != 7 && CurrentY != 7)
            {
                if (enPassant[0] == CurrentX + 1 && enPassant[1] == CurrentY + 1)
                    list.Add(new PossibleMove(new Vector2(CurrentX + 1, CurrentY + 1)));

                c = BoardManager.Instance.Chessmans[CurrentX + 1, CurrentY + 1];
                if (c != null && !c.isWhite)
                    list.Add(new PossibleMove(new Vector2(CurrentX + 1, CurrentY + 1), true, c));
            }

            // A piece of either colour directly ahead blocks the forward step.
            if (CurrentY != 7)
            {
                c = BoardManager.Instance.Chessmans[CurrentX, CurrentY + 1];
                if (c == null)
                    list.Add(new PossibleMove(new Vector2(CurrentX, CurrentY + 1)));
            }
            // From row 1, the single step is already listed above; this adds (x,3) only when (x,2)
            // and (x,3) are both empty.
            if (CurrentY == 1)
            {
                c = BoardManager.Instance.Chessmans[CurrentX, CurrentY + 1];
                c2 = BoardManager.Instance.Chessmans[CurrentX, CurrentY + 2];
                if (c == null && c2 == null)
                    list.Add(new PossibleMove(new Vector2(CurrentX, CurrentY + 2)));
            }

        }
        else

        {
            // Black mirrors white, stepping to y-1 and capturing pieces whose isWhite is true.
            if (CurrentX != 0 && CurrentY != 0)
            {
                if (enPassant[0] == CurrentX - 1 && enPassant[1] == CurrentY - 1)
                    list.Add(new PossibleMove(new Vector2(CurrentX - 1, CurrentY - 1)));

                c = BoardManager.Instance.Chessmans[CurrentX - 1, CurrentY - 1];
                if (c != null && c.isWhite)
                    list.Add(new PossibleMove(new Vector2(CurrentX - 1, CurrentY - 1), true, c));
            }
            if (CurrentX != 7 && CurrentY != 0)
            {
                if (enPassant[0] == CurrentX + 1 && enPassant[1] == CurrentY - 1)
                    list.Add(new PossibleMove(new Vector2(CurrentX + 1, CurrentY - 1))); 

                c = BoardManager.Instance.Chessmans[CurrentX + 1, CurrentY - 1];
                if (c != null && c.isWhite)
                    list.Add(new PossibleMove(new Vector2(CurrentX + 1, CurrentY - 1), true, c));
            }

            if (CurrentY != 0)
            {
                c = BoardManager.Instance.Chessmans[CurrentX, CurrentY - 1];
                if (c == null)
                    list.Add(new PossibleMove(new Vector2(CurrentX, CurrentY - 1)));
            }
            // Black's double step starts from row 6 and lands on row 4, again needing both squares
            // ahead to be empty.
            if (CurrentY == 6)
            {
                c = BoardManager.Instance.Chessmans[CurrentX, CurrentY - 1];
                c2 = BoardManager.Instance.Chessmans[CurrentX, CurrentY - 2];
                if (c == null && c2 == null)
                    list.Add(new PossibleMove(new Vector2(CurrentX, CurrentY - 2)));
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
