/*
 * Event record serialized into JSON arrays by the device wrapper, holding an event type, a Base64
 * payload under the key Image and its length under ImageLength.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace MireLio
{
    /// <summary>
    /// PPSignEvent
    /// </summary>
    [DataContract(Name = "PPSignEvent", Namespace = "")]
    public class PPSignEvent
    {
        [DataMember(Name = "EventType", Order = 1)]
        public EventType type;
        [DataMember(Name = "Image", Order = 2)]
        public String base64Image;
        [DataMember(Name = "ImageLength", Order = 3)]
        public int base64ImageLength;
        public PPSignEvent()
        {

        }
    }
}
