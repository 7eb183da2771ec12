// Stands in for Firebase (app dependencies and Cloud Messaging): dependencies are always
// Available, and no message or token ever arrives (the events keep no handlers).
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available = 0,
        UnavailableOther = 7
    }

    public sealed class FirebaseApp
    {
        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }

        public static Task<DependencyStatus> FixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging
    {
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived { add { } remove { } }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
    }
}
