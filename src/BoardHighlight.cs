/*
 * Draws square overlays on the board from move lists. A pool of highlight objects is reused; each
 * overlay is placed at a square's centre and tinted through its material according to whether the
 * move is a capture, unsafe or a castle. A separate single object marks the selected piece or a
 * move's origin. Callers reach the component through the static Instance set in Awake, so calls
 * made before Awake runs find Instance null.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardHighlight : MonoBehaviour
{
    public GameObject highlightPrefab;
    List<GameObject> highlights;
    public GameObject selectedPieceHighlight;
    public Color pieceInDangerColor, originalHighlightColor;
    public Texture dangerousPlaceTexture;

    [Header("Activate Highlights")]
    public bool enablePieceInDangerHighlight;
    public bool enableHighLightAllowedMoves;
    public bool enableCastleMoveHightLight;

    public static BoardHighlight Instance { get; set; }

    private void Awake()
    {
        Instance = this;
        highlights = new List<GameObject>();
    }


    /// <summary>
    /// Returns the first inactive pooled overlay, or instantiates and registers a new one when all
    /// are active, so the pool only grows.
    /// </summary>
    GameObject GetHighLightObject ()
    {
        GameObject go = highlights.Find(g => !g.activeSelf);
  
        if (go == null)
        {
            go = Instantiate(highlightPrefab);
            highlights.Add(go);
        }
        return go;
    }

    public void HighLightAllowedMoves(List<PossibleMove> possibleMovesList)
    {
        // With both switches off, nothing is drawn.
        if(!enableHighLightAllowedMoves && !enableCastleMoveHightLight)
        {
            return;
        }

        for (var i = 0; i < possibleMovesList.Count; i++)
        {
            // When the castle switch is on, only castle entries are drawn, even if the
            // allowed-moves switch is also on.
            if(enableCastleMoveHightLight && !possibleMovesList[i].isCastleMove)
            {
                continue;
            }

            GameObject go = GetHighLightObject();
            go.SetActive (true);
            // Board square (x, y) maps to world x+0.5 and z+0.5, the square's centre, and the
            // overlay keeps its own height. Square (3,5) lands at (3.5, h, 5.5).
            go.transform.position = new Vector3(possibleMovesList[i].position.x + 0.5f, go.transform.position.y, possibleMovesList[i].position.y + 0.5f);

            // Renderer.material gives this object its own material instance, so tinting one
            // overlay does not recolour the others.
            Material m = go.GetComponent<Renderer>().material;
            if (!possibleMovesList[i].isSafe && !possibleMovesList[i].isCastleMove)
            {
                m.mainTexture = dangerousPlaceTexture;
                m.color = pieceInDangerColor;

                // The danger texture is turned 0 or 180 degrees about the vertical axis, so its
                // orientation follows the side the camera views from.
                if (CameraSizeAndPositionManager.Instance.IsCamInWhiteDirection)
                { 
                    go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, 0, go.transform.eulerAngles.z);
                }
                else
                {
                    go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, 180, go.transform.eulerAngles.z);
                }
            }
            else
            {
                m.mainTexture = null; 
                m.color = originalHighlightColor;
            }

            // The capture colour is applied last and overrides the colour chosen above, while any
            // danger texture set above stays.
            if (possibleMovesList[i].isContainOpponentPiece)
            {
                m.color = pieceInDangerColor;
            }
        }
        
    }

    public void HighLightDangerousPosition(Vector2 position)
    {
        if(!enablePieceInDangerHighlight)
        {
            return;
        }

        GameObject go = GetHighLightObject();
        go.SetActive(true);
        go.transform.position = new Vector3(position.x + 0.5f, go.transform.position.y, position.y + 0.5f);

        Material m = go.GetComponent<Renderer>().material;
        m.mainTexture = dangerousPlaceTexture;
        m.color = pieceInDangerColor; 
        
        if (CameraSizeAndPositionManager.Instance.IsCamInWhiteDirection)
        {
            go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, 0, go.transform.eulerAngles.z);
        }
        else
        {
            go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, 180, go.transform.eulerAngles.z);
        }
    } 

    /// <summary>
    /// Only pooled overlays are hidden. selectedPieceHighlight stays on until
    /// TurnOffSelectedChessManHighlight is called.
    /// </summary>
    public void HideHighLights()
    {
        foreach (GameObject go in highlights)
        {
            go.SetActive(false);
        }
    }

    public void TurnOnSelectedChessManHighlight(int x, int y)
    {
        selectedPieceHighlight.transform.position = new Vector3(x + 0.5f, selectedPieceHighlight.transform.position.y, y + 0.5f);
        selectedPieceHighlight.SetActive(true);
    }

    public void TurnOffSelectedChessManHighlight()
    {
        selectedPieceHighlight.SetActive(false);
    }

    public void HighLightFromToPos(Vector2 fromPos, Vector2 toPos)
    {
        // The destination square gets a plain pooled overlay with no texture.
        GameObject go = GetHighLightObject();

        Material m = go.GetComponent<Renderer>().material;

        go.SetActive(true);
        go.transform.position = new Vector3(toPos.x + 0.5f, go.transform.position.y, toPos.y + 0.5f);
        m.mainTexture = null;
        m.color = originalHighlightColor;

        // The origin reuses the selected-piece marker, which moves that marker off any currently
        // selected piece.
        go = selectedPieceHighlight; 
        go.SetActive(true);
        go.transform.position = new Vector3(fromPos.x + 0.5f, go.transform.position.y, fromPos.y + 0.5f);

    }

}
