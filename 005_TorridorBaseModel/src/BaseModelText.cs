/*
 * Exposes the base model's user-facing messages as static members that each build a fresh Text
 * from one shared key table. Each member passes s_keys, the position of its own name in that
 * table, how many arguments it carries, and three argument slots, with null in the unused ones.
 * Messages without values are get-only properties. Messages with one or two values are methods
 * whose parameters fill the slots in order. Nothing is cached: each read or call constructs a new
 * Text, and the only shared state is the read-only key table.
 */
using Torridor.Data.Localization;

namespace Torridor.BaseModel;

/// <summary>
/// The base model's own user-facing messages, as translatable texts.
/// </summary>
public static class BaseModelText
{
    /// <summary>
    /// Index 0 points at "EmptyInParentheses", the first entry of s_keys. Every member below
    /// follows the same rule, so index N is the name at position N of the array. The 0 means no
    /// arguments are carried, and all three slots are null. Because the getter uses new, each
    /// access yields a separate Text instance.
    /// </summary>
    public static Text EmptyInParentheses { get { return new Text(s_keys, 0, 0, null, null, null); } }

    /// <summary>
    /// Takes two values, so the count is 2 and the third slot stays null. types fills the first
    /// slot and type the second. The order in the call, not the parameter names, decides what
    /// reaches Text, so swapping them would swap the slots. Index 1 matches "FileTypeNotAccepted"
    /// in s_keys.
    /// </summary>
    public static Text FileTypeNotAccepted(object? types, object? type)
    { return new Text(s_keys, 1, 2, types, type, null); }

    /// <summary>
    /// Indexes 2 through 7 are consecutive zero-argument entries, and their names follow
    /// "FileTypeNotAccepted" in the table in the same order as these properties.
    /// </summary>
    public static Text PngImage { get { return new Text(s_keys, 2, 0, null, null, null); } }

    public static Text JpegImage { get { return new Text(s_keys, 3, 0, null, null, null); } }

    public static Text GifImage { get { return new Text(s_keys, 4, 0, null, null, null); } }

    public static Text WebpImage { get { return new Text(s_keys, 5, 0, null, null, null); } }

    public static Text PdfDocument { get { return new Text(s_keys, 6, 0, null, null, null); } }

    public static Text TextFile { get { return new Text(s_keys, 7, 0, null, null, null); } }

    public static Text AddObject { get { return new Text(s_keys, 8, 0, null, null, null); } }

    public static Text NoButtons { get { return new Text(s_keys, 9, 0, null, null, null); } }

    public static Text Command { get { return new Text(s_keys, 10, 0, null, null, null); } }

    public static Text RemoveButton { get { return new Text(s_keys, 11, 0, null, null, null); } }

    public static Text Empty { get { return new Text(s_keys, 12, 0, null, null, null); } }

    public static Text DeletedOption { get { return new Text(s_keys, 13, 0, null, null, null); } }

    public static Text Options { get { return new Text(s_keys, 14, 0, null, null, null); } }

    public static Text RemoveOption { get { return new Text(s_keys, 15, 0, null, null, null); } }

    public static Text AddOption { get { return new Text(s_keys, 16, 0, null, null, null); } }

    public static Text LoadingHistory { get { return new Text(s_keys, 17, 0, null, null, null); } }

    public static Text Added { get { return new Text(s_keys, 18, 0, null, null, null); } }

    public static Text Removed { get { return new Text(s_keys, 19, 0, null, null, null); } }

    public static Text ImageNotLoaded { get { return new Text(s_keys, 20, 0, null, null, null); } }

    public static Text UploadImage { get { return new Text(s_keys, 21, 0, null, null, null); } }

    public static Text Change { get { return new Text(s_keys, 22, 0, null, null, null); } }

    public static Text ShowTypeInstead { get { return new Text(s_keys, 23, 0, null, null, null); } }

