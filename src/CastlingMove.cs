/*
 * Pairs a chessman's move with a rook move; making or taking back a castling applies the rook move
 * first, then the inherited move of the chessman.
 */
using UnityEngine;

public sealed class CastlingMove : ChessmanMove
{
    private ChessmanMove rookMove;

    internal CastlingMove(Chessman chessman, BoardManager.BoardStatus before, Vector2 fromPosition, Vector2 toPosition, ChessmanMove rookMove) : base(chessman, before, fromPosition, toPosition)
    {
        this.rookMove = rookMove;
    }

    public ChessmanMove RookMove
    {
        get
        {
            return rookMove;
        }
    }

    internal override void Make(BoardManager board)
    {
        rookMove.Make(board);
        base.Make(board);
    }

    internal override void TakeBack(BoardManager board)
    {
        rookMove.TakeBack(board);
        base.TakeBack(board);
    }
}
