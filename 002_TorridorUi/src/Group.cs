namespace Torridor.Ui;

/// <summary>
/// Groups compare by key and order together, so equal keys with different orders form separate
/// sections.
/// </summary>
public record struct Group(string? GroupKey, float Order)
{
  public static Group OpenGroup = new("Open", -20); // entries that lead to opening objects.
  public static Group LinkGroup = new("Link", -15); // entries for linking / un-linking objects.
  public static Group DeleteGroup = new("Delete", 1000); // delete commands
  public static Group NewGroup = new("New", -10); // create new object commands
  public static Group AddGroup = new("Add", -9); // add object commands
  public static Group CopyPasteGroup = new("CopyPaste", 500); // copy-paste commands
  public static Group DefaultGroup = new(null, 0); // the default group for other child entries
}