    public static Text ShowAs { get { return new Text(s_keys, 24, 0, null, null, null); } }

    public static Text Grid { get { return new Text(s_keys, 25, 0, null, null, null); } }

    public static Text Kanban { get { return new Text(s_keys, 26, 0, null, null, null); } }

    public static Text ShowSavedView { get { return new Text(s_keys, 27, 0, null, null, null); } }

    public static Text ChooseTypeOrView { get { return new Text(s_keys, 28, 0, null, null, null); } }

    public static Text LoadingView { get { return new Text(s_keys, 29, 0, null, null, null); } }

    public static Text ViewNotVisible { get { return new Text(s_keys, 30, 0, null, null, null); } }

    public static Text ViewDeleted { get { return new Text(s_keys, 31, 0, null, null, null); } }

    public static Text ViewCannotBeShown { get { return new Text(s_keys, 32, 0, null, null, null); } }

    public static Text PickTargetTypeFirst { get { return new Text(s_keys, 33, 0, null, null, null); } }

    public static Text ChooseTargetTypeFirst { get { return new Text(s_keys, 34, 0, null, null, null); } }

    public static Text AllFields { get { return new Text(s_keys, 35, 0, null, null, null); } }

    public static Text FieldNotInModel { get { return new Text(s_keys, 36, 0, null, null, null); } }

    public static Text AllCommands { get { return new Text(s_keys, 37, 0, null, null, null); } }

    public static Text NoCommand { get { return new Text(s_keys, 38, 0, null, null, null); } }

    public static Text CommandNotInModel { get { return new Text(s_keys, 39, 0, null, null, null); } }

    public static Text RuleGrantsNothingUntilBound { get { return new Text(s_keys, 40, 0, null, null, null); } }

    public static Text Binds { get { return new Text(s_keys, 41, 0, null, null, null); } }

    public static Text ReadsChangeAccess { get { return new Text(s_keys, 42, 0, null, null, null); } }

    public static Text PluginOverviewHint { get { return new Text(s_keys, 43, 0, null, null, null); } }

    public static Text Validators { get { return new Text(s_keys, 44, 0, null, null, null); } }

    public static Text SaveActions { get { return new Text(s_keys, 45, 0, null, null, null); } }

    public static Text TestDataGenerators { get { return new Text(s_keys, 46, 0, null, null, null); } }

    public static Text Counts { get { return new Text(s_keys, 47, 0, null, null, null); } }

    public static Text NoQuery { get { return new Text(s_keys, 48, 0, null, null, null); } }

    public static Text AddText { get { return new Text(s_keys, 49, 0, null, null, null); } }

    public static Text Tree { get { return new Text(s_keys, 50, 0, null, null, null); } }

    public static Text NoTreeConfigured { get { return new Text(s_keys, 51, 0, null, null, null); } }

    public static Text GoToField { get { return new Text(s_keys, 52, 0, null, null, null); } }

    public static Text Validation { get { return new Text(s_keys, 53, 0, null, null, null); } }

    public static Text Rerun { get { return new Text(s_keys, 54, 0, null, null, null); } }

    public static Text Group { get { return new Text(s_keys, 55, 0, null, null, null); } }

    public static Text Objects { get { return new Text(s_keys, 56, 0, null, null, null); } }

    /// <summary>
    /// This property has the same name as its type. In the getter's new expression and in the
    /// return types declared after it, C# looks Text up as a type name, where only types count.
    /// Both therefore still mean the Text type from Torridor.Data.Localization, not this property.
    /// </summary>
    public static Text Text { get { return new Text(s_keys, 57, 0, null, null, null); } }

    public static Text TextArea { get { return new Text(s_keys, 58, 0, null, null, null); } }

    public static Text History { get { return new Text(s_keys, 59, 0, null, null, null); } }

    public static Text Blob { get { return new Text(s_keys, 60, 0, null, null, null); } }

