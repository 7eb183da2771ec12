// Stands in for GooglePlayGames.BasicApi (achievement record, client configuration) and
// GooglePlayGames.OurUtils (Status, named only by src's Result interface). The configuration
// holds nothing; Status has no members.
using System;

namespace GooglePlayGames.BasicApi
{
    public class Achievement
    {
        public string Id { get; set; }
        public bool IsIncremental { get; set; }
        public bool IsUnlocked { get; set; }
        public int CurrentSteps { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    public class Status
    {
    }
}
