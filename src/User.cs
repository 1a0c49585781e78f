using System;

/// <summary>
/// A Facebook or Google Play profile as the sign-in managers fill it.
/// </summary>
[Serializable]
public class User
{
    public string userName;
    public string userId;
    public string userEmail;
    public string userProfilePicture;
    public bool isConnected;
}
