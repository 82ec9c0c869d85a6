/*
 * Abstract sign-in back end reached through currentSys, the single StaticBehaviour instance;
 * subclasses implement the account calls and keep the flag and username the IsSignedIn checks
 * read.
 */
using UnityEngine;
using Parse;


public abstract class SignInControl : StaticBehaviour<SignInControl>
{

    

    protected SignInControl() { }

    public static SignInControl currentSys
    {
        get
        {
            return StaticBehaviour<SignInControl>.instance;
        }
    }

    protected bool isSignedIn;
    
    protected string signedInUsername;
    protected string signedInID;

    public bool IsSignedIn()
    {
        return isSignedIn;
    }

    public bool IsSignedIn(string username)
    {
        // An exact string comparison, so a differently cased username gives false.
        return isSignedIn && username == signedInUsername;
    }

    public abstract void SignUp(string username, string pwd, SignInResult callback);
    public abstract void ForgotPassword(string username);

    public abstract void SignIn(string username, string pwd, SignInResult callback);

    public abstract void SignOut(SignInResult callback);

     
}
