/// <summary>
/// Callback shape for a sign-in outcome: success flag, user ID and error text.
/// </summary>
public delegate void SignInResult(bool success, string userID, string error);
