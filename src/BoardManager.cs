using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Awake stores each instance in the static Instance, so the last one to wake is the board that
/// other components reach through BoardManager.Instance.
/// </summary>
public class BoardManager : MonoBehaviour
{
    public static BoardManager Instance {get; set;}

    #region Getters

    /// <summary>
    /// True when every history entry is applied, so the board shows the live position. With an
    /// empty history the test is 0 == 0, so IsFirst and IsLast can both be true.
    /// </summary>
    public bool IsLast
    {
        get {  return this.currentPositionInMoveHistoryList == this.moveHistoryList.Count; }
    }

    /// <summary>
    /// True when no history entry is applied. Previous and GoToFirst stop here.
    /// </summary>
    public bool IsFirst
    {
        get { return this.currentPositionInMoveHistoryList == 0; }
    }

    /// <summary>
    /// True for every state other than Normal and Check, such as Checkmate, Stalemate,
    /// DrawInsufficientMaterial or Draw50Move.
    /// </summary>
    public bool IsEnded
    {
        get { return this.gameState != GameState.State.Normal && this.gameState != GameState.State.Check; }
    }

    #endregion

    //Client and Match multiplayer custom properties
    public bool isMultiplayerGame = false;

    /// <summary>
    /// Number of history entries currently applied to the board. Entries at this index and above
    /// were taken back so an earlier position can be viewed. InitGame sets it to 0, so the -1 here
    /// only holds before Start.
    /// </summary>
    public int currentPositionInMoveHistoryList = -1;

    /// <summary>
    /// Written by UpdateGameState at each turn end and each history step. Update reads it to stop
    /// input after Checkmate or Stalemate.
    /// </summary>
    public GameState.State gameState;

    //LOGIC
    public GameObject chessBoard;

    /// <summary>
    /// Indexed [x, y], with x the column and y the row, both 0 to 7. A null entry is an empty
    /// square.
    /// </summary>
    public Chessman[,] Chessmans { set; get; }
    /// <summary>
    /// Null means nothing is selected. Update uses it to choose between selecting a piece and
    /// trying to move the selected one.
    /// </summary>
    public Chessman selectedChessman;
    /// <summary>
    /// Scratch value shared by MoveChessman and GenerateLegalMoves. It holds the piece taken by the
    /// move being built and is passed into that move's ChessmanMove.
    /// </summary>
    public Chessman lastCapturedChessman = null;
    /// <summary>
    /// Every move made, in order, including promotion entries that follow their pawn move.
    /// currentPositionInMoveHistoryList says how many of them are applied.
    /// </summary>
    public List<ChessmanMove> moveHistoryList;

    /// <summary>
    /// Possible moves of the selected piece, set by SelectChessman. MoveChessman looks up the
    /// clicked square here before anything else.
    /// </summary>
    private List<PossibleMove> allowedMoves { set; get; }
    /// <summary>
    /// Moves of the side to move after which the tested king is not attacked. GenerateLegalMoves
    /// rebuilds it, and IsLegalMove and UpdateGameState read it.
    /// </summary>
    private List<ChessmanMove> legalMovesList;

    /// <summary>
    /// Recorded by SpawnChessman when a King is spawned. The check tests read their CurrentX and
    /// CurrentY, so both must be set before GenerateLegalMoves runs.
    /// </summary>
    public King whiteKing = null;
    public King blackKing = null;

    /// <summary>
    /// BoardStatus is a struct, so the getter hands out a copy. Code in this class changes the
    /// private field status directly.
    /// </summary>
    public BoardStatus Status
    {
        get { return status; }
        internal set { status = value; }
    }

    /// <summary>
    /// Two-element [x, y] square a pawn may move to for an en passant capture, with {-1, -1}
    /// meaning none. MoveChessman sets it after a two-row pawn move and clears it on every other
    /// legal move.
    /// </summary>
    public int[] EnPassantMove { set; get; }

    //Tile size
    private const float TILE_SIZE = 1.0f;
    /// <summary>
    /// Each square is TILE_SIZE wide. TILE_OFFSET moves from a square's corner to its center in
    /// GetTileCenter.
    /// </summary>
    private const float TILE_OFFSET = 0.5f;

    /// <summary>
    /// Square under the mouse from UpdateSelection, or -1 on both when the ray misses the board.
    /// Update ignores clicks while either is negative.
    /// </summary>
    public int selectionX = -1;
    public int selectionY = -1;

    //Chessman Prefabs
    public List<GameObject> chessmanPrefabs;
    /// <summary>
    /// GameObjects of the pieces now in play. killChessman removes entries, ReviveChessmanIfDead
    /// adds them back, and EndGame destroys everything listed here.
    /// </summary>
    public List<GameObject> activeChessman;

    //For Multiplayer
    private bool areWeWaitingForPromotion = false;
    /// <summary>
    /// waitforPromoX, waitforPromoY and waitforPromoPawn hold an opponent's pawn move to row 7 or 0
    /// until PromotePawn receives the choice over the network. areWeWaitingForPromotion marks that
    /// such a move is held.
    /// </summary>
    private int waitforPromoX = -1;
    private int waitforPromoY = -1;
    private Chessman waitforPromoPawn;

    [Header("Promotion Ui")]
    public List<Sprite> chessmanSprites;

    /// <summary>
    /// Panel with the four choice buttons. ShowPromotionUI opens it, and PromotePawn closes it
    /// after applying the choice.
    /// </summary>
    public GameObject promotionUIParent;
    public Button bishop_Btn;
    public Button kight_Btn;
    public Button queen_Btn;
    public Button rook_Btn;

    [Header("History List UI")]
    public Button historyBtn;
    /// <summary>
    /// Containers for the history buttons: white moves go under whiteSideMoveHistory, and black
    /// moves under blackSideMoveHistory.
    /// </summary>
    public GameObject whiteSideMoveHistory;
    public GameObject blackSideMoveHistory;
    /// <summary>
    /// Text color of the history button for the position being viewed. Other buttons are reset to
    /// white.
    /// </summary>
    public Color selectedBtnColor;
    /// <summary>
    /// Count of white moves, used for the "1.", "2." labels. Update also reads it to tell whether
    /// any move has been recorded.
    /// </summary>
    private int movementNbr = 0;

    [Header("Board Events")]
    public UnityEvent GameStartEvent;
    /// <summary>
    /// Raised by OnTurnEnd after each move and each GoTo step, but not after Next or Previous.
    /// </summary>
    public UnityEvent turnEndEvent;
    /// <summary>
    /// Raised with the start and target squares of a move made by the local player whose turn it is
    /// in multiplayer.
    /// </summary>
    public MovementEvent chessmanMovementEvent;

    /// <summary>
    /// Used as the starting capacity of legalMovesList, so the list rarely grows while it is
    /// rebuilt.
    /// </summary>
    public const int MaxPossibleMoves = 150;

    //Debug Ui
    public Text TurnIsForWho_txt;
    public Text GameState_txt;
    public Text IsKingHasSafeMovement_txt;
    public Text WeCanEliminateTheThreat_txt;
    public Text PathCanBeBocked_txt;
    public Text NbrOfLegalMoves_txt;
    /// <summary>
    /// When false, UpdateGameUi hides all the debug texts above.
    /// </summary>
    public bool showDebug;

    /// <summary>
    /// Turn, castling rights, en passant target and the move counters, kept together as one value.
    /// Each ChessmanMove is built with the current status, and UpdateGameState reads Ply from it.
    /// </summary>
    [Serializable]
    public struct BoardStatus
    {
        #region Getters cum setters
        public bool WhiteTurn { get { return whiteTurn; } set { whiteTurn = value; } }
        /// <summary>
        /// Has no field of its own: it reads and writes the negation of whiteTurn, so setting
        /// BlackTurn to true is the same as setting WhiteTurn to false.
        /// </summary>
        public bool BlackTurn { get { return !whiteTurn; } set { whiteTurn = !value; } }

        public bool WhiteCouldCastleShort { get { return whiteCouldCastleShort; } set { whiteCouldCastleShort = value; } }
        public bool WhiteCouldCastleLong { get { return whiteCouldCastleLong; } set { whiteCouldCastleLong = value; } }
        public bool BlackCouldCastleShort { get { return blackCouldCastleShort; } set { blackCouldCastleShort = value; } }
        public bool BlackCouldCastleLong { get { return blackCouldCastleLong; } set { blackCouldCastleLong = value; } }

        /// <summary>
        /// Nullable, so null means there is no en passant target.
        /// </summary>
        public int? EnPassantTarget { get { return enPassantTarget; } set { enPassantTarget = value; } }

        /// <summary>
        /// UpdateGameState reports Draw50Move once Ply reaches 100.
        /// </summary>
        public int Ply { get { return ply; } set { ply = value; } }
        public int Moves { get { return moves; } set { moves = value; } }
        #endregion

        private bool whiteTurn;
        private bool whiteCouldCastleShort, whiteCouldCastleLong;
        private bool blackCouldCastleShort, blackCouldCastleLong;
        private int? enPassantTarget;
        private int ply, moves;
    }

    private BoardStatus status;

    /// <summary>
    /// Awake runs before any Start, so other components can use Instance from their own Start.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        // InitGame must run first because SpawnChessman writes into the Chessmans array and
        // activeChessman list that it creates. Spawning must come before GenerateLegalMoves, whose
        // check tests need the recorded kings.
        InitGame();

        SpawnAllChessMan();
        GenerateLegalMoves();

