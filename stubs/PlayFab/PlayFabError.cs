// Stand-in for PlayFab's client SDK (PlayFab): the error a failed call answers with, its codes, and the
// title settings.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PlayFab.Internal;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Success = 0,
        Unknown,
        InvalidParams,
        InvalidTitleId,
        NotAuthenticated,
        AccountNotFound,
        InvalidUsernameOrPassword,
        UsernameNotAvailable,
        EmailAddressNotAvailable,
        InvalidFacebookToken,
        InvalidGoogleToken,
        ItemNotFound,
        WrongPrice,
        InsufficientFunds,
        InvalidVirtualCurrency,
        StoreNotFound,
        InvalidReceipt,
        ReceiptAlreadyUsed,
        ServiceUnavailable
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        /// <summary>The call, the message and each detail on a line of its own.</summary>
        public string GenerateErrorReport()
        {
            var report = new StringBuilder();
            report.Append(ApiEndpoint).Append(": ").Append(ErrorMessage);
            if (ErrorDetails != null)
                foreach (var detail in ErrorDetails)
                    report.Append('\n').Append(detail.Key).Append(": ").Append(string.Join(", ", detail.Value ?? Enumerable.Empty<string>()));
            return report.ToString();
        }

        public override string ToString() => "PlayFabError " + Error + " (HTTP " + HttpCode + " " + HttpStatus + ") " + GenerateErrorReport();
    }

    public static class PlayFabSettings
    {
        /// <summary>The title of the data file; back to it on Engine.Reset.</summary>
        public static string TitleId
        {
            get => PlayFabBackend.ClientTitleId;
            set => PlayFabBackend.ClientTitleId = value;
        }
    }
}
