/// <summary>
/// How the HockeyApp SDK identifies the user, in the order of the native SDK's identification types.
/// </summary>
public enum HockeyAppAuthenticatorType {
	Anonymous,
	HockeyAppEmail,
	HockeyAppUser,
	Device,
	WebAuth
}