        // A game counts as multiplayer only when a MultiplayerGameManager instance exists when
        // Start runs.
        if (MultiplayerGameManager.Instance == null)
        {
            this.isMultiplayerGame = false;
        }
        else
        {
            this.isMultiplayerGame = true;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Input is ignored only in Checkmate and Stalemate. The draw states still let clicks
        // through.
        if (this.gameState != GameState.State.Checkmate && this.gameState != GameState.State.Stalemate)
        {
            // The square under the mouse is refreshed every frame, before the click test reads it.
            UpdateSelection();

            if (isMultiplayerGame)
            {
                // Once NetworkManager reports the game as over, no click is handled at all.
                if (NetworkManager.Instance.gameOver) return;
                //Move left click
                if (Input.GetButtonDown("Fire1"))
                {
                    if (selectionX >= 0 && selectionY >= 0)
                    {
                        // While an earlier history position is shown, the first click on the board
                        // only returns to the live position and drops the selection. movementNbr >
                        // 0 means at least one white move has been recorded.
                        if(!IsLast && movementNbr>0)
                        {
                            BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
                            BoardHighlight.Instance.HideHighLights();
                            selectedChessman = null;
                            GoToLast();
                            return;
                        }

                        // A spectator's click is answered with a localized notice and goes no
                        // further.
                        if (MultiplayerGameManager.Instance.isLocalPlayerSpectator)
                        {
                            NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("InGame_SpectatorCantPlay"));
                            return;
                        }

                        // A click when status names the other colour's turn is refused, so a
                        // player can only select or move on their own turn.
                        if (status.WhiteTurn != MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite)
                        {
                            NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("InGame_NotYourTurn"));
                            return;
                        }
                    }
                }
            }

