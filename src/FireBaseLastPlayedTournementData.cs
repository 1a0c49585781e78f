/*
 * Holds the last tournament's result as plain strings; TornementManager matches endDate against
 * the server's short-date text and shows the winner's name, image and prize once it has ended.
 */
using UnityEngine;

public class FireBaseLastPlayedTournementData
{
    public string endDate;
    public string endTime;
    public string winnerId;
    public string winnerName;
    public string winnerImageUrl;
    public string winnerPrize;

    public FireBaseLastPlayedTournementData(string endDate, string endTime, string winnerId, string winnerName, string winnerImageUrl, string winnerPrize)
    {
        this.endDate = endDate;
        this.endTime = endTime;
        this.winnerId = winnerId;
        this.winnerName = winnerName;
        this.winnerImageUrl = winnerImageUrl;
        this.winnerPrize = winnerPrize;
    }
}
