/*
 * Pairs a text reason with an AvailabilityType value, serialized by MessagePack as a two-element
 * array.
 */
using MessagePack;

namespace Torridor.Data
{
    [MessagePackObject]
    public struct Availability
    {
        [Key(0)]
        public string GreyedOutReason { get; set; }
        [Key(1)]
        public AvailabilityType AvailabilityType { get; set; }
    }
}