    /// <summary>
    /// Boolean, DateTime, Decimal, Enum and String share names with System types. Inside this
    /// class, a bare simple name such as DateTime used in an expression binds to the property,
    /// whose type is Text. Code added here that needs the System type must use the keyword or a
    /// qualified name.
    /// </summary>
    public static Text Boolean { get { return new Text(s_keys, 61, 0, null, null, null); } }

    public static Text Gallery { get { return new Text(s_keys, 62, 0, null, null, null); } }

    public static Text Chip { get { return new Text(s_keys, 63, 0, null, null, null); } }

    public static Text Commands { get { return new Text(s_keys, 64, 0, null, null, null); } }

    public static Text DateAndTime { get { return new Text(s_keys, 65, 0, null, null, null); } }

    public static Text Date { get { return new Text(s_keys, 66, 0, null, null, null); } }

    public static Text Time { get { return new Text(s_keys, 67, 0, null, null, null); } }

    public static Text Now { get { return new Text(s_keys, 68, 0, null, null, null); } }

    public static Text Today { get { return new Text(s_keys, 69, 0, null, null, null); } }

    public static Text PickADate { get { return new Text(s_keys, 70, 0, null, null, null); } }

    public static Text DecimalNumber { get { return new Text(s_keys, 71, 0, null, null, null); } }

    public static Text Dropdown { get { return new Text(s_keys, 72, 0, null, null, null); } }

    public static Text EntityType { get { return new Text(s_keys, 73, 0, null, null, null); } }

    public static Text Image { get { return new Text(s_keys, 74, 0, null, null, null); } }

    public static Text Integer { get { return new Text(s_keys, 75, 0, null, null, null); } }

    public static Text PathLangPredicate { get { return new Text(s_keys, 76, 0, null, null, null); } }

    public static Text Picker { get { return new Text(s_keys, 77, 0, null, null, null); } }

    public static Text PluginOverview { get { return new Text(s_keys, 78, 0, null, null, null); } }

    public static Text CountWidget { get { return new Text(s_keys, 79, 0, null, null, null); } }

    public static Text TextList { get { return new Text(s_keys, 80, 0, null, null, null); } }

    public static Text Validations { get { return new Text(s_keys, 81, 0, null, null, null); } }

    public static Text DateTime { get { return new Text(s_keys, 82, 0, null, null, null); } }

    public static Text Decimal { get { return new Text(s_keys, 83, 0, null, null, null); } }

    public static Text Enum { get { return new Text(s_keys, 84, 0, null, null, null); } }

    public static Text String { get { return new Text(s_keys, 85, 0, null, null, null); } }

    public static Text Query { get { return new Text(s_keys, 86, 0, null, null, null); } }

    public static Text TypeRef { get { return new Text(s_keys, 87, 0, null, null, null); } }

    /// <summary>
    /// First one-argument message, so the count becomes 1 and field fills slot one. The @ only lets
    /// field be written as a plain identifier, and callers still name the argument field. A null
    /// argument still arrives with count 1, which is what separates it from a zero-argument message
    /// here.
    /// </summary>
    public static Text FieldIsMandatory(object? @field)
    { return new Text(s_keys, 88, 1, @field, null, null); }

    public static Text QueryDoesNotRead(object? problem)
    { return new Text(s_keys, 89, 1, problem, null, null); }

    /// <summary>
    /// Two-argument messages pass their parameters left to right into slots one and two. Here link
    /// goes first and problem second, and the third slot stays null.
    /// </summary>
    public static Text LinkDoesNotRead(object? link, object? problem)
    { return new Text(s_keys, 90, 2, link, problem, null); }

    public static Text LinkTargetMissing(object? link, object? target)
    { return new Text(s_keys, 91, 2, link, target, null); }

    public static Text SettingNotDeclared(object? key)
    { return new Text(s_keys, 92, 1, key, null, null); }

    public static Text RuleGrantsNothing(object? problem)
    { return new Text(s_keys, 93, 1, problem, null, null); }

