// Stand-in for the Firebase SDK core (Firebase, Firebase.Unity.Editor): the default app, the exception
// the services fail with, and the editor settings, which the stand-in keeps but does not need.
using System;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        private FirebaseApp() { }
    }

    public class FirebaseException : Exception
    {
        public int ErrorCode { get; }

        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { }
        public static void SetEditorP12FileName(this FirebaseApp app, string fileName) { }
        public static void SetEditorServiceAccountEmail(this FirebaseApp app, string email) { }
        public static void SetEditorP12Password(this FirebaseApp app, string password) { }
    }
}
