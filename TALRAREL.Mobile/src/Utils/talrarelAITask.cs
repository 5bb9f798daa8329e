/*
 * A background task that only hands its run interval to the base class.
 */
using System;
namespace TALRAREL.Mobile.Utils
{
    internal class talrarelAITask : talrarelBackgroundTask
    {
        internal talrarelAITask(TimeSpan interval) : base(interval)
        {
        }
    }
}