    public static Text SettingIsShared(object? key)
    { return new Text(s_keys, 94, 1, key, null, null); }

    public static Text SettingIsPersonal(object? key)
    { return new Text(s_keys, 95, 1, key, null, null); }

    public static Text SettingValueDoesNotRead(object? key, object? problem)
    { return new Text(s_keys, 96, 2, key, problem, null); }

    public static Text NoSuchType(object? value)
    { return new Text(s_keys, 97, 1, value, null, null); }

    /// <summary>
    /// Zero-argument properties sit among the argument-taking methods here. Only the name's
    /// position in s_keys decides the index, so FieldRef at 98 follows NoSuchType at 97 even though
    /// the two members have different shapes.
    /// </summary>
    public static Text FieldRef { get { return new Text(s_keys, 98, 0, null, null, null); } }

    public static Text NoSuchField(object? value)
    { return new Text(s_keys, 99, 1, value, null, null); }

    public static Text MayNotEditField(object? @field)
    { return new Text(s_keys, 100, 1, @field, null, null); }

    public static Text CommandRef { get { return new Text(s_keys, 101, 0, null, null, null); } }

    public static Text NoSuchCommand(object? value)
    { return new Text(s_keys, 102, 1, value, null, null); }

    public static Text MayNotRunCommand(object? command)
    { return new Text(s_keys, 103, 1, command, null, null); }

    public static Text MayNotEditReadOnly(object? @field)
    { return new Text(s_keys, 104, 1, @field, null, null); }

    public static Text MayNotLinkUnreadable { get { return new Text(s_keys, 105, 0, null, null, null); } }

    public static Text MayNotViewHistory { get { return new Text(s_keys, 106, 0, null, null, null); } }

    public static Text InputIsNeverSaved(object? type)
    { return new Text(s_keys, 107, 1, type, null, null); }

    public static Text CommandIsBuiltIn(object? command)
    { return new Text(s_keys, 108, 1, command, null, null); }

    public static Text CommandObjectNotFound(object? command)
    { return new Text(s_keys, 109, 1, command, null, null); }

    public static Text CommandRunsOnNoObject(object? command)
    { return new Text(s_keys, 110, 1, command, null, null); }

    public static Text CommandTakesNoInput(object? command)
    { return new Text(s_keys, 111, 1, command, null, null); }

    public static Text CommandInputShape(object? command, object? type)
    { return new Text(s_keys, 112, 2, command, type, null); }

    public static Text InputTargetMissing(object? @field)
    { return new Text(s_keys, 113, 1, @field, null, null); }

    public static Text CommandCheckFailed(object? command, object? reason)
    { return new Text(s_keys, 114, 2, command, reason, null); }

    /// <summary>
    /// Layout at 115 sits between CommandCheckFailed at 114 and LayoutDoesNotRead at 116, mirroring
    /// the array. There the layout and card names run from 115 to 124 as one block.
    /// </summary>
    public static Text Layout { get { return new Text(s_keys, 115, 0, null, null, null); } }

    public static Text LayoutDoesNotRead(object? problem)
    { return new Text(s_keys, 116, 1, problem, null, null); }

    public static Text BlockDoesNotFit(object? problem)
    { return new Text(s_keys, 117, 1, problem, null, null); }

    public static Text BlockWidgetMissing(object? widget)
    { return new Text(s_keys, 118, 1, widget, null, null); }

    public static Text BlockFieldMissing(object? @field)
    { return new Text(s_keys, 119, 1, @field, null, null); }

    public static Text CardDoesNotRead(object? problem)
    { return new Text(s_keys, 120, 1, problem, null, null); }

    public static Text CardFieldMissing(object? @field)
    { return new Text(s_keys, 121, 1, @field, null, null); }

    public static Text CardFieldNotOnType(object? @field, object? type)
    { return new Text(s_keys, 122, 2, @field, type, null); }

