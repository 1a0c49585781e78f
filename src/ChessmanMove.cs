using UnityEngine;

/// <summary>
/// One move of one piece. It keeps the board status it was built from, so Make works out the
/// status after the move from it and TakeBack puts it back as it was.
/// </summary>
public class ChessmanMove
{
    public Chessman chessman;
    public Vector2 fromPosition;
    public Vector2 toPosition;
    public PossibleMove possibleMove;

    protected Chessman capturedChessman;
    protected BoardManager.BoardStatus statusBefore;

    private bool whiteLongCastlingUnavail, whiteShortCastlingUnavail, blackLongCastlingUnavail, blackShortCastlingUnavail;

    internal ChessmanMove(Chessman chessman, BoardManager.BoardStatus before, Vector2 fromPosition, Vector2 toPosition, Chessman capturedChessman = null)
    {
        this.chessman = chessman;
        this.statusBefore = before;
        this.fromPosition = fromPosition;
        this.toPosition = toPosition;
        this.capturedChessman = capturedChessman;
    }

    public void MakeWhiteLongCastlingUnavail()
    {
        whiteLongCastlingUnavail = true;
    }

    public void MakeWhiteShortCastlingUnavail()
    {
        whiteShortCastlingUnavail = true;
    }

    public void MakeBlackLongCastlingUnavail()
    {
        blackLongCastlingUnavail = true;
    }

    public void MakeBlackShortCastlingUnavail()
    {
        blackShortCastlingUnavail = true;
    }

    /// <summary>
    /// The captured piece is taken off its own square, which for en passant is not the target.
    /// </summary>
    internal virtual void Make(BoardManager board)
    {
        if (capturedChessman != null)
        {
            if (board.Chessmans[capturedChessman.CurrentX, capturedChessman.CurrentY] == capturedChessman)
            {
                board.Chessmans[capturedChessman.CurrentX, capturedChessman.CurrentY] = null;
            }
            board.killChessman(capturedChessman.gameObject);
        }

        board.Chessmans[(int)fromPosition.x, (int)fromPosition.y] = null;
        PlaceAt(board, chessman, toPosition);

        board.Status = StatusAfter();
    }

    internal virtual void TakeBack(BoardManager board)
    {
        board.Chessmans[(int)toPosition.x, (int)toPosition.y] = null;
        PlaceAt(board, chessman, fromPosition);

        if (capturedChessman != null)
        {
            board.Chessmans[capturedChessman.CurrentX, capturedChessman.CurrentY] = capturedChessman;
            board.ReviveChessmanIfDead(capturedChessman.gameObject);
        }

        board.Status = statusBefore;
    }

    protected static void PlaceAt(BoardManager board, Chessman piece, Vector2 position)
    {
        board.Chessmans[(int)position.x, (int)position.y] = piece;
        piece.SetPosition((int)position.x, (int)position.y);
        piece.transform.position = board.GetTileCenter((int)position.x, (int)position.y);
    }

    /// <summary>
    /// Worked out from the status the move was built with, not from the board's current one.
    /// Ply counts half-moves since the last pawn move or capture, Moves counts full moves.
    /// </summary>
    private BoardManager.BoardStatus StatusAfter()
    {
        BoardManager.BoardStatus after = statusBefore;

        after.WhiteTurn = !statusBefore.WhiteTurn;
        if (statusBefore.BlackTurn)
        {
            after.Moves = statusBefore.Moves + 1;
        }
        after.Ply = (chessman is Pawn || capturedChessman != null) ? 0 : statusBefore.Ply + 1;

        if (chessman is King)
        {
            if (chessman.isWhite)
            {
                after.WhiteCouldCastleLong = after.WhiteCouldCastleShort = false;
            }
            else
            {
                after.BlackCouldCastleLong = after.BlackCouldCastleShort = false;
            }
        }

        // A rook leaving its corner, or anything arriving there, ends that corner's castling.
        if (IsSquare(0, 0)) after.WhiteCouldCastleLong = false;
        if (IsSquare(7, 0)) after.WhiteCouldCastleShort = false;
        if (IsSquare(0, 7)) after.BlackCouldCastleLong = false;
        if (IsSquare(7, 7)) after.BlackCouldCastleShort = false;

        if (whiteLongCastlingUnavail) after.WhiteCouldCastleLong = false;
        if (whiteShortCastlingUnavail) after.WhiteCouldCastleShort = false;
        if (blackLongCastlingUnavail) after.BlackCouldCastleLong = false;
        if (blackShortCastlingUnavail) after.BlackCouldCastleShort = false;

        // The square skipped by a pawn's double step, as x + 8 * y.
        after.EnPassantTarget = null;
        if (chessman is Pawn && Mathf.Abs(toPosition.y - fromPosition.y) == 2)
        {
            after.EnPassantTarget = (int)fromPosition.x + 8 * (int)((fromPosition.y + toPosition.y) / 2);
        }

        return after;
    }

    private bool IsSquare(int x, int y)
    {
        return (fromPosition.x == x && fromPosition.y == y) || (toPosition.x == x && toPosition.y == y);
    }
}
