using UnityEngine;

/// <summary>
/// A square a piece may go to. For castling, position is the rook's square and the king and rook
/// destinations are carried along. isSafe stays true until CheckIfAllowedMoveIsSafe clears it.
/// </summary>
public class PossibleMove
{
    public Vector2 position;
    public bool isContainOpponentPiece;
    public Chessman opponentChessman;
    public bool isSafe = true;

    public bool isCastleMove;
    public bool isLongCastle;
    public Vector2 kingNewPosition;
    public Vector2 rookNewPosition;

    public PossibleMove()
    {
    }

    public PossibleMove(Vector2 position)
    {
        this.position = position;
    }

    public PossibleMove(Vector2 position, bool isContainOpponentPiece, Chessman opponentChessman)
    {
        this.position = position;
        this.isContainOpponentPiece = isContainOpponentPiece;
        this.opponentChessman = opponentChessman;
    }

    public PossibleMove(Vector2 position, bool isCastleMove, bool isLongCastle, Vector2 kingNewPosition, Vector2 rookNewPosition)
    {
        this.position = position;
        this.isCastleMove = isCastleMove;
        this.isLongCastle = isLongCastle;
        this.kingNewPosition = kingNewPosition;
        this.rookNewPosition = rookNewPosition;
    }
}