    public static Text CardDataOnOtherLayout { get { return new Text(s_keys, 123, 0, null, null, null); } }

    public static Text BlocksOnCardLayout { get { return new Text(s_keys, 124, 0, null, null, null); } }

    public static Text EnterEmailAddress { get { return new Text(s_keys, 125, 0, null, null, null); } }

    public static Text EnterName { get { return new Text(s_keys, 126, 0, null, null, null); } }

    public static Text NoSuchUser { get { return new Text(s_keys, 127, 0, null, null, null); } }

    /// <summary>
    /// email is passed on unchanged as object?. No formatting or check happens here, so whatever
    /// the caller gives, including null, reaches slot one.
    /// </summary>
    public static Text NoAccountForEmail(object? email)
    { return new Text(s_keys, 128, 1, email, null, null); }

    public static Text CurrentPasswordWrong { get { return new Text(s_keys, 129, 0, null, null, null); } }

    public static Text AdminProjectAdmitsEveryone { get { return new Text(s_keys, 130, 0, null, null, null); } }

    public static Text UserHasNoEmail { get { return new Text(s_keys, 131, 0, null, null, null); } }

    public static Text Tabs { get { return new Text(s_keys, 132, 0, null, null, null); } }

    public static Text MayNotChangeLink { get { return new Text(s_keys, 133, 0, null, null, null); } }

    public static Text MayNotCreateType { get { return new Text(s_keys, 134, 0, null, null, null); } }

    public static Text MayNotDeleteObject { get { return new Text(s_keys, 135, 0, null, null, null); } }

    /// <summary>
    /// CannotDeleteNeeded and the CannotDeleteNeededUnseen method after it both put name in slot
    /// one. They differ in the second value, dependant here and type there, and use separate
    /// indexes, 136 and 137.
    /// </summary>
    public static Text CannotDeleteNeeded(object? name, object? dependant)
    { return new Text(s_keys, 136, 2, name, dependant, null); }

    public static Text CannotDeleteNeededUnseen(object? name, object? type)
    { return new Text(s_keys, 137, 2, name, type, null); }

    public static Text SaveActionsDoNotSettle(object? action, object? @field)
    { return new Text(s_keys, 138, 2, action, @field, null); }

    public static Text MayNotEditObject { get { return new Text(s_keys, 139, 0, null, null, null); } }

    public static Text AccountExists(object? email)
    { return new Text(s_keys, 140, 1, email, null, null); }

    public static Text NoLoginForAccount { get { return new Text(s_keys, 141, 0, null, null, null); } }

    /// <summary>
    /// length is typed object?, so an int passed here is boxed before it reaches Text. The same
    /// holds for any value-type argument to these methods.
    /// </summary>
    public static Text PasswordTooShort(object? length)
    { return new Text(s_keys, 142, 1, length, null, null); }

    public static Text CodeSentRecently { get { return new Text(s_keys, 143, 0, null, null, null); } }

    public static Text EmailNotSent(object? reason)
    { return new Text(s_keys, 144, 1, reason, null, null); }

    public static Text NotAMember { get { return new Text(s_keys, 145, 0, null, null, null); } }

    public static Text NoUserWithId(object? id)
    { return new Text(s_keys, 146, 1, id, null, null); }

    public static Text NotAProjectBackup { get { return new Text(s_keys, 147, 0, null, null, null); } }

    public static Text BackupFromNewerVersion { get { return new Text(s_keys, 148, 0, null, null, null); } }

    public static Text BackupTooOld { get { return new Text(s_keys, 149, 0, null, null, null); } }

    public static Text AdminProjectCannotBeUploaded { get { return new Text(s_keys, 150, 0, null, null, null); } }

    /// <summary>
    /// BlobNotStored uses index 151, the last entry. The table holds 152 names, indexes 0 to 151,
    /// one per member of this class.
    /// </summary>
    public static Text BlobNotStored(object? blob)
    { return new Text(s_keys, 151, 1, blob, null, null); }

