/*
 * Signs users up, in and out through Parse and copies the result into the base class's signed-in
 * state. Each Parse Task is polled to completion from a coroutine on the instance, so callbacks
 * run during a Unity frame.
 */
using UnityEngine;
using System.Collections;
using System;

using Parse;
using System.Threading.Tasks;

public class ParseSignIn : SignInControl
{
	#region overrides

	public override void SignUp(string username, string pwd, SignInResult callback)
	{
		// The username is also used as the email, so the address given on sign-up is the one used
		// for password resets.
		ParseUser user = new ParseUser()
		{
			Username = username,
			Email = username,
			Password = pwd
		};

		Task signUpTask = user.SignUpAsync();
		WaitForTaskCompleteInFrame(signUpTask, () =>
		{
			if (signUpTask.IsFaulted || signUpTask.IsCanceled)
			{
				DebugExtras.LogWarning("Error signing user up " + user.Username);
				if (callback != null)
					callback(false, string.Empty, signUpTask.Exception.Message);

			}
			else
			{
				// Unless the saver allows public reading, the new user's ACL is limited to that
				// user; this save is not awaited and its outcome is not checked.
				if (!((ParseSaver)OnlineSaver.currentSaver).userPublicRead)
				{
					user.ACL = new ParseACL(user);
					user.SaveAsync();
				}

				SetSignedIn(true, user.Username, user.ObjectId);
				if (callback != null)
					callback(true, user.ObjectId, string.Empty);

			}
		});

	}

	public override void ForgotPassword(string username)
	{
		ParseUser.RequestPasswordResetAsync(username);
	}

	public override void SignIn(string username, string pwd, SignInResult callback)
	{
		Task<ParseUser> logInTask = ParseUser.LogInAsync(username, pwd);
		WaitForTaskCompleteInFrame(logInTask, () =>
		{
			if (logInTask.IsFaulted || logInTask.IsCanceled)
			{
				DebugExtras.LogWarning("Error signing user in " + username);
				if (callback != null)
					callback(false, string.Empty, logInTask.Exception.Message);

			}
			else
			{
				// Uses the ObjectId from CurrentUser, which the successful login has set.
				SetSignedIn(true, username, ParseUser.CurrentUser.ObjectId);
				if (callback != null)
					callback(true, ParseUser.CurrentUser.ObjectId, string.Empty);
			}
		});

	}

	public override void SignOut(SignInResult callback)
	{
		if (ParseUser.CurrentUser != null)
			ParseUser.LogOut();
		// Local signed-in state is cleared even when no Parse user was logged in.
		SetSignedIn(false, null, null);
	}

	#endregion

	#region utils
	void SetSignedIn(bool signedIn, string username, string id)
	{
		isSignedIn = signedIn;
		signedInUsername = username;
		signedInID = id;
	}


	static void WaitForTaskCompleteInFrame(Task task, Action onComplete)
	{
		instance.StartCoroutine(((ParseSignIn)instance)._WaitForTaskCompleteInFrame(task, onComplete));
	}

	IEnumerator _WaitForTaskCompleteInFrame(Task task, Action onComplete)
	{
		while(!task.IsCompleted)
			yield return 0;

		if (onComplete != null)
			onComplete();

	}

	#endregion
}
