/*
 * Defines protobuf-net contracts for a recorded race and converts it to and from Base64 strings.
 * Serialize stamps Version with CurrentVersion before writing. TryParse decodes the Base64 text,
 * deserializes it and rejects any record whose Version is below 1. Failures are logged instead of
 * thrown: parsing yields null and serializing yields an empty string.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.IO;
using UnityEngine;
using b;
using GameServer;

namespace Client.Screens {
    [ProtoContract]
    public class SpeedInfo {
        [ProtoMember(2)]
        public float Speed;

        public SpeedInfo() {
        }
    }

    [ProtoContract]
    public class TrackInfo {
        /// <summary>
        /// Name is wire member 1 and Edition is member 2. Both start as empty strings rather than
        /// null.
        /// </summary>
        [ProtoMember(2)]
        public string Edition = string.Empty;
        [ProtoMember(1)]
        public string Name = string.Empty;

        public TrackInfo() {
        }
    }

    [ProtoContract]
    public class RaceData {
        /// <summary>
        /// The chosen value is stored as an int in Kind. NONE (-1) is the value ResetFields leaves,
        /// and SetTopSpeed ignores any Kind of 0 or below.
        /// </summary>
        public enum DataType {
            DATATYPE_NONE = -1,
            DATATYPE_TRAINING = 0,
            DATATYPE_QUALIFYING = 1,
            DATATYPE_TOURNAMENT = 2,
            DATATYPE_TOURNAMENT_CLOSED = 3,
            DATATYPE_BROADCAST = 4,
            DATATYPE_CASH = 5,
            DATATYPE_QUANTITY = 6
        }
        private int version;
        /// <summary>
        /// This field is written only through SetTopSpeed, so the Kind rule there applies to every
        /// write made from this class.
        /// </summary>
        [ProtoMember(8)]
        protected int TopSpeed;
        public const int CurrentVersion = 1;
        [ProtoMember(4)]
        public int Credit;
        [ProtoMember(6)]
        public int Distance;
        [ProtoMember(7)]
        public int FinalTime;
        /// <summary>
        /// KeyEvents stays null after the parameterless constructor; ToString counts it as 0 events
        /// in that case.
        /// </summary>
        [ProtoMember(2)]
        public EventStream KeyEvents;
        [ProtoMember(3)]
        public int OperatingSystem;
        [ProtoMember(5)]
        public int PhysicsVersion;
        [ProtoMember(12)]
        public SpeedInfo SpeedData;
        [ProtoMember(11)]
        public TrackInfo Track;
        [ProtoMember(9)]
        public int Kind;

        public RaceData() {
        }

        /// <summary>
        /// Each new race gets its own empty EventStream for key events.
        /// </summary>
        public RaceData(DataType kind, int credit, TrackInfo track, SpeedInfo speedData) {
            this.Kind = (int) kind;
            this.Credit = credit;
            this.Track = track;
            this.SpeedData = speedData;
            this.KeyEvents = new EventStream();
        }

        public int GetTopSpeed() {
            return this.TopSpeed;
        }

        /// <summary>
        /// TopSpeed is stored only when Kind &gt; 0. For example, with Kind QUALIFYING (1),
        /// SetTopSpeed(250) stores 250; with TRAINING (0) or NONE (-1), the value is left
        /// unchanged.
        /// </summary>
        public void SetTopSpeed(int topSpeed) {
            if (this.Kind > 0) {
                this.TopSpeed = topSpeed;
            }
        }

        /// <summary>
        /// Version is wire member 1 and has a protected setter, so outside code cannot restamp it.
        /// </summary>
        [ProtoMember(1)]
        public int Version {
            get {
                return this.version;
            }

            protected set {
                this.version = value;
            }
        }

        public override string ToString() {
            string result = "RaceData:";
            int keyEventsCount = (this.KeyEvents != null) ? this.KeyEvents.GetStates().Count : 0;
            result = result + " KeyEventsCount=" + keyEventsCount;
            result = result + " OperatingSystem=" + this.OperatingSystem;
            result = result + " Credit=" + this.Credit;
            result = result + " PhysicsVersion=" + this.PhysicsVersion;
            result = result + " Distance=" + this.Distance;
            result = result + " FinalTime=" + this.FinalTime;
            result = result + " TopSpeed=" + this.GetTopSpeed();
            result = result + " DataType=" + this.Kind;
            return result;
        }

        /// <summary>
        /// SetTopSpeed(0) runs while Kind still holds its old value, so TopSpeed is cleared only if
        /// the previous Kind was above 0. Kind becomes NONE afterwards. KeyEvents, Track, SpeedData
        /// and Version are left untouched.
        /// </summary>
        public virtual void ResetFields() {
            this.OperatingSystem = (int) Application.platform;
            this.Credit = 0;
            this.PhysicsVersion = 0;
            this.Distance = 0;
            this.FinalTime = 0;
            this.SetTopSpeed(0);
            this.Kind = (int) DataType.DATATYPE_NONE;
        }

        /// <summary>
        /// Returns null when T is not a RaceData type or when data is null or empty. Otherwise it
        /// decodes the Base64 text and deserializes it with the given model, or with a fresh
        /// default model. Bad Base64 or malformed bytes are caught, logged as a warning and turned
        /// into null, as is a result that cannot be cast to T.
        /// </summary>
        protected static T CreateFromModel<T>(string data, RuntimeTypeModel model) where T : class {
            if (!typeof (RaceData).IsAssignableFrom(typeof (T)) || string.IsNullOrEmpty(data)) {
                return default(T);
            }
            RaceData raceData = null;
            try {
                byte[] buffer = Convert.FromBase64String(data);
                MemoryStream source = new MemoryStream(buffer);
                if (model == null) {
                    model = TypeModel.Create();
                }
                raceData = (RaceData) model.Deserialize(source, raceData, typeof (T));
            } catch (Exception ex) {
                AppLog.Warning(ex.Message);
                return default(T);
            }
            T t = raceData as T;
            if (t == null) {
                AppLog.Warning("CreateFromModel failed.");
                return default(T);
            }
            // A record with no version stored keeps Version 0 and is rejected here, together with
            // any other value below 1.
            if (raceData.Version >= 1) {
                return t;
            }
            AppLog.Warning("CreateFromModel wrong version: " + raceData.Version);
            return default(T);
        }

        /// <summary>
        /// Returns true only when CreateFromModel produced a record that passed every check,
        /// including the version check.
        /// </summary>
        public static bool TryParse(string data, out RaceData raceData) {
            raceData = CreateFromModel<RaceData>(data, null);
            return raceData != null;
        }

        /// <summary>
        /// This instance is stamped with CurrentVersion and then written, so its output parses back
        /// with Version 1. On any exception the error and any inner message are logged and an empty
        /// string is returned, which TryParse in turn rejects.
        /// </summary>
        protected string SerializeToBase64(RaceData raceData, RuntimeTypeModel model) {
            this.Version = CurrentVersion;
            if (model == null) {
                model = TypeModel.Create();
            }
            try {
                using (MemoryStream memoryStream = new MemoryStream()) {
                    model.Serialize(memoryStream, this);
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            } catch (Exception ex) {
                AppLog.Error("RaceData.CreateSerializedString failed:", ex, null);
                if (ex.InnerException != null) {
                    AppLog.Error("InnerException:\n" + ex.InnerException.Message, null);
                }
            }
            return string.Empty;
        }

        public virtual string Serialize() {
            return this.SerializeToBase64(this, null);
        }
    }
}
