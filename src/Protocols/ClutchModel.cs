/*
 * Computes a torque from an input amount using stored settings. Engage stores the settings and
 * Disengage clears them, after which ComputeTorque returns 0.
 */
using UnityEngine;
//物理学相关
using Jitter;

namespace Protocols
{
    /// <summary>
    /// 车轮刹车装置类型
    /// </summary>
    public class ClutchModel
    {
        public bool isEngaged = true;
        private ClutchSettings settings = null;

        public ClutchModel() { }
        public float ComputeTorque(float input, float speed)
        {
            if (settings != null)
            {
                // Example with the defaults, maxTorque 4000 and slipFactor 0.6, at input 0.5: the
                // result is 2400 when isEngaged is true and 1600 (factor 0.4) when it is false.
                float factor = !this.isEngaged ? (1f - settings.slipFactor) : settings.slipFactor;
                return settings.maxTorque * 2f //最大刹车力
                    * factor
                    * input;
            }
            return 0f;
        }
        public bool Disengage()
        {
            settings = null;
            return true;
        }
        public bool Engage(ClutchSettings value) { settings = value; return true; }
    }

    /// <summary>
    /// 刹车装置参数
    /// </summary>
    public class ClutchSettings
    {
        public float slipFactor = 0.6f;
        public float maxTorque = 4000;
        public ClutchSettings() { }
    }
}
