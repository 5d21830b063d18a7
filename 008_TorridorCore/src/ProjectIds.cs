/*
 * Holds one fixed project Guid, parsed once when the type initializes.
 */
namespace Torridor.Core;

using System;

internal static class ProjectIds
{
    public static readonly Guid Meta = new("33d98e81-a7e8-479b-98c4-26d8996d6547");
}
