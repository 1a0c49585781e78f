using UnityEngine;

/// <summary>
/// Replaces the pawn that reached the last rank. It follows the pawn's own move in the history,
/// which already passed the turn, so it leaves the status as it was built. The new piece is spawned
/// the first time and the same piece is brought back on a replay.
/// </summary>
public sealed class PromotionMove : ChessmanMove
{
    private int newChessmanId;
    private Chessman promotedChessman;

    internal PromotionMove(Chessman pawn, BoardManager.BoardStatus before, Vector2 position, int newChessmanId) : base(pawn, before, position, position)
    {
        this.newChessmanId = newChessmanId;
    }

    internal override void Make(BoardManager board)
    {
        int x = (int)toPosition.x, y = (int)toPosition.y;

        board.Chessmans[x, y] = null;
        board.killChessman(chessman.gameObject);

        if (promotedChessman == null)
        {
            board.SpawnChessman(newChessmanId, x, y);
            promotedChessman = board.Chessmans[x, y];
        }
        else
        {
            PlaceAt(board, promotedChessman, toPosition);
            board.ReviveChessmanIfDead(promotedChessman.gameObject);
        }

        board.Status = statusBefore;
    }

    internal override void TakeBack(BoardManager board)
    {
        board.killChessman(promotedChessman.gameObject);
        PlaceAt(board, chessman, toPosition);
        board.ReviveChessmanIfDead(chessman.gameObject);

        board.Status = statusBefore;
    }
}
