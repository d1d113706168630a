/*
 * Measures the time since the last SetTimestamp call. The clock is either b.AppLog.GetTime() or
 * Unity's Time.time, chosen at construction. GetElapsed before any SetTimestamp logs an error and
 * returns 0.
 */
using UnityEngine;

namespace Persistence {
    public class ElapsedTimer {
        private TimeBase mTimeBase;
        private double? mTimestamp;

        public ElapsedTimer(TimeBase timeBase) {
            this.mTimeBase = timeBase;
        }

        public double GetElapsed() {
            double? timestamp = this.mTimestamp;
            if (!timestamp.HasValue) {
                b.AppLog.Error("no timestamp set");
                return 0.0;
            }
            // If the stamp is 10.0 and the current time is 12.5, the result is 2.5.
            return this.GetCurrentTime() - this.mTimestamp.Value;
        }

        public void SetTimestamp() {
            this.mTimestamp = new double?(this.GetCurrentTime());
        }

        private double GetCurrentTime() {
            switch (this.mTimeBase) {
                case TimeBase.REALTIME:
                    return b.AppLog.GetTime();
                case TimeBase.GAMETIME:
                    return (double) Time.time;
            }
            // Any other TimeBase value logs an error and reads as time 0.
            b.AppLog.Error("invalid value in mTimeBase");
            return 0.0;
        }
    }
}
