/*
 * Declares a field type for MessagePack serialization, where only Key is required and the other
 * properties may stay at their defaults.
 */
using MessagePack;
using System.Drawing;

namespace Torridor.Data.Guest
{
    [MessagePackObject]
    public class FieldTypeDeclaration
    {
        /// <summary>
        /// Each Key number fixes a property's serialized position, so renumbering breaks data
        /// already written.
        /// </summary>
        [Key(0)]
        public required string Key { get; init; }

        [Key(1)]
        public string? Name { get; init; }

        [Key(2)]
        public string? Icon { get; init; }

        [Key(3)]
        public int SizeInBytes { get; init; }

        [Key(4)]
        public bool SupportsSorting { get; init; }

        [Key(5)]
        public string? Description { get; init; }
    }
}
