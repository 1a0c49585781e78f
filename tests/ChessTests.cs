/*
 * Drives chess games through the host's text commands and checks the board, the move highlights,
 * the history list, the turn text and the end-of-game panels. Play turns each move in coordinate
 * notation into one of two inputs. A piece of the local player's colour is moved by two square
 * taps. Any other piece is moved by a simulated RPC from Bob. Play concatenates the text each
 * command returns, so tests can look in it for outgoing RPCs. Every test first enters a game and
 * then plays its moves, and most end by checking that no script logged an error.
 */
using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Chess on the board of 03_MultiplayerChessGame: the local player taps the squares, the opponent's
    /// moves come from Bob by RPC.
    /// </summary>
    public class ChessTests : GameTest
    {
        /// <summary>
        /// Both sides bring out the king's knight and bishop, so f1, g1, f8 and g8 are empty and
        /// short castling becomes possible; two castling cases append to it.
        /// </summary>
        private const string Opened = "e2e4 e7e5 g1f3 g8f6 f1c4 f8c5";
        /// <summary>
        /// White's a-pawn and black's h-pawn race; the last move b7a8 captures the rook and reaches
        /// rank 8, while black's pawn stands on g2 ready to capture on h1.
        /// </summary>
        private const string PawnRace = "a2a4 h7h5 a4a5 h5h4 a5a6 h4h3 a6b7 h3g2 b7a8";

        /// <summary>Plays "e2e4 e7e5 ...": a move of the local player's colour is two taps, the other's is Bob's RPC.</summary>
        private string Play(string moves)
        {
            string seen = "";
            foreach (string m in moves.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // Files a to h become 0 to 7 and ranks 1 to 8 become 0 to 7, so "e2e4" goes from
                // (4,1) to (4,3).
                int fx = m[0] - 'a', fy = m[1] - '1', tx = m[2] - 'a', ty = m[3] - '1';
                // The colour is read from the piece on the from-square before the move, so that
                // square must hold a piece; the RPC carries both squares as "x,y".
                seen += BoardManager.Instance.Chessmans[fx, fy].isWhite == MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite
                    ? Run($"square {fx} {fy}", $"square {tx} {ty}")
                    : Run($"player Bob rpc RPC_SendChessmanMovement {fx},{fy} {tx},{ty}");
            }
            return seen;
        }

        /// <summary>Rank 1 to 8 as the host's board shows it.</summary>
        private string Rank(int rank) => Run("board").Split('\n')[8 - rank].Trim();

        /// <summary>The allowed-move marks on the board, "!" for the danger texture.</summary>
        private static string Highlights() => string.Join(" ", Engine.AllObjects
            .Where(o => o.name == "Highlight(Clone)" && o.activeInHierarchy)
            .Select(o => $"{(char)('a' + (int)o.transform.position.x)}{(int)o.transform.position.z + 1}{(o.GetComponent<Renderer>().material.mainTexture != null ? "!" : "")}")
            .OrderBy(s => s));

        /// <summary>The move history entries in the order they were played.</summary>
        private static string History() => string.Join(" ", Engine.AllObjects.Where(o => o.name == "HistoryMove" && Session.IsVisible(o)).Select(o => o.GetComponent<Text>().text));

        /// <summary>
        /// Tests only check that this text contains "White" or "Black", not its exact wording.
        /// </summary>
        private static string Turn => Get<Text>("TurnTxt").text;

        [Fact]
        public void SelectingOwnPieceMarksItAndItsMovesOtherSquaresSelectNothing()
        {
            EnterGameAsGuest();
            // After e4 and d5, white's pawn on e4 can advance to e5 or capture on d5.
            Play("e2e4 d7d5");

            foreach (string square in new[] { "0 3", "3 4" })   // an empty square, then black's pawn
            {
                Run("square " + square);
                Assert.Null(BoardManager.Instance.selectedChessman);
                Assert.False(Visible("SelectedPieceMark"));
                Assert.Equal("", Highlights());
            }

            // Tapping e4, square (4,3), selects white's own pawn; the mark sits at the square's
            // centre, half a unit beyond the indices.
            Run("square 4 3");
            Assert.True(Visible("SelectedPieceMark"));
            Assert.Equal(new Vector3(4.5f, 0, 3.5f), Get<Transform>("SelectedPieceMark").position);
            Assert.Equal("d5! e5", Highlights());   // the capture on d5 is guarded by black's queen
            NoScriptErrors();
        }

        [Fact]
        public void MovesCapturesTheTurnTextTheHistoryAndTheCheckNotice()
        {
            EnterGameAsGuest();
            Play("e2e4 d7d5");
            // A reference to black's d5 pawn is kept so that, after the capture, the test can
            // check that its object was deactivated.
            Chessman pawn = BoardManager.Instance.Chessmans[3, 4];
            Play("e4d5");
            Assert.Equal("...P....", Rank(5));
            Assert.False(pawn.gameObject.activeSelf);
            Assert.Contains("Black", Turn);

            // Qe5 gives check along the e-file, because both e2 and e4 are empty by then.
            Play("d8d5 b1c3 d5e5");
            Assert.Equal("....q...", Rank(5));
            Assert.True(Visible("Notification"));
            Assert.Equal("Check!", Get<Text>("NotificationTxt").text);
            Assert.Contains("White", Turn);

            Play("f1e2");
            // Pawn moves carry no letter, knights are written kn, X marks a capture and + a check.
            Assert.Equal("e2-e4 d7-d5 e4Xd5 Qd8Xd5 knb1-c3 Qd5-e5+ Bf1-e2", History());
            Assert.Equal("PPPPBPPP", Rank(2));
            NoScriptErrors();
        }

        [Fact]
        public void APinnedPieceCannotMoveAndTheCameraShakes()
        {
            EnterGameAsGuest();
            // Bb4 pins the knight on c3 along the diagonal to the king on e1, since d2 is empty
            // after d2d4.
            Play("d2d4 e7e5 b1c3 f8b4");

            Run("square 2 2", "square 4 3");   // the knight is pinned to its king by the bishop
            Assert.Equal("..N.....", Rank(3));
            Assert.Equal(".b.P....", Rank(4));
            // A refused move tilts the camera 5 degrees about z; after one second of waiting it is
            // back at 0.
            Assert.Equal(5f, Camera.main.transform.eulerAngles.z, 3);
            Assert.Contains("White", Turn);

            Run("wait 1");
            Assert.Equal(0f, Camera.main.transform.eulerAngles.z, 3);
            NoScriptErrors();
        }

        /// <summary>
        /// Castling is entered as the king moving onto its own rook, as in e1h1 or e1a1. In the
        /// last three cases the castle is refused and the pieces stay put: in one, f1 is attacked,
        /// and in the other two, the king or the rook moved earlier.
        /// </summary>
        [Theory]
        [InlineData(Opened + " e1h1 e8h8", "RNBQ.RK.", "rnbq.rk.")]                          // short, by tapping the rook and by RPC
        [InlineData("d2d4 d7d5 b1c3 b8c6 c1f4 c8f5 d1d2 d8d7 e1a1 e8a8", "..KR.BNR", "..kr.bnr")] // long
        [InlineData("e2e3 b7b6 g1f3 c8a6 g2g3 b8c6 f1g2 g8f6 e1h1", "RNBQK..R", "r..qkb.r")]     // f1 attacked by the bishop on a6
        [InlineData(Opened + " e1f1 b8c6 f1e1 c6b8 e1h1", "RNBQK..R", "rnbqk..r")]                // the king went and came back
        [InlineData(Opened + " h1g1 b8c6 g1h1 c6b8 e1h1", "RNBQK..R", "rnbqk..r")]                // the rook went and came back
        public void Castling(string moves, string rank1, string rank8)
        {
            EnterGameAsGuest();
            Play(moves);
            Assert.Equal(rank1, Rank(1));
            Assert.Equal(rank8, Rank(8));
            NoScriptErrors();
        }

        [Fact]
        public void EnPassantOnlyRightAfterTheDoubleStep()
        {
            EnterGameAsGuest();
            // Black's knight reaches d4, covering e2. Both f7-f5 and d7-d5 end beside white's pawn
            // on e5, but only d7-d5 is the last move.
            Play("e2e4 b7b5 e4e5 b8c6 a2a3 c6d4 g2g3 f7f5 h2h3 d7d5");
            Run("square 4 0", "square 4 1");   // Ke2 refused first: the knight covers e2
            Assert.Equal("RNBQKBNR", Rank(1));

            Run("square 4 4", "square 4 4");   // the first tap drops the king
            Assert.Contains("d6", Highlights());
            Assert.DoesNotContain("f6", Highlights());   // f7-f5 was a move ago
            Run("square 5 5");
            Assert.Equal(".p.pPp..", Rank(5));

            // The capture en passant puts white's pawn on d6 and removes black's d5 pawn, leaving
            // only b5 and f5 on rank 5.
            Play("e5d6");
            Assert.Equal(".p...p..", Rank(5));
            Assert.Equal("...P....", Rank(6));

            Play("b5b4 c2c4 b4c3");   // and black's, by RPC
            // Black's b4c3 captured the c4 pawn en passant, so only the knight on d4 is left on
            // rank 4.
            Assert.Equal("...n....", Rank(4));
            Assert.Equal("P.p...PP", Rank(3));
            Assert.Equal("e2-e4 b7-b5 e4-e5 knb8-c6 a2-a3 knc6-d4 g2-g3 f7-f5 h2-h3 d7-d5 e5Xd6 b5-b4 c2-c4 b4Xc3", History());
            NoScriptErrors();
        }

        [Fact]
        public void PromotionGoesBothWaysOverTheNetworkAndReplaysWithItsPawnMove()
        {
            EnterGameAsGuest();
            Play(PawnRace);
            // The panel offers white's pieces, since the promoting pawn belongs to the local
            // player.
            Assert.True(Visible("PromotionPanel"));
            Assert.Equal("whitequeen", Get<Image>("PromoteQueenBtn").sprite.name);

            Assert.Contains("rpc RPC_PromotePiece -> Others: 1, (0,7)", Run("click PreviousBtn", "click PromoteQueenBtn"));   // chosen while looking back
            Assert.False(Visible("PromotionPanel"));
            Assert.Equal("Qnbqkbnr", Rank(8));
            // The queen is kept so that the test can check that stepping forward through the
            // history brings back this same object.
            Chessman queen = BoardManager.Instance.Chessmans[0, 7];
            Assert.IsType<Queen>(queen);
            Assert.Contains("Black", Turn);

            Play("g2h1");   // Bob's pawn waits for his choice
            Assert.Equal(".PPPPPpP", Rank(2));
            Assert.Equal("RNBQKBNR", Rank(1));
            Run("click PreviousBtn", "player Bob rpc RPC_PromotePiece 10 7,0");   // looking back meanwhile
            Assert.Equal(".PPPPP.P", Rank(2));
            Assert.Equal("RNBQKBNn", Rank(1));
            Assert.Contains("White", Turn);

            // Stepping back twice first undoes Bob's promotion on h1 and then undoes b7Xa8, which
            // shows the pawn on b7 again.
            Run("click PreviousBtn");
            Assert.Equal("RNBQKBNR", Rank(1));
            Assert.Equal(".PPPPPpP", Rank(2));
            Run("click PreviousBtn");
            Assert.Equal("rnbqkbnr", Rank(8));
            Assert.Equal("pPppppp.", Rank(7));
            Run("click NextBtn");
            Assert.Equal("Qnbqkbnr", Rank(8));
            Assert.Same(queen, BoardManager.Instance.Chessmans[0, 7]);

            Run("click FirstBtn", "click HistoryBtn(Clone):9");   // b7Xa8
            Assert.Equal("Qnbqkbnr", Rank(8));
            Assert.Equal("RNBQKBNR", Rank(1));
            Run("click HistoryBtn(Clone):10");   // g2Xh1
            Assert.Equal("RNBQKBNn", Rank(1));
            NoScriptErrors();
        }

        [Fact]
        public void MovesGoBothWaysOverTheNetworkCastlingIncluded()
        {
            EnterGameAsGuest();
            Assert.Contains("rpc RPC_SendChessmanMovement -> Others: (4,1), (4,3)", Play("e2e4"));
            // Moves that arrive from Bob by RPC are not sent out again.
            Assert.DoesNotContain("rpc ", Play("e7e5"));
            Assert.Equal("....p...", Rank(5));

            Play("g1f3 g8f6 f1c4 f8c5");
            // Castling goes out as the king's square and the rook's square, (4,0) and (7,0).
            Assert.Contains("rpc RPC_SendChessmanMovement -> Others: (4,0), (7,0)", Play("e1h1"));
            Assert.DoesNotContain("rpc ", Play("e8h8"));
            Assert.Equal("RNBQ.RK.", Rank(1));
            Assert.Equal("rnbq.rk.", Rank(8));
            Assert.Contains("White", Turn);
            NoScriptErrors();
        }

        [Fact]
        public void HistoryButtonsShowEarlierPositionsAndATapReturnsToTheGame()
        {
            EnterGameAsGuest();
            Play("e2e4 e7e5 g1f3 b8c6 f1b5 a7a6");
            // The knight on c6 is kept to check that it is hidden after b5c6 and shown again when
            // the history steps back before that capture.
            Chessman knight = BoardManager.Instance.Chessmans[2, 5];
            Play("b5c6 d7c6");
            // The live board text is saved to check that both LastBtn and a tap while looking back
            // restore it.
            string live = Run("board");
            Assert.False(knight.gameObject.activeSelf);

            Run("click PreviousBtn");
            Assert.Equal("p.B.....", Rank(6));
            Assert.Contains("Black", Turn);
            Run("click PreviousBtn");
            Assert.Equal("p.n.....", Rank(6));
            Assert.Equal(".B..p...", Rank(5));
            Assert.True(knight.gameObject.activeSelf);

            Run("click FirstBtn");
            Assert.Equal("PPPPPPPP", Rank(2));
            Run("click NextBtn");
            Assert.Equal("....P...", Rank(4));
            Assert.Contains("Black", Turn);

            Run("click HistoryBtn(Clone):4");   // b8-c6
            Assert.Equal("..n.....", Rank(6));
            Assert.Equal(".....N..", Rank(3));
            Run("click LastBtn");
            Assert.Equal(live, Run("board"));

            Run("click HistoryBtn(Clone):2", "square 0 1");   // a tap on the board while looking back
            Assert.Equal(live, Run("board"));
            Assert.Contains("White", Turn);
            // After the tap brought back the live game, a2a3 is still white's move and plays
            // normally.
            Play("a2a3");
            Assert.Equal("P....N..", Rank(3));
            NoScriptErrors();
        }

        [Fact]
        public void HistoryEntriesNameThePiecesCapturesChecksAndCastling()
        {
            EnterGameAsGuest();
            // The moves include every kind of piece, castling (written ke1-h1), and checks given
            // by a bishop and by a knight.
            Play("g1f3 b8c6 e2e4 e7e5 f1c4 g8f6 e1h1 f8c5 f1e1 d8e7 c4f7 e8f7 f3e5 c6e5");
            // Kings are written k, bishops B, rooks R and queens Q before the from-square.
            Assert.Equal("kng1-f3 knb8-c6 e2-e4 e7-e5 Bf1-c4 kng8-f6 ke1-h1 Bf8-c5 Rf1-e1 Qd8-e7 Bc4Xf7+ ke8Xf7 knf3Xe5+ knc6Xe5", History());
            // A number appears once per white move, so these 14 moves give the numbers 1. to 7.
            Assert.Equal("1. 2. 3. 4. 5. 6. 7.", string.Join(" ", Engine.AllObjects.Where(o => o.name == "HistoryNumber" && Session.IsVisible(o)).Select(o => o.GetComponent<Text>().text)));
        }

        [Theory]
        [InlineData(false, "DefeatPanel", "DefeatTxt")]
        [InlineData(true, "VictoryPanel", "VictoryTxt")]
        public void CheckmateGivesVictoryToTheWinnerAndDefeatToTheLoser(bool asMaster, string panel, string text)
        {
            // The same fool's mate, in which black mates with Qh4, gives the guest the defeat
            // panel and the master the victory panel.
            if (asMaster) EnterGameAsMaster(); else EnterGameAsGuest();
            Play("f2f3 e7e5 g2g4 d8h4");
            Assert.True(Visible(panel));
            Assert.False(Visible(asMaster ? "DefeatPanel" : "VictoryPanel"));
            Assert.Equal("Checkmate!", Get<Text>(text).text);
            Assert.True(NetworkManager.Instance.gameOver);
            NoScriptErrors();
        }

        [Fact]
        public void StalemateIsADraw()
        {
            EnterGameAsGuest();
            // After these moves the draw panel is still hidden; c8e6 then leaves black to move
            // with no legal move while its king is not in check.
            Play("e2e3 a7a5 d1h5 a8a6 h5a5 h7h5 h2h4 a6h6 a5c7 f7f6 c7d7 e8f7 d7b7 d8d3 b7b8 d3h7 b8c8 f7g6");
            Assert.False(Visible("DrawPanel"));
            Play("c8e6");
            Assert.True(Visible("DrawPanel"));
            Assert.Equal("Stalemate: the game is a draw.", Get<Text>("DrawTxt").text);
            NoScriptErrors();
        }

        /// <summary>Games found by playing captures, each ending on the first position that IsDrawInsufficientMaterial accepts.</summary>
        [Theory]
        [InlineData("f2f4 f7f6 g2g4 g8h6 g4g5 f6g5 f4g5 h6g4 e2e4 g4h2 h1h2 e7e5 h2h7 d8g5 h7g7 g5g7 d2d4 e5d4 d1d4 g7g1 e1d2 g1f1 b2b3 f1c1 d2c1 f8a3 b1a3 h8h3 d4d7 e8d7 a3b5 h3b3 b5a7 a8a7 c2b3 a7a2 a1a2 d7d8 a2a8 c8e6 a8b8 d8d7 b8b7 e6b3 b7c7 d7c7 c1b2 b3c2 b2c2 c7d7 c2b2 d7d6 e4e5 d6e5")] // kings only
        [InlineData("b1a3 g8h6 a3b5 a7a6 b5c7 d8c7 d2d4 c7h2 c1h6 h2g1 h1g1 g7h6 e2e3 e7e5 d4e5 b8c6 f1a6 c6e5 d1d7 e5d7 a6b7 a8a2 b7c8 a2b2 g1h1 b2c2 c8d7 e8e7 h1h6 c2f2 h6h7 h8h7 e1f2 h7h2 f2g1 h2g2 g1g2 f8h6 a1h1 h6e3 g2f3 e3h6 h1h6 f7f6 h6f6 e7f6")] // a bishop
        [InlineData("d2d3 h7h5 d3d4 e7e5 d4e5 f7f6 e5f6 a7a5 f6g7 f8g7 d1d7 d8d7 e2e3 g7b2 c1b2 d7e6 b2h8 e6e3 f2e3 b7b6 g2g4 c8g4 g1f3 b6b5 f1b5 e8d8 e1f1 g4f3 f1f2 f3h1 h8c3 h1e4 c3a5 e4c2 a5c7 d8c7 f2e1 c2b1 a1b1 a8a2 b5e8 a2h2 b1b8 c7b8 e8h5 h2h5 e3e4 h5d5 e4d5 g8f6 e1f2 f6d5")] // a knight
        [InlineData("h2h3 d7d6 c2c4 c8h3 a2a4 h3g2 h1h7 h8h7 g1f3 g2f3 c4c5 d6c5 d1b3 f3e2 b3b7 d8d2 b1d2 h7h1 b7h1 e2b5 h1a8 b5a4 a8a7 c5c4 a7b8 e8d7 d2c4 a4b3 b8c7 d7c7 a1a3 b3c4 a3a4 c4b5 a4e4 f7f5 e4e7 g8e7 c1f4 c7c6 f4e5 c6d5 e5g7 f8g7 f1d3 g7b2 d3f5 b2d4 f5e6 d5d6 e6d7 d4f2 e1f2 e7f5 d7f5")] // a bishop each, on one colour
        [InlineData("h2h3 b8c6 b2b3 c6b4 a2a3 b4c2 d1c2 e7e5 c2c7 f8a3 c7e5 d8e7 e5e7 e8e7 a1a3 d7d6 a3a7 c8h3 a7a8 h3g2 h1h7 h8h7 a8g8 g2f1 g8g7 f1e2 g7f7 h7f7 c1a3 f7f2 a3d6 e7e6 e1f2 e2d1 b1c3 d1b3 c3a2 b3a2 g1e2 b7b6 d6c5 e6d5 c5b6 d5c6 e2d4 c6b7 d4b5 a2c4 b5d6 b7c6 f2g2 c6d6 d2d3 c4d3", false)] // a bishop each, on two colours
        public void InsufficientMaterialIsADraw(string moves, bool draw = true)
        {
            EnterGameAsGuest();
            // The moves are split at the last space: everything before it must leave the panel
            // hidden, and the last move alone decides the draw.
            int last = moves.LastIndexOf(' ');
            Play(moves.Substring(0, last));
            Assert.False(Visible("DrawPanel"));
            Play(moves.Substring(last + 1));
            Assert.Equal(draw, Visible("DrawPanel"));
            // When no draw is found, the draw text stays empty.
            Assert.Equal(draw ? "Draw: neither side can checkmate." : "", Get<Text>("DrawTxt").text);
            NoScriptErrors();
        }

        [Fact]
        public void FiftyMovesWithoutAPawnMoveOrACaptureIsADraw()
        {
            EnterGameAsGuest();
            // These four knight moves bring both knights home, so each repeat adds four half-moves
            // with neither a pawn move nor a capture.
            const string knights = "g1f3 g8f6 f3g1 f6g8 ";
            Play(string.Concat(Enumerable.Repeat(knights, 10)) + "e2e4 e7e5");   // the pawns start the count again
            // After e4 e5, the 24 repeats give 96 half-moves and the three extra moves make 99,
            // one short of the 100 half-moves that fifty moves need; f6g8 is the 100th.
            Play(string.Concat(Enumerable.Repeat(knights, 24)) + "g1f3 g8f6 f3g1");
            Assert.False(Visible("DrawPanel"));
            Play("f6g8");
            Assert.True(Visible("DrawPanel"));
            Assert.Equal("Draw by the fifty-move rule.", Get<Text>("DrawTxt").text);
            NoScriptErrors();
        }
    }
}
