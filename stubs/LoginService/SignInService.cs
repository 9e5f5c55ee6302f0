// Stand-in for the maker's sign-in service (the account server that hands a player the PlayerId and SecretKey the
// game signs in with). It is not rebuilt: every sign-in is answered at once with "offline", and the game carries on
// in its own offline mode.
using System;

namespace LoginService
{
	public class SignInResult
	{
		public bool Success;
		public int ErrorCode;
		public string Error;
		public string PlayerId;
		public string SecretKey;
	}

	public static class SignInService
	{
		public const int ErrorOffline = 1;

		public static void SignIn(string playerId, string secretKey, Action<SignInResult> onResult)
		{
			SignInResult result = new SignInResult();
			result.Success = false;
			result.ErrorCode = ErrorOffline;
			result.Error = "offline";
			onResult(result);
		}
	}
}
