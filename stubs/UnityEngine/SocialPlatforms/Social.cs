// Stands in for Unity's engine (UnityEngine.Social, UnityEngine.SocialPlatforms): nobody is signed in unless a platform is set.
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    // The engine's own platform: the local user never signs in.
    internal sealed class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "Authentication is not available.");
        public bool authenticated => false;
        public bool underage => false;
        public string userName => "";
        public string id => "0";
        public bool isFriend => false;
        public UserState state => UserState.Offline;
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform s_Active;
        public static ISocialPlatform Active { get => s_Active ??= new LocalPlatform(); set => s_Active = value; }
        public static ILocalUser localUser => Active.localUser;
    }
}
