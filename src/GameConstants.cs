/*
 * Keeps shared key strings in a nested static class: a PlayerPrefs key, PlayFab title-data and
 * statistic names, and the tournament room name and state words.
 */
using UnityEngine;

public class GameConstants : MonoBehaviour
{
    public static class Values
    {


        public static string PlayerPrefs_lastGameRoomId = "lastGameRoomId";

        public static string playFabData_ChessGameMaxTime = "ChessGameMaxTime";


        /// <summary>
        /// TornementManager requests these three title-data keys and parses the last two as
        /// integers, so their stored values must be numeric.
        /// </summary>
        public static string playFabData_TornementStartTime = "TornementStartTime";
        public static string playFabData_TournementDayOfTheWeek = "TournementDayOfTheWeek";
        public static string playFabData_tornementOnlineTimeInMinutes = "tornementOnlineTimeInMinutes";

        public static string playFabData_LastGameVersion = "LastGameVersion";

        public static string playFabStatisticName_TokenCollectors = "TokenCollectors";
        public static string playFabStatisticName_WinsLeaderBoard = "WinsLeaderBoard";

        public static string challange_TournamentRoomName = "Challenge";
        public static string challange_Started = "Started";
        public static string challange_Ended = "Ended";
	}
}
