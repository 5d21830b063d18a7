/*
 * Pairs a localization text id with its string arguments for MessagePack serialization.
 */
using MessagePack;
using System.Diagnostics.CodeAnalysis;

namespace Torridor.Data.Localization
{
    [MessagePackObject]
    public record struct Text
    {
        /// <summary>
        /// Because this constructor sets both required members, callers can use it without an
        /// object initializer.
        /// </summary>
        [SetsRequiredMembers]
        public Text(string id, string[] arguments)
        {
            Id = id;
            Arguments = arguments;
        }

        [Key(0)]
        public required string Id { get; init; }

        [Key(1)]
        public required string[] Arguments { get; init; }
    }
}
