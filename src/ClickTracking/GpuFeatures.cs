/*
 * Holds two GPU capability flags as a data contract. Both are set once by the constructor, and the
 * private setters keep other code from changing them.
 */
using System.Runtime.Serialization;

namespace Eltador.RendererHost.ClickTracking
{
    [DataContract]
    public class GpuFeatures
    {
        [DataMember]
        public bool IsHardwareRaytracingSupported { get; private set; }

        [DataMember]
        public bool IsDlssSpported { get; private set; }

        public GpuFeatures(bool isHardwareRaytracingSupported, bool isDlssSpported)
        {
            IsHardwareRaytracingSupported = isHardwareRaytracingSupported;
            IsDlssSpported = isDlssSpported;
        }
    }
}
