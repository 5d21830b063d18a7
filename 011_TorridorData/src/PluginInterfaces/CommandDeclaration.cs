using MessagePack;
using System;

namespace Torridor.Data.PluginInterfaces
{
    /// <summary>
    /// Keys are positional on the wire, so new members need fresh key numbers after five.
    /// </summary>
    [MessagePackObject]
    public class CommandDeclaration
    {
        [Key(0)]
        public required string Key { get; init; }

        [Key(1)]
        public required string Name { get; init; }

        [Key(2)]
        public string? Icon { get; init; }

        /// <summary>
        /// Guid.Empty is the default when no type is bound.
        /// </summary>
        [Key(3)]
        public Guid BoundType { get; init; }

        /// <summary>
        /// Type of input, for a prompt popup that needs to come up.
        /// </summary>
        [Key(4)]
        public Guid Input { get; init; }

        /// <summary>
        /// Requires higher permissions
        /// </summary>
        [Key(5)] 
        public bool Restricted { get; init; }
    }
}
