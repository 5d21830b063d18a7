/*
 * Builds the MessagePack formatters for the four generated entity structs, through a single shared
 * instance. The generic CreateFormatter matches the requested type against PluginListing, Project,
 * ProjectMembersLink and User. On a match it returns a new EntityWireFormatter closed over the
 * caller's buffer types; for any other type it returns null. The overload that takes the buffer
 * types as Type values always returns null. GeneratedMessagePackRegistration hands this instance
 * over for the same four types.
 */
#nullable enable
using MessagePack;
using MessagePack.Formatters;

namespace MessagePack.Generated
{
    internal sealed class GeneratedMessagePackFormatterFactory : MessagePackFormatterFactory
    {
        public static readonly GeneratedMessagePackFormatterFactory Instance = new GeneratedMessagePackFormatterFactory();

        private GeneratedMessagePackFormatterFactory()
        {
        }

        public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(System.Type type)
        {
            if (type == typeof(global::Torridor.DirectoryModel.Entities.PluginListing))
                return new global::Torridor.DirectoryModel.Entities.PluginListing.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            if (type == typeof(global::Torridor.DirectoryModel.Entities.Project))
                return new global::Torridor.DirectoryModel.Entities.Project.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            if (type == typeof(global::Torridor.DirectoryModel.Entities.ProjectMembersLink))
                return new global::Torridor.DirectoryModel.Entities.ProjectMembersLink.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            if (type == typeof(global::Torridor.DirectoryModel.Entities.User))
                return new global::Torridor.DirectoryModel.Entities.User.EntityWireFormatter<TWriteBuffer, TReadBuffer>();
            return null;
        }

        public override object? CreateFormatter(System.Type writeBufferType, System.Type readBufferType, System.Type valueType)
        {
            return null;
        }
    }
}
