/*
 * Plain data records for account creation, members, a project's types and commands, command
 * availability and a request to run a command. Each record takes its values through one
 * constructor and gives them back through a matching Deconstruct, so callers can write positional
 * patterns such as var (id, email, name, error) = response. No record holds logic or shared state.
 * Value equality and with-copies come from the record type itself.
 */
using System.Text.Json.Nodes;

namespace Torridor.Core;

#pragma warning disable

internal sealed record CreateAccountResponse
{
    public CreateAccountResponse(System.Guid Id, string Email, string Name, string EmailError)
    {
        this.Id = Id;
        this.Email = Email;
        this.Name = Name;
        this.EmailError = EmailError;
    }
    public System.Guid Id { get; init; }
    public string Email { get; init; }
    public string Name { get; init; }
    public string EmailError { get; init; }
    public void Deconstruct(out System.Guid Id, out string Email, out string Name, out string EmailError)
    {
        Id = this.Id;
        Email = this.Email;
        Name = this.Name;
        EmailError = this.EmailError;
    }
}

internal sealed record MemberInfo
{
    /// <summary>
    /// The order here is Id, Name, Email, while CreateAccountResponse takes Email before Name. Both
    /// values are strings, so the compiler will not catch them swapped in a positional call or
    /// deconstruction.
    /// </summary>
    public MemberInfo(System.Guid Id, string Name, string Email)
    {
        this.Id = Id;
        this.Name = Name;
        this.Email = Email;
    }
    public System.Guid Id { get; init; }
    public string Name { get; init; }
    public string Email { get; init; }
    public void Deconstruct(out System.Guid Id, out string Name, out string Email)
    {
        Id = this.Id;
        Name = this.Name;
        Email = this.Email;
    }
}

internal sealed record TypeSummary
{
    /// <summary>
    /// Abstract and CanCreate are set independently, and nothing here ties one to the other.
    /// </summary>
    public TypeSummary(string Type, System.Guid Id, string Model, string Base, bool Abstract, bool CanCreate)
    {
        this.Type = Type;
        this.Id = Id;
        this.Model = Model;
        this.Base = Base;
        this.Abstract = Abstract;
        this.CanCreate = CanCreate;
    }
    public string Type { get; init; }
    public System.Guid Id { get; init; }
    public string Model { get; init; }
    public string Base { get; init; }
    public bool Abstract { get; init; }
    public bool CanCreate { get; init; }
    public void Deconstruct(out string Type, out System.Guid Id, out string Model, out string Base, out bool Abstract, out bool CanCreate)
    {
        Type = this.Type;
        Id = this.Id;
        Model = this.Model;
        Base = this.Base;
        Abstract = this.Abstract;
        CanCreate = this.CanCreate;
    }
}

internal sealed record CommandSummary
{
    /// <summary>
    /// Type and Input default to null, so a summary built from only a key and name leaves both
    /// unset, and readers need null checks.
    /// </summary>
    public CommandSummary(string Key, string Name, string Type = null, string Input = null)
    {
        this.Key = Key;
        this.Name = Name;
        this.Type = Type;
        this.Input = Input;
    }
    public string Key { get; init; }
    public string Name { get; init; }
    public string Type { get; init; }
    public string Input { get; init; }
    public void Deconstruct(out string Key, out string Name, out string Type, out string Input)
    {
        Key = this.Key;
        Name = this.Name;
        Type = this.Type;
        Input = this.Input;
    }
}

internal sealed record ProjectDescription
{
    /// <summary>
    /// Record equality compares these arrays by reference, so two descriptions built from separate
    /// but identical arrays are not equal. Init only blocks reassigning the arrays, not changing
    /// their elements.
    /// </summary>
    public ProjectDescription(TypeSummary[] Types, CommandSummary[] Commands)
    {
        this.Types = Types;
        this.Commands = Commands;
    }
    public TypeSummary[] Types { get; init; }
    public CommandSummary[] Commands { get; init; }
    public void Deconstruct(out TypeSummary[] Types, out CommandSummary[] Commands)
    {
        Types = this.Types;
        Commands = this.Commands;
    }
}

internal sealed record CommandState
{
    /// <summary>
    /// Reason defaults to null whatever Available is, so an unavailable command may carry no
    /// reason.
    /// </summary>
    public CommandState(string Key, string Name, bool Available, string Reason = null)
    {
        this.Key = Key;
        this.Name = Name;
        this.Available = Available;
        this.Reason = Reason;
    }
    public string Key { get; init; }
    public string Name { get; init; }
    public bool Available { get; init; }
    public string Reason { get; init; }
    public void Deconstruct(out string Key, out string Name, out bool Available, out string Reason)
    {
        Key = this.Key;
        Name = this.Name;
        Available = this.Available;
        Reason = this.Reason;
    }
}

internal sealed record RunCommandRequest
{
    /// <summary>
    /// Both values may be null. JsonObject is mutable and compared by reference, and a with-copy
    /// shares the same JsonObject instance.
    /// </summary>
    public RunCommandRequest(System.Guid? Object = null, JsonObject Input = null)
    {
        this.Object = Object;
        this.Input = Input;
    }
    public System.Guid? Object { get; init; }
    public JsonObject Input { get; init; }
    public void Deconstruct(out System.Guid? Object, out JsonObject Input)
    {
        Object = this.Object;
        Input = this.Input;
    }
}
