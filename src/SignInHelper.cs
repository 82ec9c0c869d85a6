/// <summary>
/// Marks the scene's sign-in helper object; PlayerControl checks that one is present.
/// </summary>
public class SignInHelper : BehaviourBase
{
}
