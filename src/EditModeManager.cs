/*
 * Lets the player pick a board square with the mouse while in editing mode. Each frame in editing
 * mode, Update casts a ray from the cursor onto the ChessPlane layer to set selectionX and
 * selectionY. On a Fire1 press it selects the piece at that cell from ChessBoardSquares, which
 * must be assigned before then. ActivatePlayingMode and ActivateEditMode switch the mode that
 * turns this on and off.
 */
using UnityEngine;

public class EditModeManager : MonoBehaviour {

    public Chessman[,] ChessBoardSquares { get; set; }

    public Chessman selectedSquare;

    public int selectionX = -1;
    public int selectionY = -1;

    /// <summary>
    /// Defaults to Editing, the first enum value, so selection works from the start.
    /// </summary>
    private EditState editState;

    private enum EditState {
        Editing,
        Playing,
    }

    // Use this for initialization
    private void Start () {

    }

    // Update is called once per frame
    private void Update () {
        if (editState == EditState.Editing) {
            UpdateSelection ();

            if (Input.GetButtonDown ("Fire1")) {
                // -1 means the ray hit nothing, so clicks off the board are ignored.
                if (selectionX >= 0 && selectionY >= 0) {
                    SelectSquare (selectionX, selectionY);
                }
            }
        }
    }

    private void SelectSquare (int x, int y) {
        if (ChessBoardSquares[x, y] != null) {
            selectedSquare = ChessBoardSquares[x, y];
        } else {
            // An empty square clears the selection.
            selectedSquare = null;
        }
    }

    private void UpdateSelection () {
        if (!Camera.main) {
            return;
        }

        RaycastHit hit;
        if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, 25.0f, LayerMask.GetMask ("ChessPlane"))) {
            // Truncates the hit point to a cell; a hit at x 3.7, z 5.2 gives square (3,5).
            selectionX = (int)hit.point.x;
            selectionY = (int)hit.point.z;
        } else {
            selectionX = -1;
            selectionY = -1;
        }
    }

    public void ActivatePlayingMode () {
        editState = EditState.Playing;
    }

    public void ActivateEditMode () {
        editState = EditState.Editing;
    }
}
