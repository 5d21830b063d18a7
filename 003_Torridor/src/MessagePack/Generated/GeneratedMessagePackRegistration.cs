/*
 * Hands GeneratedMessagePackFormatterFactory.Instance to SourceGeneratedFormatterFactory for each
 * of the four entity types when the module is initialized, with no explicit call needed.
 */
#nullable enable
using System.Runtime.CompilerServices;

namespace MessagePack.Generated
{
    internal static class GeneratedMessagePackRegistration
    {
        /// <summary>
        /// ModuleInitializer makes the runtime run Register once when this module is initialized.
        /// Each type listed here must also be matched in the factory, which returns null for types
        /// it does not know.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.DirectoryModel.Entities.PluginListing>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.DirectoryModel.Entities.Project>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.DirectoryModel.Entities.ProjectMembersLink>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
            global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.DirectoryModel.Entities.User>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        }
    }
}
