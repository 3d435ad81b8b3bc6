/*
 * Decides once, at construction, whether soft particles are used: they need shader level 30 or
 * higher, and a PowerVR SGX device whose name ends in a model number below 543, such as SGX 540,
 * turns them off. Names without a parsable number keep the shader-level result.
 */
using UnityEngine;

namespace BookPlayer {
    public class QualityManager {

        public bool softParticlesEnabled { get; protected set; }

        public QualityManager()
        {
            //soft particles
            softParticlesEnabled = SystemInfo.graphicsShaderLevel >= 30; //shader model 3.0
            if (SystemInfo.graphicsDeviceName.ToLower().IndexOf("powervr sgx") >= 0)
            {
                string v = SystemInfo.graphicsDeviceName.ToLower().Trim().Replace("powervr sgx", string.Empty).Trim();
                int model = 0;
                if (int.TryParse(v, out model))
                {
                    if (model < 543)
                    {
                        softParticlesEnabled = false;
                    }
                }
            }
        }
    }

}
