/// <summary>
/// Callback shapes: a success flag and error text, the second also carrying data.
/// </summary>
public delegate void OnlineSaveAction(bool success, string error);

public delegate void OnlineDataAction(bool success, DBObject data, string error);
