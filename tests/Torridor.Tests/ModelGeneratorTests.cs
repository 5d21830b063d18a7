using Torridor.BaseModel.Entities;
using Torridor.Data.CodeGen;

namespace Torridor.Tests;

public sealed class ModelGeneratorTests
{
    [Fact]
    public void The_generated_base_model_sources_carry_the_compiled_entities_ids_and_link_ends()
    {
        var model = CoreTests.BaseModel().GetModel("BaseModel");
        var lookup = PluginApi.NamespaceLookup([]);
        var sources = ModelGenerator.GenerateSources(model, lookup(model), lookup).ToDictionary(x => x.FileName, x => x.Source);

        Assert.Equal(model.TypeDefinitions.Length, sources.Count);
        string Bytes(Guid id) => $"new Guid(new byte[]{{{string.Join(", ", id.ToByteArray())}}})";
        var tag = sources["Tag.cs"];
        Assert.Contains($"TypId {{ get; }} = {Bytes(Tag.TypId)};", tag);
        Assert.Contains($"Name = {Bytes(Tag.Fields.Name)};", tag);
        Assert.Contains("public User CreatedBy", tag);
        // A link is registered between the ends of its reference, source first.
        var link = sources["RoleUsersLink.cs"];
        Assert.Contains($"RegisterLink(source.ObjId, {Bytes(Role.Fields.Users)}, target.ObjId, {Bytes(User.Fields.Roles)})", link);
    }
}
