/*
 * Describes a payment record whose fields map to explicit JSON names, with helpers that convert
 * its State enum to and from the lowercase names it uses.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class FirebaseTransaction
{
    /// <summary>
    /// The constructor does not set this and it has no JsonProperty name, so it starts as pending,
    /// the enum's zero value.
    /// </summary>
    public State state;

    [JsonProperty("userId")]
    public string userId;

    [JsonProperty("userName")]
    public string userName;

    [JsonProperty("price")]
    public int price;

    [JsonProperty("paymentType")]
    public string paymentType;

    [JsonProperty("paymentId")]
    public string paymentId;

    [JsonProperty("paymentState")]
    public string paymentState;

    public FirebaseTransaction(string userId, string userName, int price, string paymentType, string paymentId, string paymentState)
    {
        this.userId = userId;
        this.userName = userName;
        this.price = price;
        this.paymentType = paymentType;
        this.paymentId = paymentId;
        this.paymentState = paymentState;
    }
    
   
    
    public enum State {
        pending,
        approved,
        canceled
    }

    /// <summary>
    /// Returns the member name via nameof, so approved gives "approved"; any value outside the
    /// three members falls back to "pending".
    /// </summary>
    public static string StateToString(State state)
    {
        switch (state)
        {
            case State.pending:
                return nameof(State.pending);
            case State.canceled:
                return nameof(State.canceled);
            case State.approved:
                return nameof(State.approved);
            default:
                return nameof(State.pending);
        }
    }
    
    /// <summary>
    /// Matches exact, case-sensitive text only: null, "Approved" or any unknown string yields
    /// pending, so only defined members survive a round trip through StateToString unchanged.
    /// </summary>
    public static State StringToState(string state)
    {
        switch (state)
        {
            case "pending":
                return State.pending;
            case "canceled":
                return State.canceled;
            case "approved":
                return State.approved;
            default:
                return State.pending;
        }
    }
}
