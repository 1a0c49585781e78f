using System;

/// <summary>
/// A player of the room or game as NetworkManager and MultiplayerGameManager keep it: the PlayFab
/// profile, the Photon player, the colour, the ready flag and the remaining bets and power-ups.
/// </summary>
[Serializable]
public class NetworkPlayer
{
    public PlayFabUser playfabUser;
    public PhotonPlayer photonPlayer;

    public bool isPlayerWhite;
    public bool isReadyToStartTheGame;
    public bool isSpectator;

    public int nbrOfRemainingBets;
    public int nbrOfRemainingPowerUp;

    public bool IsMe()
    {
        return photonPlayer != null && PhotonNetwork.player != null && photonPlayer.UserId == PhotonNetwork.player.UserId;
    }
}