    /// <summary>
    /// Positional key table shared by every member. The index each member passes is the position of
    /// its own name here, and "BaseModel" is handed to TextKeys along with the names. To add a
    /// text, append its name and use the next index, 152. Inserting or reordering names shifts
    /// every later position and makes members point at other names. Although it is declared last,
    /// this is a static field initializer, so it is set before any member reads it.
    /// </summary>
    private static readonly TextKeys s_keys = new("BaseModel", new string[] { "EmptyInParentheses", "FileTypeNotAccepted", "PngImage", "JpegImage", "GifImage", "WebpImage", "PdfDocument", "TextFile", "AddObject", "NoButtons", "Command", "RemoveButton", "Empty", "DeletedOption", "Options", "RemoveOption", "AddOption", "LoadingHistory", "Added", "Removed", "ImageNotLoaded", "UploadImage", "Change", "ShowTypeInstead", "ShowAs", "Grid", "Kanban", "ShowSavedView", "ChooseTypeOrView", "LoadingView", "ViewNotVisible", "ViewDeleted", "ViewCannotBeShown", "PickTargetTypeFirst", "ChooseTargetTypeFirst", "AllFields", "FieldNotInModel", "AllCommands", "NoCommand", "CommandNotInModel", "RuleGrantsNothingUntilBound", "Binds", "ReadsChangeAccess", "PluginOverviewHint", "Validators", "SaveActions", "TestDataGenerators", "Counts", "NoQuery", "AddText", "Tree", "NoTreeConfigured", "GoToField", "Validation", "Rerun", "Group", "Objects", "Text", "TextArea", "History", "Blob", "Boolean", "Gallery", "Chip", "Commands", "DateAndTime", "Date", "Time", "Now", "Today", "PickADate", "DecimalNumber", "Dropdown", "EntityType", "Image", "Integer", "PathLangPredicate", "Picker", "PluginOverview", "CountWidget", "TextList", "Validations", "DateTime", "Decimal", "Enum", "String", "Query", "TypeRef", "FieldIsMandatory", "QueryDoesNotRead", "LinkDoesNotRead", "LinkTargetMissing", "SettingNotDeclared", "RuleGrantsNothing", "SettingIsShared", "SettingIsPersonal", "SettingValueDoesNotRead", "NoSuchType", "FieldRef", "NoSuchField", "MayNotEditField", "CommandRef", "NoSuchCommand", "MayNotRunCommand", "MayNotEditReadOnly", "MayNotLinkUnreadable", "MayNotViewHistory", "InputIsNeverSaved", "CommandIsBuiltIn", "CommandObjectNotFound", "CommandRunsOnNoObject", "CommandTakesNoInput", "CommandInputShape", "InputTargetMissing", "CommandCheckFailed", "Layout", "LayoutDoesNotRead", "BlockDoesNotFit", "BlockWidgetMissing", "BlockFieldMissing", "CardDoesNotRead", "CardFieldMissing", "CardFieldNotOnType", "CardDataOnOtherLayout", "BlocksOnCardLayout", "EnterEmailAddress", "EnterName", "NoSuchUser", "NoAccountForEmail", "CurrentPasswordWrong", "AdminProjectAdmitsEveryone", "UserHasNoEmail", "Tabs", "MayNotChangeLink", "MayNotCreateType", "MayNotDeleteObject", "CannotDeleteNeeded", "CannotDeleteNeededUnseen", "SaveActionsDoNotSettle", "MayNotEditObject", "AccountExists", "NoLoginForAccount", "PasswordTooShort", "CodeSentRecently", "EmailNotSent", "NotAMember", "NoUserWithId", "NotAProjectBackup", "BackupFromNewerVersion", "BackupTooOld", "AdminProjectCannotBeUploaded", "BlobNotStored" });
}
