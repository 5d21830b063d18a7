/*
 * Holds one edit to a keyed model, giving its kind, its target Guid and a string payload,
 * serialized by MessagePack under keys 0 to 3.
 */
using MessagePack;
using System;

namespace Torridor.Data.Model
{
    [MessagePackObject]
    public struct ModelEdit
    {
        [Key(0)]
        public string ModelKey { get; set; }

        [Key(1)]
        public ModelEditKind Kind { get; set; }

        [Key(2)]
        public Guid TargetId { get; set; }

        [Key(3)]
        public string Payload { get; set; }
    }
}