            //for the others
            if (Input.GetButtonDown("Fire1")) //Click
            {
                // Clicks off the board do nothing. Otherwise the first click selects a piece and
                // the next one tries to move it. A second click on a square outside allowedMoves
                // drops the selection without moving.
                if (selectionX >= 0 && selectionY >= 0)
                {
                    if (selectedChessman == null)
                    {
                        //Select the chessman
                        SelectChessman(selectionX, selectionY);
                    }
                    else
                    {
                        //Move the chessman
                        MoveChessman(selectionX, selectionY);
                    }
                }
            }
        }
    }

    #region InitGame
    /// <summary>
    /// Creates the board array and the lists fresh, sets the history position to 0 and gameState to
    /// Normal. Start calls it before any piece exists.
    /// </summary>
    private void InitGame()
    {
        BoardStatus status = new BoardStatus();

        // Capacity only; GenerateLegalMoves clears and refills this list each turn.
        legalMovesList = new List<ChessmanMove>(MaxPossibleMoves);
        moveHistoryList = new List<ChessmanMove>();
        activeChessman = new List<GameObject>();
        Chessmans = new Chessman[8, 8];
        EnPassantMove = new[] { -1, -1 };

        gameState = GameState.State.Normal;
        // Zero with an empty history makes both IsFirst and IsLast true.
        currentPositionInMoveHistoryList = 0;

        status.WhiteTurn = true;
        status.BlackCouldCastleShort = status.BlackCouldCastleLong =
            status.WhiteCouldCastleShort = status.WhiteCouldCastleLong = true;
        status.EnPassantTarget = null;
        status.Ply = 0;
        status.Moves = 1;
    }

    #endregion

    #region Spawning

    /// <summary>
    /// Instantiates chessmanPrefabs[index] at the center of square (x, y), parents it to chessBoard
    /// and appends the coordinates to its name. It then registers its Chessman in Chessmans and
    /// activeChessman. Anything already stored at (x, y) in the array is overwritten.
    /// </summary>
    public void SpawnChessman(int index, int x, int y)
    {
        GameObject go = Instantiate(chessmanPrefabs[index], GetTileCenter(x, y), Quaternion.identity);
        go.transform.SetParent(chessBoard.transform);
        go.name = go.name + " " + x + "," + y;
        // The array holds the component, not the GameObject. SetPosition gives the piece its
        // square so CurrentX and CurrentY match the array index.
        Chessmans[x, y] = go.GetComponent<Chessman>();
        Chessmans[x, y].SetPosition(x, y);
        activeChessman.Add(go);

        // Exact type test. A King of each color is kept in whiteKing or blackKing, and a later
        // King of the same color replaces the earlier reference.
        if(Chessmans[x,y].GetType()==typeof(King))
        {
            if (Chessmans[x, y].isWhite)
            {
                whiteKing = (King)Chessmans[x, y];
            }
            else
            {
                blackKing = (King)Chessmans[x, y];
            }
        }
    }

    private void SpawnAllChessMan()
    {
        //WhiteTeam
        SpawnChessman(0, 4, 0);
        // Prefab indices 0 to 4 fill row 0 in mirrored columns (index 2 at columns 0 and 7, 3 at 2
        // and 5, 4 at 1 and 6), and index 5 fills row 1. Indices 6 to 10 mirror them on row 7, and
        // 11 fills row 6.
        SpawnChessman(1, 3, 0);
        SpawnChessman(2, 0, 0);
        SpawnChessman(2, 7, 0);
        SpawnChessman(3, 2, 0);
        SpawnChessman(3, 5, 0);
        SpawnChessman(4, 1, 0);
        SpawnChessman(4, 6, 0);

        for (int i = 0; i < 8; i++)
            SpawnChessman(5, i, 1);

        //BlackTeam
        SpawnChessman(6, 4, 7);
        SpawnChessman(7, 3, 7);
        SpawnChessman(8, 0, 7);
        SpawnChessman(8, 7, 7);
        SpawnChessman(9, 2, 7);
        SpawnChessman(9, 5, 7);
        SpawnChessman(10, 1, 7);
        SpawnChessman(10, 6, 7);

        for (int i = 0; i < 8; i++)
            SpawnChessman(11, i, 6);


        // Sets the status field to its starting values: white to move, all four castling rights,
        // no en passant target, Ply 0 and Moves 1. EndGame relies on this when it spawns a fresh
        // set.
        status.WhiteTurn = true;
        status.BlackCouldCastleShort = status.BlackCouldCastleLong =
            status.WhiteCouldCastleShort = status.WhiteCouldCastleLong = true;
        status.EnPassantTarget = null;
        status.Ply = 0;
        status.Moves = 1;
    }

    void TestSpwan()
    {
        //WhiteTeam
        SpawnChessman(0, 4, 0);
        SpawnChessman(1, 3, 0);
        SpawnChessman(1, 6, 0);
        SpawnChessman(1, 1, 0);

        //BlackTeam
        SpawnChessman(6, 4, 7);
        SpawnChessman(7, 3, 7);
        SpawnChessman(7, 6, 7);



        status.WhiteTurn = true;
    }
    #endregion

    #region Checking
    /// <summary>
    /// Same test with no square exempted; an x of -1 in the third argument means no exception.
    /// </summary>
    public bool IsPathClear(Vector2 from, Vector2 to)
    {
        return IsPathClear(from, to, new Vector2(-1, -1));
    }

    /// <summary>
    /// Tests only the squares strictly between from and to, so pieces on either end do not count. A
    /// piece at exceptionPiecePosition is treated as absent. If from equals to, no branch runs and
    /// the result is true.
    /// </summary>
    public bool IsPathClear(Vector2 from, Vector2 to, Vector2 exceptionPiecePosition)
    {
        if (from.x == to.x && from.y != to.y)
        {
                // Same column: step along y toward the target. From (3,1) to (3,5), the squares
                // (3,2), (3,3) and (3,4) are tested.
                int yDirection = (int)Mathf.Sign(to.y - from.y);
                for (int y = (int)from.y + yDirection; y != to.y; y += yDirection)
                {
                    // An occupied square blocks unless an exception is given and this is that
                    // square. With the exception at (3,3), a piece there is skipped, but one at
                    // (3,2) still returns false.
                    if (Chessmans[(int)from.x, y] != null && exceptionPiecePosition.x == -1)
                        return false;
                    else if(Chessmans[(int)from.x, y] != null && exceptionPiecePosition.x != -1)
                        if ((int)from.x != (int)exceptionPiecePosition.x || y != (int)exceptionPiecePosition.y)
                            return false;
                }
        }
        else if (from.x != to.x && from.y == to.y)
        {
                // Same row: step along x the same way, with the same exception rule.
                int xDirection = (int)Mathf.Sign(to.x - from.x);
                for (int x = (int)from.x + xDirection; x != to.x; x += xDirection)
                {
                    if (Chessmans[x, (int)from.y] != null && exceptionPiecePosition.x == -1)
                        return false;
                    else if (Chessmans[x, (int)from.y] != null && exceptionPiecePosition.x != -1)
                        if (x != (int)exceptionPiecePosition.x || (int)from.y != (int)exceptionPiecePosition.y)
                            return false;
                }
        }
        else if(from.x != to.x && from.y != to.y)
        {
            // Both coordinates differ: walk diagonally. From (0,0) to (3,3), the squares (1,1) and
            // (2,2) are tested.
            int xDirection = (int)Mathf.Sign(to.x - from.x);
            int yDirection = (int)Mathf.Sign(to.y - from.y);
            // The loop ends when either coordinate reaches the target. CheckIfAllowedMoveIsSafe
            // and IsKingHasSafeMovement check equal x and y distances before making a diagonal
            // call.
            for (int x = (int)from.x + xDirection, y = (int)from.y + yDirection; x != to.x && y != to.y; x += xDirection, y += yDirection)
            {
                if (Chessmans[x, y] != null && exceptionPiecePosition.x == -1)
                    return false;
                else if (Chessmans[x, y] != null && exceptionPiecePosition.x != -1)
                    if (x != (int)exceptionPiecePosition.x || y != (int)exceptionPiecePosition.y)
                        return false;
            }
        }

        // No blocking piece was found on the walked squares.
        return true;
    }

    /// <summary>
    /// Asks every white piece's Attacks whether it reaches (x, y) and stops at the first yes. With
    /// no white piece on the board the answer is false.
    /// </summary>
    public bool IsAttackedByWhite(int x, int y)
    {
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 8; j++)
            {
                if (Chessmans[i, j] != null && Chessmans[i, j].isWhite && Chessmans[i, j].Attacks(this, new Vector2(x, y)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Mirror of IsAttackedByWhite for black pieces.
    /// </summary>
    public bool IsAttackedByBlack(int x, int y)
    {
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 8; j++)
            {
                if (Chessmans[i, j] != null && !Chessmans[i, j].isWhite && Chessmans[i, j].Attacks(this, new Vector2(x, y)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Both king tests need their king reference set by SpawnChessman; they read the king's current
    /// square.
    /// </summary>
    public bool WhiteKingInCheck()
    {
        return IsAttackedByBlack(whiteKing.CurrentX, whiteKing.CurrentY);
    }

    public bool BlackKingInCheck()
    {
        return IsAttackedByWhite(blackKing.CurrentX, blackKing.CurrentY);
    }

    /// <summary>
    /// True when x and y have the same parity: (0,0) and (1,1) give true, (1,0) and (0,1) false.
    /// IsDrawInsufficientMaterial compares two bishops with it.
    /// </summary>
    public bool IsWhiteSquare(Vector2 position)
    {
        if(position.y%2 == 0)
        {
            if(position.x%2 == 0)
            {
                return true;
            }
        }
        else
        {
            if (position.x % 2 == 1)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Generate visual board
    private void DrawChessBoard()
    {
        Vector3 widthLine = Vector3.right * 8;
        Vector3 heightLine = Vector3.forward * 8;
        
        
        for (int i = 0; i <= 8; i++)
        {
            Vector3 start = Vector3.forward * i;
            Debug.DrawLine(start, start + widthLine);
            start = Vector3.right * i;
            Debug.DrawLine(start, start + heightLine);
            if (selectionX >= 0 && selectionY >= 0)
            {
                Debug.DrawLine(
                Vector3.forward * selectionY + Vector3.right * selectionX,
                Vector3.forward * (selectionY + 1) + Vector3.right * (selectionX + 1));

                Debug.DrawLine(
                    Vector3.forward * (selectionY + 1) + Vector3.right * selectionX,
                    Vector3.forward * selectionY + Vector3.right * (selectionX + 1));
            }
        }
        
    }
    #endregion

    #region Selection && Move
    /// <summary>
    /// Clears any previous selection and its highlights and returns to the live position. It then
    /// selects the piece on (x, y) only if that square holds a piece of the side to move with at
    /// least one possible move. On success it marks which targets look unsafe and highlights the
    /// piece and its targets.
    /// </summary>
    public void SelectChessman(int x, int y)
    {
        //Deselecte the actual highlight
        BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
        BoardHighlight.Instance.HideHighLights();
        selectedChessman = null;

        // Selection always works on the live position, so a viewed history position is replayed to
        // the end first.
        if(!IsLast) GoToLast();

        #region Exceptions

        if (Chessmans[x, y] == null)
        {
            Debug.Log("<Color=red>No Piece to select</Color>");
            return;
        }

        // The piece's colour must match status.WhiteTurn; otherwise the method returns with
        // nothing selected.
        if (Chessmans[x, y].isWhite != status.WhiteTurn)
        {
            Debug.Log("<Color=red>Not your turn</Color>");
            return;
        }

        #endregion

        #region Exception, check if it have any possible move then show it

        bool hasAtLeastOneMove = false;

        // allowedMoves is replaced even when the piece has no moves. In that case the method
        // returns below with selectedChessman still null.
        allowedMoves = Chessmans[x, y].PossibleMoves(this);

        if(allowedMoves.Count > 0)
            hasAtLeastOneMove = true;

        if (!hasAtLeastOneMove)
            return;

        #endregion

        // Must be set before CheckIfAllowedMoveIsSafe, which reads this piece's square as the
        // exception square for its path tests.
        selectedChessman = Chessmans[x,y];

        // Sets the isSafe flags on the allowedMoves entries that HighLightAllowedMoves then
        // receives.
        CheckIfAllowedMoveIsSafe();

        BoardHighlight.Instance.TurnOnSelectedChessManHighlight(x,y);
        BoardHighlight.Instance.HighLightAllowedMoves(allowedMoves);

    }

    /// <summary>
    /// Tries to move the selected piece to (x, y). The square must be in allowedMoves and pass
    /// IsLegalMove. It then handles captures, en passant, promotion and the multiplayer event,
    /// writes the history button, calls Make, appends the entry and ends the turn. Highlights are
    /// cleared and the selection dropped at the end unless an earlier return skips that.
    /// </summary>
    public void MoveChessman(int x,int y)
    {
        // Moves are made on the live position, so a viewed history position is replayed to the end
        // first.
        if (!IsLast)
        {
            GoToLast();
        }

        // Reset on each call so a capture from an earlier move does not carry into this entry.
        lastCapturedChessman = null;

        // Sentinel with x = -1: if no allowed move matches the click, it stays and the block below
        // is skipped.
        PossibleMove possibleMove = new PossibleMove(new Vector2(-1,-1));

        for (int i = 0; i < allowedMoves.Count; i++)
        {
            if(allowedMoves[i].position.x == x && allowedMoves[i].position.y == y)
            {
                possibleMove = allowedMoves[i];
                break;
            }
        }

        if(possibleMove.position.x != -1)
        {
            Chessman ch = Chessmans[x, y];

            // A target holding a piece of the other side is the capture. If that piece is a King,
            // EndGame runs and the method returns at once.
            if (ch != null && ch.isWhite != status.WhiteTurn)
            {
                //capture a piece

                if (ch.GetType() == typeof(King))
                {
                    //End the game
                    EndGame();
                    return;
                }

                lastCapturedChessman = ch;
            }

            // The pawn taken en passant stands on the target's column, one row behind it from the
            // mover's side. With white to move and EnPassantMove at (4,5), it is the piece at
            // (4,4).
            if (x == EnPassantMove[0] && y == EnPassantMove[1] && selectedChessman.GetType() == typeof(Pawn))
            {
                //capture using en Passant
                if (status.WhiteTurn)
                {
                    ch = Chessmans[x, y - 1];
                }
                else
                {
                    ch = Chessmans[x, y + 1];
                }

                lastCapturedChessman = ch;
            }

            // An illegal move returns here, before the en passant and promotion steps below change
            // anything, and the selection is left as it is.
            if (!IsLegalMove(x, y)) return;

            // Any legal move clears the last en passant target, and only the two-row pawn move
            // below sets a new one. The chance therefore lasts one turn.
            EnPassantMove[0] = -1;
            EnPassantMove[1] = -1;

            // Pawn moves: promotion handling first, then the new en passant target.
            if (selectedChessman.GetType() == typeof(Pawn))
            {
                // In multiplayer, the panel is offered only to the player whose turn it is and who
                // is not a spectator. ShowPromotionUI opens it only when y is 7 or 0.
                if (isMultiplayerGame)
                {
                    if (this.status.WhiteTurn == MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite && !MultiplayerGameManager.Instance.isLocalPlayerSpectator)
                    {
                        ShowPromotionUI(selectedChessman, x, y);
                        Debug.Log("<color='red'>wtf</color>");
                    }
                    else if (this.status.WhiteTurn != MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite && !MultiplayerGameManager.Instance.isLocalPlayerSpectator && !areWeWaitingForPromotion)
                    {
                        // On the other, non-spectator client, an opponent pawn reaching row 7 or 0
                        // is held in the waitfor fields, and the method returns before history,
                        // Make and the turn end. PromotePawn later calls MoveChessman again while
                        // areWeWaitingForPromotion is still true, which skips this branch and lets
                        // the move complete.
                        if (y == 7 || y == 0)
                        {
                            waitforPromoX = x;
                            waitforPromoY = y;
                            waitforPromoPawn = selectedChessman;
                            areWeWaitingForPromotion = true;
                            Debug.Log("<color='red'>We are waiting for Promotion</color>");
                            return;
                        }
                    }
                }
                else
                {
                    // In single player, the panel is offered for every pawn move; it stays closed
                    // unless y is 7 or 0.
                    ShowPromotionUI(selectedChessman, x, y);
                }

                // These tests run before Make, while CurrentY is still the starting row. Row 1 to
                // row 3 makes (x, 2) the en passant target, and row 6 to row 4 makes (x, 5).
                if (selectedChessman.CurrentY == 1 && y == 3)
                {
                    EnPassantMove[0] = x;
                    EnPassantMove[1] = y - 1;
                }
                else if (selectedChessman.CurrentY == 6 && y == 4)
                {
                    EnPassantMove[0] = x;
                    EnPassantMove[1] = y + 1;
                }
            }

            // The movement event is raised only by the player to move, not a spectator, and only
            // once isSynced is true. It carries the piece's start square, read before Make, and
            // the target.
            if (isMultiplayerGame)
            {
                if (status.WhiteTurn == MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite && !MultiplayerGameManager.Instance.isLocalPlayerSpectator && MultiplayerGameManager.Instance.isSynced)
                {
                    this.chessmanMovementEvent.Invoke(new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY), new Vector2(x, y));
                }
            }

            ChessmanMove chessmanMove;
            
            // Castling moves get a composite entry from GenerateCastlingMove. Every other move
            // records the piece, status, start square, target and captured piece.
            if (possibleMove.isCastleMove)
            {
                chessmanMove = GenerateCastlingMove(possibleMove, selectedChessman);
            }
            else
            {
                chessmanMove = new ChessmanMove(selectedChessman, status, new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY), new Vector2(x, y), lastCapturedChessman);
            }
            
            // The history button is written before Make, so the from square is still the piece's
            // current square. status still names the moving side, which decides the white or black
            // column.
            AddToMoveToHistoryList(selectedChessman, new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY), new Vector2(x, y),lastCapturedChessman != null);

            if (MultiplayerGameSceneReference.Instance!=null && !MultiplayerGameSceneReference.Instance.audioSource.isPlaying)
            {
                MultiplayerGameSceneReference.Instance.audioSource.clip = MultiplayerGameSceneReference.Instance.pieceMovement;
                MultiplayerGameSceneReference.Instance.audioSource.Play(); 
            }

            // Make runs before the entry is appended and the position advanced, which keeps the
            // position equal to Count at the live end.
            chessmanMove.Make(this);

            moveHistoryList.Add(chessmanMove);
            currentPositionInMoveHistoryList++;

            // The live-end condition that GenerateLegalMoves needs holds here. It rebuilds
            // legalMovesList for the side status now names, and OnTurnEnd derives gameState from
            // that list.
            GenerateLegalMoves();
            OnTurnEnd();
        }


        // Reached by every call that does not return earlier, including clicks on squares outside
        // allowedMoves.
        BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
        BoardHighlight.Instance.HideHighLights();

        // The last move's squares are outlined unless that entry's chessman is a King.
        if (moveHistoryList.Count > 0 && !(moveHistoryList[moveHistoryList.Count-1].chessman is King))
        {
            BoardHighlight.Instance.HighLightFromToPos(moveHistoryList[moveHistoryList.Count - 1].fromPosition, moveHistoryList[moveHistoryList.Count - 1].toPosition);
        }

        // Dropping the selection here means the next click on the board selects again instead of
        // moving.
        selectedChessman = null;
    }

    /// <summary>
    /// Builds a castling entry from two parts. The first is a move of the piece on
    /// possibleMove.position to rookNewPosition with no capture. That move is wrapped in a
    /// CastlingMove that takes the king to kingNewPosition. Both MoveChessman and the trial moves
    /// in GenerateLegalMoves use it.
    /// </summary>
    private ChessmanMove GenerateCastlingMove(PossibleMove possibleMove,Chessman king)
    {
        ChessmanMove castlingMove;

        var rookMove = new ChessmanMove(Chessmans[(int)possibleMove.position.x, (int)possibleMove.position.y], status,
            possibleMove.position,
            possibleMove.rookNewPosition, null);

                castlingMove = new CastlingMove(king, status, new Vector2(king.CurrentX, king.CurrentY),
                    possibleMove.kingNewPosition, rookMove);

        // The side comes from status.WhiteTurn and the direction from isLongCastle. The four
        // branches cover every pairing, and each marks the matching castling right as unavailable
        // on the move.
        if (status.WhiteTurn && possibleMove.isLongCastle) castlingMove.MakeWhiteLongCastlingUnavail();
        else if (status.WhiteTurn && !possibleMove.isLongCastle) castlingMove.MakeWhiteShortCastlingUnavail();
        else if (!status.WhiteTurn && possibleMove.isLongCastle) castlingMove.MakeBlackLongCastlingUnavail();
        else if (!status.WhiteTurn && !possibleMove.isLongCastle) castlingMove.MakeBlackShortCastlingUnavail();

        return castlingMove;
    }

    /// <summary>
    /// Resets the previously marked history text to white and marks the newest one in
    /// selectedBtnColor. lastAddedHistoryBtnText must already be set; AddToMoveToHistoryList sets
    /// it before its first call.
    /// </summary>
    private void HighlightMovesHistory()
    {
        if (lastSelectedHistoryBtnText != null)
        {
            lastSelectedHistoryBtnText.color = Color.white;
        }

        lastSelectedHistoryBtnText = lastAddedHistoryBtnText;
        lastSelectedHistoryBtnText.color = selectedBtnColor;
    }

    /// <summary>
    /// Text shown in selectedBtnColor; null until the first move.
    /// </summary>
    private Text lastSelectedHistoryBtnText;
    /// <summary>
    /// Text of the newest history button, which gets a "+" appended when the next move is recorded
    /// and the side to move is in check.
    /// </summary>
    private Text lastAddedHistoryBtnText;

    /// <summary>
    /// Creates one active copy of historyBtn per move, with its label and a click handler that
    /// jumps the board to the position right after this move. The button goes under the white or
    /// black column according to status.
    /// </summary>
    private void AddToMoveToHistoryList(Chessman chessman, Vector2 fromPos, Vector2 toPos, bool isCapturedAPiece)
    {
        // We need to instantiate a new button every move
        var btnObj = Instantiate(this.historyBtn.gameObject);
        btnObj.SetActive(true);
        string captureLetter = "-";
        if (isCapturedAPiece) captureLetter = "X";

        // The "+" is decided before this move's Make, because MoveChessman calls this method
        // first. IsCheck therefore looks at the position the previous move produced.
        if (lastAddedHistoryBtnText != null)
        {
            lastAddedHistoryBtnText.text = lastAddedHistoryBtnText.text + (IsCheck() ? "+" : String.Empty);
        }

        var txt = btnObj.transform.GetChild(0).GetComponent<Text>();
        // Columns become letters through convertXToChessLetter(x + 1), and rows are written as y +
        // 1. A Knight from (6,0) to (5,2) with no capture reads kng1-f3. A Pawn from (4,1) to
        // (4,3) reads e2-e4, since types not listed in convertChessmanToLetter get no letter.
        txt.text = convertChessmanToLetter(chessman) + convertXToChessLetter((int)fromPos.x+1) + ((int)fromPos.y+1) + captureLetter + convertXToChessLetter((int)toPos.x+1) + ((int)toPos.y+1);

        lastAddedHistoryBtnText = txt;
        HighlightMovesHistory();

        // Taken before Make advances the position, so it equals the number of entries applied once
        // this move is made. The first move gets 1, and its button calls GoToSelected(1).
        int historyListIndex = currentPositionInMoveHistoryList + 1;

        var button = btnObj.GetComponent<Button>();
        // The handler drops the live selection and outlines this move's squares unless a King
        // moved. It then marks this button's text and moves the board with GoToSelected.
        button.onClick.AddListener(() => {
            BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
            BoardHighlight.Instance.HideHighLights();
            selectedChessman = null;
            if (!(chessman is King))
            {
                BoardHighlight.Instance.HighLightFromToPos(fromPos, toPos);
            }
         
            if (lastSelectedHistoryBtnText != null)
            {
                lastSelectedHistoryBtnText.color = Color.white;
            }

            lastSelectedHistoryBtnText = txt;
            lastSelectedHistoryBtnText.color = selectedBtnColor;

            GoToSelected(historyListIndex);
        });

        // Only white moves advance movementNbr and show the number label, so a white move and the
        // black reply share one number, such as 1.
        if (status.WhiteTurn)
        {
            movementNbr++;
            btnObj.transform.SetParent(this.whiteSideMoveHistory.transform, false);
            var movementNbrText = btnObj.transform.GetChild(1).GetComponent<Text>();
            movementNbrText.text = movementNbr + ".";
            movementNbrText.gameObject.SetActive(true);
        }
        else
            btnObj.transform.SetParent(this.blackSideMoveHistory.transform, false);
    }

    #region Replay Movement
    /// <summary>
    /// Steps forward one entry and refreshes the state without raising turnEndEvent. A pawn move
    /// followed by its promotion entry is applied as one step.
    /// </summary>
    public void Next()
    {
        Debug.Log(currentPositionInMoveHistoryList + "   =?  " + moveHistoryList.Count);
        if (!IsLast)
        {
            var move = moveHistoryList[currentPositionInMoveHistoryList];

            // Example: with entries [m0, pawn, promo] and position 1, the entry after the current
            // one is a PromotionMove. The pawn move and the promotion are both made, and the
            // position ends at 3.
            if (currentPositionInMoveHistoryList + 1 < moveHistoryList.Count)
            {
                var nextMove = moveHistoryList[currentPositionInMoveHistoryList + 1];
                if (nextMove != null && nextMove is PromotionMove)
                {
                    move.Make(this);
                    currentPositionInMoveHistoryList++;

                    // show promotion type only if has been made
                    move = moveHistoryList[currentPositionInMoveHistoryList];
                }
            }

            move.Make(this);
            currentPositionInMoveHistoryList++;

            BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
            BoardHighlight.Instance.HideHighLights();
            selectedChessman = null;

            // Passing true keeps turnEndEvent from firing while history is browsed.
            OnTurnEnd(true);
        }
    }

    /// <summary>
    /// Steps back one entry. When that entry is a promotion, the pawn move before it is taken back
    /// too.
    /// </summary>
    public void Previous()
    {
        if (!IsFirst)
        {
            var move = moveHistoryList[currentPositionInMoveHistoryList - 1];

            // Example: with [m0, pawn, promo] and position 3, the promotion is taken back to 2,
            // and then entry 1 is taken back to 1.
            if (move is PromotionMove)
            {
                //skip promotion type selection
                move.TakeBack(this);
                currentPositionInMoveHistoryList--;
                move = moveHistoryList[currentPositionInMoveHistoryList - 1];
            }

            move.TakeBack(this);
            currentPositionInMoveHistoryList--;

            BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
            BoardHighlight.Instance.HideHighLights();
            selectedChessman = null;

            OnTurnEnd(true);
        }
    }

    /// <summary>
    /// Calls Make on each remaining entry in order. OnTurnEnd(false) fires turnEndEvent for every
    /// replayed entry, and HighlightMovesHistory marks the newest button again.
    /// </summary>
    public void GoToLast()
    {
        while (!IsLast)
        {
            var move = moveHistoryList[currentPositionInMoveHistoryList];
            move.Make(this);
            currentPositionInMoveHistoryList++;

            OnTurnEnd(false);
            HighlightMovesHistory();
        }
    }

    /// <summary>
    /// Calls TakeBack from the newest applied entry down to the first, refreshing the state and
    /// raising turnEndEvent after each.
    /// </summary>
    public void GoToFirst()
    {
        while (!IsFirst)
        {
            var move = moveHistoryList[currentPositionInMoveHistoryList-1];
            move.TakeBack(this);
            currentPositionInMoveHistoryList--;

            OnTurnEnd(false);
        }
    }

    /// <summary>
    /// Walks back or forward until exactly `selected` moves are applied. Values outside 0..Count
    /// would index past the list. A pawn move's entry also applies the promotion that follows it.
    /// </summary>
    public void GoToSelected(int selected)
    {
        // Example: with [m0, pawn, promo], selected 2 points at a PromotionMove and becomes 3.
        if (selected < moveHistoryList.Count && moveHistoryList[selected] is PromotionMove) selected++;

        // At most one of the two loops runs: this one takes entries back down to selected, the
        // next makes them up to it.
        while (currentPositionInMoveHistoryList > selected)
        {
            var move = moveHistoryList[currentPositionInMoveHistoryList-1];
            move.TakeBack(this);
            currentPositionInMoveHistoryList--;

            OnTurnEnd(false);
        }

        while (currentPositionInMoveHistoryList < selected)
        {
            var move = moveHistoryList[currentPositionInMoveHistoryList];
            move.Make(this);
            currentPositionInMoveHistoryList++;

            OnTurnEnd(false);
        }
    }

    #endregion

    #endregion

    #region Checking if it's the best movement

    /// <summary>
    /// Whether the king of the side named by Status is attacked now.
    /// </summary>
    bool IsCheck()
    {
        return (Status.WhiteTurn ? WhiteKingInCheck() : BlackKingInCheck());
    }

    /// <summary>
    /// Returns true only for material that cannot give mate: kings alone, kings and one bishop or
    /// one knight on one side, or kings and one bishop each with both bishops on same-parity
    /// squares. Any other piece type, or a second knight or bishop of one colour, returns false
    /// during the scan.
    /// </summary>
    bool IsDrawInsufficientMaterial()
    {
        bool whiteKnight = false, whiteBishop = false, blackKnight = false, blackBishop = false, whiteBishopOnWhiteSquare = false, blackBishopOnWhiteSquare = false;

        for (var i = 0; i < 8; i++)
        {
            for (var j = 0; j < 8; j++)
            {
                if (Chessmans[i, j] != null)
                {
                    // Types are compared exactly. A second knight or bishop of the same colour
                    // ends the scan with false.
                    if (Chessmans[i, j].GetType() == typeof(Knight) && Chessmans[i, j].isWhite)
                    {
                        if (whiteKnight)
                        {
                            return false;
                        }

                        whiteKnight = true;
                    }
                    else if (Chessmans[i, j].GetType() == typeof(Bishop) && Chessmans[i, j].isWhite)
                    {
                        if (whiteBishop)
                        {
                            return false;
                        }

                        whiteBishop = true;
                        // The bishop's square parity is kept for the two-bishop test below.
                        whiteBishopOnWhiteSquare = IsWhiteSquare(new Vector2(i, j));
                    }
                    else if (Chessmans[i, j].GetType() == typeof(Knight) && !Chessmans[i, j].isWhite)
                    {
                        if (blackKnight)
                        {
                            return false;
                        }

                        blackKnight = true;
                    }
                    else if (Chessmans[i, j].GetType() == typeof(Bishop) && !Chessmans[i, j].isWhite)
                    {
                        if (blackBishop)
                        {
                            return false;
                        }

                        blackBishop = true;
                        blackBishopOnWhiteSquare = IsWhiteSquare(new Vector2(i, j));
                    }
                    else if(Chessmans[i,j].GetType() == typeof(King))
                    {
                        //Skip the kings
                    }
                    else
                    {
                        // Any pawn, rook or queen is enough material, so the scan stops here.
                        return false;
                    }
                }
            }
        }

        // Only kings remain.
        if (!whiteBishop && !blackBishop && !whiteKnight && !blackKnight)
        {
            return true;
        }

        // A single bishop on one side and nothing else besides the kings.
        if ((blackBishop && !blackKnight && !whiteBishop && !whiteKnight) || (whiteBishop && !blackBishop && !blackKnight && !whiteKnight))
        {
            return true;
        }

        // A single knight on one side and nothing else besides the kings.
        if ((blackKnight && !whiteKnight && !whiteBishop && !blackBishop) || (whiteKnight && !blackKnight && !blackBishop && !whiteBishop))
        {
            return true;
        }

        // A bishop each: with white's at (2,0) and black's at (5,7), IsWhiteSquare gives true for
        // both, so this is a draw. If black's stood at (5,6), the results would differ and the
        // method would return false.
        if (whiteBishop && blackBishop && !whiteKnight && !blackKnight && (blackBishopOnWhiteSquare == whiteBishopOnWhiteSquare))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears isSafe on each allowedMoves entry that some piece of the side not to move seems to
    /// cover, using tests per piece type rather than a trial move. Knights and kings are tested
    /// through their own PossibleMoves, queens, bishops and rooks through a line and IsPathClear,
    /// and pawns through the two squares ahead of them. This method never sets a flag back to true.
    /// MoveChessman judges legality through IsLegalMove, not these flags.
    /// </summary>
    void CheckIfAllowedMoveIsSafe()
    {
        for(int x = 0; x < allowedMoves.Count; x++)
        {
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (Chessmans[i, j] != null)
                    {
                        // Only pieces of the side not to move are tested.
                        if (Chessmans[i,j].isWhite != status.WhiteTurn)
                        {
                            List<PossibleMove> chessmanAllowedMoves = Chessmans[i, j].PossibleMoves(this);
                            for(int y = 0; y < chessmanAllowedMoves.Count; y++)
                            {

                                //First check if we are allowed to check any piece of our first check
                                if (Chessmans[i, j].GetType() == typeof(Knight) || Chessmans[i, j].GetType() == typeof(King))
                                {
                                    // A knight or king covers a target only when one of its
                                    // PossibleMoves lands exactly on it.
                                    if (chessmanAllowedMoves[y].position == allowedMoves[x].position)
                                    {
                                        //Checking, we are not safe
                                        allowedMoves[x].isSafe = false;
                                    }
                                }
                            }

                            //Seconde case check if the queen have an allowed position to go in the checking piece and also if the check position is not blocked by any piece in a path between this piece and checker
                            if (Chessmans[i, j].GetType() == typeof(Queen))
                            {
                                // A target on this piece's own square is a capture of it, so this
                                // piece does not mark it, and continue goes on to the next square
                                // of the scan.
                                if (allowedMoves[x].position.x == Chessmans[i, j].CurrentX && allowedMoves[x].position.y == Chessmans[i, j].CurrentY)
                                    continue;

                                // Diagonal case: the target and the queen differ in both
                                // coordinates by equal amounts, such as target (2,2) and queen
                                // (5,5), with nothing between them. The selected piece's current
                                // square is ignored, because that piece leaves it with the move.
                                if (allowedMoves[x].position.x != Chessmans[i, j].CurrentX && allowedMoves[x].position.y != Chessmans[i, j].CurrentY &&
                                    Mathf.Abs(allowedMoves[x].position.x - Chessmans[i, j].CurrentX) == Mathf.Abs(allowedMoves[x].position.y - Chessmans[i, j].CurrentY) &&
                                    IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY),new Vector2(selectedChessman.CurrentX,selectedChessman.CurrentY)))
                                {
                                    allowedMoves[x].isSafe = false;
                                }
                                else if (Chessmans[i, j].CurrentX == allowedMoves[x].position.x || Chessmans[i, j].CurrentY == allowedMoves[x].position.y)
                                {
                                    // Same row or column: a clear path marks the target, with the
                                    // same exception for the selected piece's square.
                                    if (IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY),new Vector2(selectedChessman.CurrentX,selectedChessman.CurrentY)))
                                    {
                                        allowedMoves[x].isSafe = false;
                                    }
                                }
                            }
                            //Third case check if the bishop have an allowed position to go in the checking piece and also if the check position is not blocked by any piece in a path between this piece and checker
                            else if (Chessmans[i, j].GetType() == typeof(Bishop))
                            {
                                if (allowedMoves[x].position.x == Chessmans[i, j].CurrentX && allowedMoves[x].position.y == Chessmans[i, j].CurrentY)
                                    continue;

                                // A bishop only gets the diagonal test, with the same
                                // equal-distance and clear-path conditions as the queen.
                                if (allowedMoves[x].position.x != Chessmans[i, j].CurrentX && allowedMoves[x].position.y != Chessmans[i, j].CurrentY &&
                                    Mathf.Abs(allowedMoves[x].position.x - Chessmans[i, j].CurrentX) == Mathf.Abs(allowedMoves[x].position.y - Chessmans[i, j].CurrentY) &&
                                    IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY),new Vector2(selectedChessman.CurrentX,selectedChessman.CurrentY)))
                                {
                                    allowedMoves[x].isSafe = false;
                                }
                            }
                            //Fourth case check if the tower have an allowed position to go in the checking piece and also if the check position is not blocked by any piece in a path between this piece and checker
                            else if (Chessmans[i, j].GetType() == typeof(Rook))
                            {
                                if (allowedMoves[x].position.x == Chessmans[i, j].CurrentX && allowedMoves[x].position.y == Chessmans[i, j].CurrentY)
                                    continue;
                                
                                     // A rook only gets the row and column test.
                                     if (Chessmans[i,j].CurrentX == allowedMoves[x].position.x || Chessmans[i, j].CurrentY == allowedMoves[x].position.y)
                                      {
                                        if (IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i , j].CurrentY),new Vector2(selectedChessman.CurrentX,selectedChessman.CurrentY)))
                                        {
                                            allowedMoves[x].isSafe = false;
                                        }
                                      }
                            }
                            //Fifth case check if the pawn have an allowed position to go in the checking piece
                            else if (Chessmans[i, j].GetType() == typeof(Pawn))
                            {

                                // A pawn covers the two squares diagonally in front of it. With
                                // white to move, a black pawn at (3,5) marks targets (2,4) and
                                // (4,4). With black to move, a white pawn at (3,2) marks (2,3) and
                                // (4,3).
                                if (status.WhiteTurn)
                                {
                                    if ((allowedMoves[x].position.x+1 == (Chessmans[i, j].CurrentX)) || (allowedMoves[x].position.x-1 == (Chessmans[i, j].CurrentX)))
                                    {
                                        if (allowedMoves[x].position.y + 1 == Chessmans[i, j].CurrentY)
                                        {
                                            allowedMoves[x].isSafe = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if ((allowedMoves[x].position.x + 1 == (Chessmans[i, j].CurrentX)) || (allowedMoves[x].position.x - 1 == (Chessmans[i, j].CurrentX)))
                                    {
                                        if (allowedMoves[x].position.y - 1 == Chessmans[i, j].CurrentY)
                                        {
                                            allowedMoves[x].isSafe = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
    #region choice Piece

    /// <summary>
    /// Wires the four promotion buttons for a pawn arriving at (x, y) and opens the panel when y is
    /// 7 or 0. For any other row it only clears the old listeners.
    /// </summary>
    private void ShowPromotionUI(Chessman pawn,int x, int y)
    {
        // Old listeners are removed so closures from an earlier promotion, holding that pawn and
        // square, cannot fire again.
        queen_Btn.onClick.RemoveAllListeners();
        rook_Btn.onClick.RemoveAllListeners();
        bishop_Btn.onClick.RemoveAllListeners();
        kight_Btn.onClick.RemoveAllListeners();

        // Row 7 uses sprites and piece ids 1 to 4. Each button passes PromotePawn the same number
        // it uses as a sprite index, with the pawn, x and y captured in the closure.
        if (y == 7)
        {
            promotionUIParent.SetActive(true);
            queen_Btn.image.sprite = chessmanSprites[1];
            rook_Btn.image.sprite = chessmanSprites[2];
            bishop_Btn.image.sprite = chessmanSprites[3];
            kight_Btn.image.sprite = chessmanSprites[4];
            
            queen_Btn.onClick.AddListener(()=> PromotePawn(pawn, 1,x,y));
            rook_Btn.onClick.AddListener(()=> PromotePawn(pawn, 2, x, y));
            bishop_Btn.onClick.AddListener(()=> PromotePawn(pawn, 3, x, y));
            kight_Btn.onClick.AddListener(()=> PromotePawn(pawn, 4, x, y));           
        }

        // Row 0 does the same with sprites and ids 7 to 10.
        if (y == 0)
        {
            promotionUIParent.SetActive(true);
            queen_Btn.image.sprite = chessmanSprites[7];
            rook_Btn.image.sprite = chessmanSprites[8];
            bishop_Btn.image.sprite = chessmanSprites[9];
            kight_Btn.image.sprite = chessmanSprites[10];

            queen_Btn.onClick.AddListener(() => PromotePawn(pawn, 7, x, y));
            rook_Btn.onClick.AddListener(() => PromotePawn(pawn, 8, x, y));
            bishop_Btn.onClick.AddListener(() => PromotePawn(pawn, 9, x, y));
            kight_Btn.onClick.AddListener(() => PromotePawn(pawn, 10, x, y));
        }
        

        
    }

    /// <summary>
    /// Applies a promotion choice as its own history entry on the live position, then regenerates
    /// legal moves, ends the turn and closes the panel. In multiplayer, a local choice is first
    /// sent over the network, and a choice arriving by RPC first completes the opponent's held pawn
    /// move.
    /// </summary>
    public void PromotePawn(Chessman pawn,int newChessManId,int x, int y, bool isFromRpc = false)
    {
        Vector2 promotionSquare = new Vector2(x,y);
        Debug.Log("We are in Promotion");
        // The choice may come while an earlier position is shown; the promotion goes on the live board.
        if (!IsLast) GoToLast();
        if (isMultiplayerGame)
        {
            // A local choice is sent with its id and square and then applied below as well.
            if (!isFromRpc)
            {
                NetworkManager.Instance.SendPromotePiece(newChessManId, promotionSquare);
            }
            else
            {
               // Reselect the piece; looking back in the history meanwhile clears the selection
                pawn = selectedChessman = waitforPromoPawn;
                Debug.Log("We are no longer waiting for Promotion");
                Debug.Log("x:" + selectedChessman.CurrentX + "   y:" + selectedChessman.CurrentY);
                // MoveChessman runs while areWeWaitingForPromotion is still true, so it skips the
                // holding branch and records the pawn move. The flag is cleared only afterwards.
                MoveChessman(waitforPromoX, waitforPromoY);
                Debug.Log("piece moved");
                areWeWaitingForPromotion = false; 
            }
        }

        // The promotion is a separate entry right after the pawn move, which is why Next, Previous
        // and GoToSelected move over the two together.
        ChessmanMove chessmanMove = new PromotionMove(pawn, status, promotionSquare, newChessManId);
        chessmanMove.Make(this);
        moveHistoryList.Add(chessmanMove);
        currentPositionInMoveHistoryList++;

        // Regenerated after the promotion because the new piece changes the moves of the side
        // status now names.
        GenerateLegalMoves();
        OnTurnEnd();

        promotionUIParent.SetActive(false);
    }

    #endregion

    #region Get And Make Moves

    #region Get and Make Moves

    /// <summary>
    /// Removes the piece from activeChessman and deactivates it. The GameObject is kept, so
    /// ReviveChessmanIfDead can bring it back.
    /// </summary>
    public void killChessman(GameObject chessman)
    {
        activeChessman.Remove(chessman);
        chessman.SetActive(false);
    }

    public void ReviveChessmanIfDead(GameObject chessman)
    {
        // The activeSelf test keeps an already active piece from being added to activeChessman a
        // second time.
        if(!chessman.activeSelf)
        {
            activeChessman.Add(chessman);
            chessman.SetActive(true);
        }
    }
    #endregion

    /// <summary>
    /// Board squares lie on the XZ plane, one unit each. GetTileCenter(4,0) gives (4.5, 0, 0.5).
    /// </summary>
    public Vector3 GetTileCenter(int x ,int y)
    {
        Vector3 origin = Vector3.zero;
        origin.x += (TILE_SIZE * x) + TILE_OFFSET;
        origin.z += (TILE_SIZE * y) + TILE_OFFSET;
        return origin;
    }
   
    #endregion

    #region UpdateSelection

    /// <summary>
    /// Raycasts from the mouse into the scene and turns the hit into square indices, or -1 on both
    /// when nothing on the ChessPlane layer is hit within 25 units.
    /// </summary>
    private void UpdateSelection()
    {
        // Without a main camera, the method returns without touching selectionX and selectionY, so
        // their last values stay.
        if (!Camera.main)
            return;

        RaycastHit hit;
        if(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition),out hit, 25.0f, LayerMask.GetMask("ChessPlane")))
        {
            // Casting truncates the hit point, so any point inside a square gives that square's
            // indices. A hit at (4.5, 0, 0.5) gives (4,0).
            selectionX = (int) hit.point.x;
            selectionY = (int) hit.point.z;
        }
        else
        {
            selectionX = -1;
            selectionY = -1;
        }
    }

    #endregion

    #region GenerateLegal Moves

    /// <summary>
    /// Accepts the move when legalMovesList has an entry from the selected piece's current square
    /// to (x, y). It must therefore run after GenerateLegalMoves for this position and before Make
    /// is called for this move.
    /// </summary>
    private bool IsLegalMove(int x, int y)
    {
        for (int i = 0; i < legalMovesList.Count; i++)
        {
            //Check if the movement is legal or not
            if (legalMovesList[i].fromPosition.x == selectedChessman.CurrentX &&
                legalMovesList[i].fromPosition.y == selectedChessman.CurrentY &&
                legalMovesList[i].toPosition.x == x && legalMovesList[i].toPosition.y == y)
            {
                return true;
            }

            //special case several position
            if (legalMovesList[i].possibleMove.isCastleMove &&
                 legalMovesList[i].fromPosition.x == selectedChessman.CurrentX &&
                legalMovesList[i].fromPosition.y == selectedChessman.CurrentY)
            {
                // For a castling entry from the selected square, a click on the same row one
                // column right or two columns left of its toPosition is also accepted. A
                // toPosition of (6,0) accepts (7,0), and a toPosition of (2,0) accepts (0,0).
                if (legalMovesList[i].toPosition.x + 1 == x || legalMovesList[i].toPosition.x - 2 == x)
                {
                    if (legalMovesList[i].toPosition.y == y)
                    {
                        return true;
                    }
                }
            }
        }

        // A target that matches no entry shakes the camera through GameUiManager and returns
        // false, whatever the piece type.
        GameUiManager.Instance.ShakeCamera();
        Debug.Log("You can't move the king to dangerous positon");
        return false;
    }

    /// <summary>
    /// Rebuilds legalMovesList for the side named by status. Each possible move of each of that
    /// side's pieces is tried on the board and kept only if the king tested afterwards is not
    /// attacked. The history must be at its live end when this runs, as all three callers ensure.
    /// </summary>
    private void GenerateLegalMoves()
    {
        // The list is refilled from scratch, so a position with no legal move leaves it empty,
        // which UpdateGameState reads as mate or stalemate.
        legalMovesList.Clear();

         for (var i = 0; i < 8; i++)
         {
             for (var j = 0; j < 8; j++)
             {
                 var c = Chessmans[i, j];
                 if (c != null && c.isWhite == status.WhiteTurn)
                 {
                     List<PossibleMove> possibleMovesList = c.PossibleMoves(this);

                     for (int a = 0; a < possibleMovesList.Count;a++)
                     {
                         ChessmanMove chessmanMove;

                         // The piece on the target square, if any, is passed as the captured
                         // piece. Because lastCapturedChessman is used as scratch here and reset
                         // at the end, this method must not run between MoveChessman's capture
                         // detection and its ChessmanMove construction.
                         if (Chessmans[(int)possibleMovesList[a].position.x, (int)possibleMovesList[a].position.y] != null)
                         {
                             lastCapturedChessman = Chessmans[(int)possibleMovesList[a].position.x, (int)possibleMovesList[a].position.y];
                         }
                         else
                         {
                             lastCapturedChessman = null;
                         }

                         // Castling trials use the same composite entry that a real castling move
                         // gets.
                         if (possibleMovesList[a].isCastleMove)
                         {
                             chessmanMove = GenerateCastlingMove(possibleMovesList[a], c);
                         }
                         else
                         {
                             chessmanMove = new ChessmanMove(c, status, new Vector2(c.CurrentX, c.CurrentY), possibleMovesList[a].position, lastCapturedChessman);
                         }

                         // The entry keeps its PossibleMove so IsLegalMove can recognise castling
                         // entries later.
                         chessmanMove.possibleMove = possibleMovesList[a];
                         // The trial entry is made and pushed like a real move, then taken back
                         // and removed below, leaving the history and its position as they were.
                         // At the live end, index position - 1 after the push is exactly this
                         // trial entry.
                         chessmanMove.Make(this);

                         moveHistoryList.Add(chessmanMove);
                         currentPositionInMoveHistoryList++;

                         bool isCheck = false;

                         // The king tested is chosen from Status after Make has run: when
                         // WhiteTurn is true the black king is tested, otherwise the white king.
                         if (Status.WhiteTurn)
                         {
                             isCheck = this.BlackKingInCheck();

                             if (isCheck)
                             {
                                 Debug.Log("<Color='red'>Black In Check</color> " + chessmanMove.fromPosition.x + " " + chessmanMove.fromPosition.y + " |" + chessmanMove.toPosition.x + " " + chessmanMove.toPosition.y);
                             }
                         }
                         else
                         {
                             isCheck = this.WhiteKingInCheck();

                             if (isCheck)
                             {
                                 Debug.Log("<Color='red'>White In Check</color> " + chessmanMove.fromPosition.x + " " + chessmanMove.fromPosition.y + " |" + chessmanMove.toPosition.x + " " + chessmanMove.toPosition.y);
                             }
                         }

                         // Taken back before the result is used, so the next trial starts from the
                         // same position.
                         ChessmanMove moveBack = moveHistoryList[currentPositionInMoveHistoryList - 1];
                         moveBack.TakeBack(this);
                         moveHistoryList.RemoveAt(currentPositionInMoveHistoryList-1);
                         currentPositionInMoveHistoryList--;

                         // Only moves after which the tested king is not attacked enter the list.
                         if (!isCheck)
                         {
                             legalMovesList.Add(chessmanMove);
                         }
                     }
                     
                 }
             }
         }

         // Cleared so a trial capture does not remain in the shared field.
         lastCapturedChessman = null;
    }

    /// <summary>
    /// Runs the same per-type tests as CheckIfAllowedMoveIsSafe on the king moves it is given,
    /// changing their isSafe flags in place. It returns true as soon as one entry is still marked
    /// safe after all opponent pieces are tested, and false for an empty list. When
    /// selectedChessman is null, the queen, bishop and rook tests are skipped, so only knights,
    /// kings and pawns can mark a square.
    /// </summary>
    private bool IsKingHasSafeMovement(List<PossibleMove> allowedMoves)
    {
        for (int x = 0; x < allowedMoves.Count; x++)
        {

            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (Chessmans[i, j] != null)
                    {
                        if (Chessmans[i, j].isWhite != status.WhiteTurn)
                        {
                            List<PossibleMove> chessmanAllowedMoves = Chessmans[i, j].PossibleMoves(this);
                            for (int y = 0; y < chessmanAllowedMoves.Count; y++)
                            {

                                //First check if we are allowed to check any piece of our first check
                                if (Chessmans[i, j].GetType() == typeof(Knight) || Chessmans[i, j].GetType() == typeof(King))
                                {
                                    if (chessmanAllowedMoves[y].position == allowedMoves[x].position)
                                    {
                                        //Checking, we are not safe
                                        allowedMoves[x].isSafe = false;
                                    }
                                }
                            }

                            //Seconde case check if the queen have an allowed position to go in the checking piece and also if the check position is not blocked by any piece in a path between this piece and checker
                            if (Chessmans[i, j].GetType() == typeof(Queen))
                            {
                                if (allowedMoves[x].position.x == Chessmans[i, j].CurrentX && allowedMoves[x].position.y == Chessmans[i, j].CurrentY)
                                    continue;

                                // The diagonal and line tests use the selected piece's square as
                                // the path exception, so they need selectedChessman, which the
                                // guards check first.
                                if (allowedMoves[x].position.x != Chessmans[i, j].CurrentX && allowedMoves[x].position.y != Chessmans[i, j].CurrentY &&
                                    Mathf.Abs(allowedMoves[x].position.x - Chessmans[i, j].CurrentX) == Mathf.Abs(allowedMoves[x].position.y - Chessmans[i, j].CurrentY) &&
                                    selectedChessman != null && IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY), new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY)))
                                {
                                    allowedMoves[x].isSafe = false;
                                }
                                else if (Chessmans[i, j].CurrentX == allowedMoves[x].position.x || Chessmans[i, j].CurrentY == allowedMoves[x].position.y)
                                {
                                    if (selectedChessman != null && IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY), new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY)))
                                    {
                                        allowedMoves[x].isSafe = false;
                                    }
                                }
                            }
                            //Third case check if the bishop have an allowed position to go in the checking piece and also if the check position is not blocked by any piece in a path between this piece and checker
                            else if (Chessmans[i, j].GetType() == typeof(Bishop))
                            {
                                if (allowedMoves[x].position.x == Chessmans[i, j].CurrentX && allowedMoves[x].position.y == Chessmans[i, j].CurrentY)
                                    continue;

                                if (allowedMoves[x].position.x != Chessmans[i, j].CurrentX && allowedMoves[x].position.y != Chessmans[i, j].CurrentY &&
                                    Mathf.Abs(allowedMoves[x].position.x - Chessmans[i, j].CurrentX) == Mathf.Abs(allowedMoves[x].position.y - Chessmans[i, j].CurrentY) &&
                                    selectedChessman != null &&
                                    IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY), new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY)))
                                {
                                    allowedMoves[x].isSafe = false;
                                }
                            }
                            //Fourth case check if the tower have an allowed position to go in the checking piece and also if the check position is not blocked by any piece in a path between this piece and checker
                            else if (Chessmans[i, j].GetType() == typeof(Rook))
                            {
                                if (allowedMoves[x].position.x == Chessmans[i, j].CurrentX && allowedMoves[x].position.y == Chessmans[i, j].CurrentY)
                                    continue;

                                if (Chessmans[i, j].CurrentX == allowedMoves[x].position.x || Chessmans[i, j].CurrentY == allowedMoves[x].position.y)
                                {
                                    if (selectedChessman != null && IsPathClear(allowedMoves[x].position, new Vector2(Chessmans[i, j].CurrentX, Chessmans[i, j].CurrentY), new Vector2(selectedChessman.CurrentX, selectedChessman.CurrentY)))
                                    {
                                        allowedMoves[x].isSafe = false;
                                    }
                                }
                            }
                            //Fifth case check if the pawn have an allowed position to go in the checking piece
                            else if (Chessmans[i, j].GetType() == typeof(Pawn))
                            {

                                if (status.WhiteTurn)
                                {
                                    if ((allowedMoves[x].position.x + 1 == (Chessmans[i, j].CurrentX)) || (allowedMoves[x].position.x - 1 == (Chessmans[i, j].CurrentX)))
                                    {
                                        if (allowedMoves[x].position.y + 1 == Chessmans[i, j].CurrentY)
                                        {
                                            allowedMoves[x].isSafe = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if ((allowedMoves[x].position.x + 1 == (Chessmans[i, j].CurrentX)) || (allowedMoves[x].position.x - 1 == (Chessmans[i, j].CurrentX)))
                                    {
                                        if (allowedMoves[x].position.y - 1 == Chessmans[i, j].CurrentY)
                                        {
                                            allowedMoves[x].isSafe = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Checked after every opponent piece has been tested against this entry; one safe
            // square is enough.
            if (allowedMoves[x].isSafe)
            {
                return true;
            }
        }

        // Every entry was marked, or the list was empty.
        return false;
    }

    /// <summary>
    /// Reports whether the side to move attacks the square where the last applied entry ended. With
    /// no applied entry it returns false.
    /// </summary>
    private bool WeCanEliminateTheThreat()
    {
        if (IsFirst)
        {
            return false;
        }

        // The threat is taken to be on the destination of the last applied entry.
        var lastThreat = moveHistoryList[currentPositionInMoveHistoryList-1].toPosition;

        if (status.WhiteTurn)
        {
            return IsAttackedByWhite((int)lastThreat.x, (int)lastThreat.y);
        }
        else
        {
            return IsAttackedByBlack((int)lastThreat.x, (int)lastThreat.y);
        }
    }

    /// <summary>
    /// When in check, reports whether a piece of the side to move, other than its king, might move
    /// onto a square between the last moved piece and that side's king. It returns false straight
    /// away when not in check.
    /// </summary>
    private bool PathCanBeBockedBetweenCheckPieceAndKing(bool isCheck)
    {
        if (!isCheck)
        {
            return false;
        }

        Chessman king;

        if (status.WhiteTurn)
        {
            king = whiteKing;
        }
        else
        {
            king = blackKing;
        }
        // The checking piece is taken to be the chessman of the last applied history entry.
        Chessman chessman = moveHistoryList[currentPositionInMoveHistoryList - 1].chessman;

        List<PossibleMove> possibleMoves = chessman.PossibleMoves(this);

        for (int i = 0; i < possibleMoves.Count; i++)
        {
            // Squares strictly between the piece and the king are walked along their shared
            // column, row or diagonal. A checker at (0,4) and a king at (4,4) give (1,4), (2,4)
            // and (3,4). Adjacent pieces give no squares, so the result is false.
            if (chessman.CurrentX == king.CurrentX && chessman.CurrentY != king.CurrentY)
            {

                int yDirection = (int)Mathf.Sign(king.CurrentY - chessman.CurrentY);
                for (int y = chessman.CurrentY + yDirection; y != king.CurrentY; y += yDirection)
                {
                    for (int w = 0; w < 8; w++)
                    {
                        for (int h = 0; h < 8; h++)
                        {
                            // A piece of the side to move, not its king, whose MightMove reaches
                            // an in-between square ends the search with true.
                            if (Chessmans[w, h] != null && Chessmans[w, h].isWhite == status.WhiteTurn && Chessmans[w, h].GetType() != typeof(King))
                            {
                                if (Chessmans[w, h].MightMove(this, new Vector2(chessman.CurrentX, y)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            else if (chessman.CurrentX != king.CurrentX && chessman.CurrentY == king.CurrentY)
            {

                int xDirection = (int)Mathf.Sign(king.CurrentX - chessman.CurrentX);
                for (int x = chessman.CurrentX + xDirection; x != king.CurrentX; x += xDirection)
                {
                    for (int w = 0; w < 8; w++)
                    {
                        for (int h = 0; h < 8; h++)
                        {
                            if (Chessmans[w, h] != null && Chessmans[w, h].isWhite == status.WhiteTurn && Chessmans[w, h].GetType() != typeof(King))
                            {
                                if (Chessmans[w, h].MightMove(this, new Vector2(x, chessman.CurrentY)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

            }
            else if (chessman.CurrentX != king.CurrentX && chessman.CurrentY != king.CurrentY)
            {
                int xDirection = (int)Mathf.Sign(king.CurrentX - chessman.CurrentX);
                int yDirection = (int)Mathf.Sign(king.CurrentY - chessman.CurrentY);
                for (int x = chessman.CurrentX + xDirection, y = chessman.CurrentY + yDirection; x != king.CurrentX && y != king.CurrentY; x += xDirection, y += yDirection)
                {
                    for (int w = 0; w < 8; w++)
                    {
                        for (int h = 0; h < 8; h++)
                        {
                            if (Chessmans[w, h] != null && Chessmans[w, h].isWhite == status.WhiteTurn && Chessmans[w, h].GetType() != typeof(King))
                            {
                                if (Chessmans[w, h].MightMove(this, new Vector2(x, y)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }


    #endregion

    #region Updating State

    /// <summary>
    /// Reads the possible moves of the king of the side to move and computes four tests for the
    /// debug texts. It then picks gameState from legalMovesList, IsDrawInsufficientMaterial, Ply
    /// and IsCheck.
    /// </summary>
    private void UpdateGameState()
    {
        List<PossibleMove> moves;
        if (status.WhiteTurn)
        {
            moves = whiteKing.PossibleMoves(this);
        }
        else
        {
            moves = blackKing.PossibleMoves(this);
        }

        // These four results feed only the debug texts below; gameState does not depend on the
        // last three.
        bool isCheck = IsCheck();
        bool isKingHasSafeMovement = IsKingHasSafeMovement(moves);
        bool isPathCanBeBlock = PathCanBeBockedBetweenCheckPieceAndKing(isCheck);
        bool weCanEliminateTheThreat = WeCanEliminateTheThreat();


        // The debug texts are written on every call, whether or not UpdateGameUi later shows them.
        IsKingHasSafeMovement_txt.text  = "IsKingHasSafeMovement : " + ((isKingHasSafeMovement) ? "<color='Yellow'><B>True</B></color>" : "<color='Red'><B>False</B></color>");
        PathCanBeBocked_txt.text = "PathCanBeBocked : " + ((isPathCanBeBlock) ? "<color='Yellow'><B>True</B></color>" : "<color='Red'><B>False</B></color>");
        WeCanEliminateTheThreat_txt.text = "WeCanEliminateTheThreat : " + ((weCanEliminateTheThreat) ? "<color='Yellow'><B>True</B></color>" : "<color='Red'><B>False</B></color>");

        // No legal move gives Checkmate when in check and Stalemate otherwise, ahead of the draw
        // tests. So a position with no legal move is Stalemate even when Ply is 100.
        if (legalMovesList.Count == 0)
        {
            gameState = IsCheck() ? GameState.State.Checkmate : GameState.State.Stalemate;
        }
        else if (IsDrawInsufficientMaterial())
        {
            // Tested only when moves exist, and before the ply count.
            gameState = GameState.State.DrawInsufficientMaterial;
        }
        else if (Status.Ply >= 100)
        {
            // Reached only when moves exist and the material is sufficient.
            gameState = GameState.State.Draw50Move;
        }
        else
        {
            gameState = isCheck ? GameState.State.Check : GameState.State.Normal;
        }
    }




    /// <summary>
    /// gameState is recomputed before it is handed to GameUiManager together with the side to move.
    /// </summary>
    private void RefreshGameStatus()
    {
        UpdateGameState();

        GameUiManager.Instance.UpdateStateUi(gameState, status.WhiteTurn);
    }

    #endregion

    #region OnTurnEnd && Draw Chess board
    /// <summary>
    /// Recomputes the state, updates this board's texts and raises turnEndEvent unless
    /// isEndFromMatchHistory is true. Next and Previous pass true, while MoveChessman, PromotePawn
    /// and the GoTo methods leave it false.
    /// </summary>
    private void OnTurnEnd(bool isEndFromMatchHistory = false)
    {
        Debug.Log("Refresh Game State");
        RefreshGameStatus();

        UpdateGameUi();

        // Browsing with Next or Previous refreshes the display without announcing a new turn.
        if (!isEndFromMatchHistory)
        {
            turnEndEvent.Invoke();
        }
    }
    #endregion

    #region Convert Movement to litteral
    /// <summary>
    /// Maps 1 to 8 onto a to h. Callers add one to the 0-based column, so column 0 gives a and
    /// column 7 gives h.
    /// </summary>
    string convertXToChessLetter(int x)
    {
        switch(x)
        {
            case 1:
                return "a";
            case 2:
                return "b";
            case 3:
                return "c";
            case 4:
                return "d";
            case 5:
                return "e";
            case 6:
                return "f";
            case 7:
                return "g";
            case 8:
                return "h";
            // Any other value, including 0 or 9, falls back to a.
            default:
                return "a";
        }
    }

    /// <summary>
    /// Exact type test giving the piece letter of a history label. Types not listed, such as Pawn,
    /// get an empty string.
    /// </summary>
    string convertChessmanToLetter(Chessman chessman)
    {
        if (chessman.GetType() == typeof(King))
            return "k";
        else if (chessman.GetType() == typeof(Knight))
            return "kn";
        else if (chessman.GetType() == typeof(Queen))
            return "Q";
        else if (chessman.GetType() == typeof(Rook))
            return "R";
        else if (chessman.GetType() == typeof(Bishop))
            return "B";
        else
            return String.Empty;
    }
    #endregion

    #region Chess Functions

    /// <summary>
    /// Runs when a move would capture a King. It logs the side named by status as the winner,
    /// destroys every GameObject listed in activeChessman, resets the turn and highlights, and
    /// spawns a fresh set through SpawnAllChessMan, which also resets status.
    /// </summary>
    private void EndGame()
    {
        if (status.WhiteTurn)
        {
            Debug.Log("White team wins");
        }
        else
        {
            Debug.Log("Black team wins");
        }

        // Destroy only queues each object for removal at the end of the frame, so iterating the
        // list here is unaffected.
        foreach (GameObject go in activeChessman)
            Destroy(go);

        status.WhiteTurn = true;
        BoardHighlight.Instance.HideHighLights();
        BoardHighlight.Instance.TurnOffSelectedChessManHighlight();
        SpawnAllChessMan();
    }

    /// <summary>
    /// Loads the scene at build index 0. LoadScene in its default single mode replaces the current
    /// scene's objects, this board among them.
    /// </summary>
    public void RestartGame()
    {
        SceneManager.LoadScene(0);
    }
    #endregion

    #region Ui
    /// <summary>
    /// Shows whose turn it is from status, and sets the multiplayer turn icon when
    /// MultiplayerGameSceneReference exists. When showDebug is on, it also updates the legal move
    /// count and state texts.
    /// </summary>
    public void UpdateGameUi()
    {
        //Turn is for Who
        if (status.BlackTurn)
        {
            if (MultiplayerGameSceneReference.Instance != null)
            {
                MultiplayerGameSceneReference.Instance.whosTurn_Image.sprite = MultiplayerGameSceneReference.Instance.blackKing_Icon;
            }

            TurnIsForWho_txt.text = LocalizationManager.Instance.GetWord("inGame_turnIsFor") + " : <color='White'><B>"+ LocalizationManager.Instance.GetWord("black") +" </B></color>";
        }
        else
        {
            if (MultiplayerGameSceneReference.Instance != null)
            {
                MultiplayerGameSceneReference.Instance.whosTurn_Image.sprite = MultiplayerGameSceneReference.Instance.whiteKing_Icon;
            }

            TurnIsForWho_txt.text = LocalizationManager.Instance.GetWord("inGame_turnIsFor") + " : <color='White'><B>" + LocalizationManager.Instance.GetWord("white") + " </B></color>";
        }

        // With showDebug off, all five debug texts are hidden each time.
        if (!showDebug)
        {
            GameState_txt.gameObject.SetActive(false);
            NbrOfLegalMoves_txt.gameObject.SetActive(false);
            IsKingHasSafeMovement_txt.gameObject.SetActive(false);
            WeCanEliminateTheThreat_txt.gameObject.SetActive(false);
            PathCanBeBocked_txt.gameObject.SetActive(false);
        }
        else
        {
            // The legal move count turns red at zero, which is the case where UpdateGameState
            // reports Checkmate or Stalemate.
            if (legalMovesList.Count == 0)
            {
                NbrOfLegalMoves_txt.text = ("Nbr of Legal Moves : <color='red'><B>" + legalMovesList.Count.ToString() + "</B></color>");
            }
            else
            {
                NbrOfLegalMoves_txt.text = ("Nbr of Legal Moves : <color='Yellow'><B>" + legalMovesList.Count.ToString() + "</B></color>");
            }


            switch (gameState)
            {
                case GameState.State.Normal:
                    GameState_txt.text = "Game state : <color='White'><B>Normal</B></color>";
                    break;
                case GameState.State.Check:
                    GameState_txt.text = "Game state : <color='Red'><B>Check</B></color>";
                    break;
                case GameState.State.Checkmate:
                    GameState_txt.text = "Game state : <color='Red'><B>Checkmate</B></color>";
                    break;
                case GameState.State.Stalemate:
                    GameState_txt.text = "Game state : <color='Red'><B>Stalemate</B></color>";
                    break;

                case GameState.State.DrawInsufficientMaterial:
                    GameState_txt.text = "Game state : <color='Red'><B>DrawInsufficientMaterial</B></color>";
                    break;
                case GameState.State.Draw50Move:
                    GameState_txt.text = "Game state : <color='Red'><B>Draw50Move</B></color>";
                    break;
            }

            // The three detail texts written in UpdateGameState are shown for every state except
            // Normal.
            if(gameState != GameState.State.Normal)
            {
                IsKingHasSafeMovement_txt.gameObject.SetActive(true);
                WeCanEliminateTheThreat_txt.gameObject.SetActive(true);
                PathCanBeBocked_txt.gameObject.SetActive(true);
            }
            else
            {
                IsKingHasSafeMovement_txt.gameObject.SetActive(false);
                WeCanEliminateTheThreat_txt.gameObject.SetActive(false);
                PathCanBeBocked_txt.gameObject.SetActive(false); 
            }
        }
    }
    #endregion
}
