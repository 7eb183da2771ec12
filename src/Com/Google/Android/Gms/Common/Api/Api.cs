/*
 * Result exposes a Status; ResultCallback receives one result type through onResult.
 */
using GooglePlayGames.OurUtils;

namespace Com.Google.Android.Gms.Common.Api
{
    public interface Result
    {
        Status getStatus();
    }

    public interface ResultCallback<R> where R : Result
    {
        void onResult(R result);
    }
}
