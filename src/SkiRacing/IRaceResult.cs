/*
 * Carries one skier's race result on top of the shared RaceData fields, as a protobuf message
 * encoded in Base64. Serialize and TryLoad each build a runtime type model that registers this
 * class as a RaceData subtype, so the string produced on one side can be read back as IRaceResult
 * on the other. Settings are held as a private copy, and the device type is taken from the build
 * target when a result is created.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;
using Client.Screens;
using b;

namespace SkiRacing
{
    /// <summary>
    /// the raw physical data for the complete game, so it can be sent to the client
    /// </summary>
    [ProtoContract]
    public class IRaceResult : RaceData
    {
        /// <summary>
        /// Subtype field number inside the RaceData message. Writer and reader must use the same
        /// value, and it must not collide with a RaceData member tag.
        /// </summary>
        private const int SubTypeTag = 10;

        [ProtoMember(1)]
        public List<int> CheckpointTimes = new List<int>();

        [ProtoMember(4)]
        public int Penalties;

        [ProtoMember(5)]
        protected int TopJump;

        public int GetTopJump()
        {
            return TopJump;
        }

        public void SetTopJump(int value)
        {
            // TopJump is stored only when the inherited Kind is greater than zero; otherwise the
            // call is ignored.
            if (Kind > 0)
            {
                TopJump = value;
            }
        }

        [ProtoMember(6)]
        private SkierSettings m_skierSettings;

        public SkierSettings GetSettings()
        {
            return m_skierSettings;
        }

        public void SetSettings(SkierSettings value)
        {
            // Keeps a copy, so later changes to the caller's object do not reach this result. A
            // null argument fails inside the copy constructor.
            m_skierSettings = new SkierSettings(value);
        }

        [ProtoMember(3)]
        public int DeviceType;

        public enum DeviceTypes
        {
            DEFAULT,
            IPHONE,
            ANDROID
        }

        [ProtoMember(7)]
        public int Lap;


        public IRaceResult()
        {
        }

        public IRaceResult(RaceData.DataType type, int credit, TrackInfo track, SpeedInfo speedData, SkierSettings skierSettings)
            : base(type, credit, track, speedData)
        {
            SetSettings(skierSettings);
            
            switch (AppLog.GetBuildTarget())
            {
                case MagicBuildTarget.iPhone:
                    DeviceType = (int)DeviceTypes.IPHONE;
                    break;
                case MagicBuildTarget.Android:
                    DeviceType = (int)DeviceTypes.ANDROID;
                    break;
                default:
                    DeviceType = (int)DeviceTypes.DEFAULT;
                    break;
            }
        }

        /// <summary>
        /// Clears only the per-run values; settings, DeviceType and Lap are kept.
        /// </summary>
        override public void ResetFields()
        {
            base.ResetFields();

            CheckpointTimes.Clear();
            Penalties = 0;
            TopJump = 0;
        }

        /// <summary>
        /// serialize this race data to a string
        /// </summary>
        /// <returns></returns>
        override public string Serialize()
        {
            string result = SerializeToBase64(this, GetModel());
            // Logs the Base64 length divided by 1024, for example 3072 characters as 3kB.
            AppLog.Log(LogCat.PHYSICS, "RaceGameData size=" + result.Length / 1024.0f + "kB");
			return result;
        }

        override public string ToString()
        {
            string result = base.ToString();
            result += " CheckPointTimes.Count=" + CheckpointTimes.Count;
            return result;
        }

        /// <summary>
        /// deserialize a race data from a string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        static public bool TryLoad(string str, out IRaceResult result)
        {
            result = RaceData.CreateFromModel<IRaceResult>(str, GetModel());
            
            return (result != null);
        }

        static private RuntimeTypeModel GetModel()
        {
            // A fresh model is created on each call, so the subtype is registered again on every
            // serialize and load.
            RuntimeTypeModel model = TypeModel.Create();
			model[typeof(RaceData)].AddSubType(SubTypeTag, typeof(IRaceResult));
            return model;
        }
    }
}
