/*
 * Pairs a LighthouseUniverse with a ChaperoneUniverse. The parameterless constructor leaves both
 * null until they are assigned.
 */
using System;

namespace Valve.VR.Model
{
    [Serializable]
    public class UniverseData
    {
        public UniverseData()
        {
        }

        public UniverseData(LighthouseUniverse lu, ChaperoneUniverse cu)
        {
            LighthouseUniverse = lu;
            ChaperoneUniverse = cu;
        }

        public LighthouseUniverse LighthouseUniverse { get; set; }
        public ChaperoneUniverse ChaperoneUniverse { get; set; }
    }
}
