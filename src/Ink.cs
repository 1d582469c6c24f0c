/*
 * Point records that the device wrapper serializes to JSON. Ink carries x, y, pressure, a
 * stroke-end flag and a time string for each captured packet, while NoPressureInk carries only x,
 * y and the flag for decoded data. The DataMember names become the JSON keys and Order fixes their
 * sequence.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace MireLio
{
    /// <summary>
    /// Ink
    /// x,y paired point data
    /// </summary>
    [DataContract(Name = "Ink", Namespace = "")]
    public class Ink
    {
        [DataMember(Name = "x", Order = 1)]
        public int x;
        [DataMember(Name = "y", Order = 2)]
        public int y;
        [DataMember(Name = "pressure", Order = 3)]
        public int pressure;
        [DataMember(Name = "bStrokeEnd", Order = 4)]
        public bool bStrokeEnd;
        /// <summary>
        /// Text copied from the native per-point time string.
        /// </summary>
        [DataMember(Name = "Time", Order = 5)]
        public string Time;

        public Ink()
        {
            
        }
    }
    /// <summary>
    /// NoPressureInk
    /// x,y paired point data
    /// </summary>
    [DataContract(Name = "NoPressureInk", Namespace = "")]
    public class NoPressureInk
    {
        [DataMember(Name = "x", Order = 1)]
        public int x;
        [DataMember(Name = "y", Order = 2)]
        public int y;
        [DataMember(Name = "bStrokeEnd", Order = 3)]
        public bool bStrokeEnd;
        public NoPressureInk()
        {

        }
    }
    
}
