/*
 * Places the main camera and the scene so the board is seen from white's side or from black's
 * side, and sizes a UI panel beside the board. Start records the camera's starting position and
 * applies the white view. Each view method returns the camera to that recorded position and shifts
 * it sideways. It then turns the camera, the light and the active pieces to a fixed yaw and swaps
 * which side letter is shown. ChangeCamDirection switches between the two views using
 * isCamInWhiteDirection. The view methods need Start to have run first, because cam and
 * startCamPos are only set there.
 */
using UnityEngine;

public class CameraSizeAndPositionManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so it holds whichever instance woke last.
    /// </summary>
    public static CameraSizeAndPositionManager Instance;
    [SerializeField] private RectTransform UiRectTransform;
    [SerializeField] private RectTransform uiCanvas;
    public Transform directionalLight;
    public GameObject whitePlayerLetter;
    public GameObject blackPlayerLetter;
    public bool updateToggle;

    /// <summary>
    /// Camera position captured once in Start; each view change starts again from it, so the
    /// sideways shifts never pile up.
    /// </summary>
    private Vector3 startCamPos;
    private Camera cam;
    /// <summary>
    /// True after the white view is applied and false after the inverse view; it starts true to
    /// match the view that Start applies.
    /// </summary>
    private bool isCamInWhiteDirection = true;
    public bool IsCamInWhiteDirection { get { return isCamInWhiteDirection; } }

    private void Awake () {
        Instance = this;
    }

    void Start () {
        cam = Camera.main;
        startCamPos = cam.transform.position;
        UpdateCameraPositionToBoardposition ();
        UpdateUiSize ();
    }


    public void UpdateCameraPositionToBoardposition () {
        // Resetting to the start position first makes the shift below relative to a fixed origin,
        // so repeated calls give the same result.
        cam.transform.position = startCamPos;
        Vector3 screenZeroPoint = cam.ScreenToWorldPoint (Vector3.zero);
        // The new x is the distance from the camera to the world point under the bottom-left
        // screen corner. For example, a camera at x 4 with that corner at world x -3 moves to x 7,
        // which shifts the corner by +3 onto world x 0. Abs keeps the result positive.
        cam.transform.position = new Vector3 (
            Mathf.Abs (cam.transform.position.x - screenZeroPoint.x),
            cam.transform.position.y,
            cam.transform.position.z);

        // Yaw 0 is the white view and the inverse view uses 180; pitch and roll are kept.
        cam.transform.eulerAngles = new Vector3 (
            cam.transform.eulerAngles.x,
            0,
            cam.transform.eulerAngles.z);

        // This light yaw (325) and the inverse view's light yaw (145) differ by 180, so the
        // lighting turns with the camera.
        directionalLight.eulerAngles = new Vector3 (
            directionalLight.eulerAngles.x,
            325,
            directionalLight.eulerAngles.z);

        whitePlayerLetter.SetActive (true);
        blackPlayerLetter.SetActive (false);

        // Only pieces listed in activeChessman at the time of the call are turned to match the
        // camera's yaw.
        for (int i = 0 ; i < BoardManager.Instance.activeChessman.Count ; i++) {
            BoardManager.Instance.activeChessman[i].transform.eulerAngles = new Vector3 (
            BoardManager.Instance.activeChessman[i].transform.eulerAngles.x,
            0,
            BoardManager.Instance.activeChessman[i].transform.eulerAngles.z);
        }
        isCamInWhiteDirection = true;
    }

    public void UpdateCameraPositionToBoardpositionInverse () {
        cam.transform.position = startCamPos;
        // Uses the screen point at x = pixelWidth - pixelHeight instead of 0. For example, a
        // 1920x1080 screen gives x 840, the left edge of a square as wide as the screen is tall,
        // at the right side.
        Vector3 screenZeroPoint = cam.ScreenToWorldPoint (new Vector3 (cam.pixelWidth - cam.pixelHeight, 0, 0));
        // There is no Abs here: the new x is the camera x minus that point's world x, taken as it
        // is.
        cam.transform.position = new Vector3 (
            cam.transform.position.x - screenZeroPoint.x,
            cam.transform.position.y,
            cam.transform.position.z);

        cam.transform.eulerAngles = new Vector3 (
            cam.transform.eulerAngles.x,
            180,
            cam.transform.eulerAngles.z);

        directionalLight.eulerAngles = new Vector3 (
            directionalLight.eulerAngles.x,
            145,
            directionalLight.eulerAngles.z);

        whitePlayerLetter.SetActive (false);
        blackPlayerLetter.SetActive (true);

        for (int i = 0 ; i < BoardManager.Instance.activeChessman.Count ; i++) {
            BoardManager.Instance.activeChessman[i].transform.eulerAngles = new Vector3 (
            BoardManager.Instance.activeChessman[i].transform.eulerAngles.x,
            180,
            BoardManager.Instance.activeChessman[i].transform.eulerAngles.z);
        }
        isCamInWhiteDirection = false;
    }

    /// <summary>
    /// Chooses by the flag, so the toggle stays correct only while views are changed through these
    /// two methods.
    /// </summary>
    public void ChangeCamDirection () {
        if (isCamInWhiteDirection) {
            UpdateCameraPositionToBoardpositionInverse ();
        } else {
            UpdateCameraPositionToBoardposition ();
        }
    }

    private void UpdateUiSize () {
        // Moves the panel's left edge in by the canvas height. For example, on a 1920x1080 canvas
        // with anchors spanning its width, the panel keeps the right 840 units and leaves a square
        // 1080 wide on the left.
        UiRectTransform.offsetMin = new Vector2 (uiCanvas.rect.height, UiRectTransform.offsetMin.y);
    }

    private void DisplayCameraData () {
        Debug.Log ("cam.aspect : " + cam.aspect);
        Debug.Log ("cam.pixelHeight : " + cam.pixelHeight);
        Debug.Log ("cam.pixelWidth : " + cam.pixelWidth);
        Debug.Log ("cam.pixelRect : " + cam.pixelRect);

        Vector3 screenZeroPoint = cam.ScreenToWorldPoint (Vector3.zero);  // 0 in screen space (width, height) is (cam.pixelWidth; cam.pixelHeight) => convert 0 in world space
        Vector3 squareLeftPos = cam.WorldToScreenPoint (new Vector3 (8, 0, 0));  // position of the 8eme square in right on the board in world space to screen space

        Debug.Log ("cam.ScreenToWorldPoint : " + screenZeroPoint);
        Debug.Log ("cam.WorldToScreenPoint : " + squareLeftPos);
        // Screen width to the right of world point (8,0,0), logged as the UI size.
        Debug.Log ("Ui Size : " + (cam.pixelWidth - squareLeftPos.x));
        Debug.Log ("Ui rect : " + UiRectTransform.rect);
    }
}
