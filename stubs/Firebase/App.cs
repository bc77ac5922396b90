// Stand-in for the Firebase app object and its editor extension (Firebase, Firebase.Unity.Editor), written for this project: nothing to configure, so both are no-ops.
namespace Firebase
{
	public sealed class FirebaseApp
	{
		static readonly FirebaseApp instance = new FirebaseApp();

		public static FirebaseApp DefaultInstance { get { return instance; } }
	}
}

namespace Firebase.Unity.Editor
{
	public static class FirebaseEditorExtensions
	{
		public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
		{
		}
	}
}
