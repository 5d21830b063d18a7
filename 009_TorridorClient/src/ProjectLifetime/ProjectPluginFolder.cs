/*
 * Keeps a per-project folder where the active plugin's source is unpacked, and remembers its path
 * in the project's local store. ExportAsync picks an empty-of-source folder and finds the active
 * plugin's root among the queried non-package plugins. It mirrors that root to disk through
 * WriteAsync, then builds the editor tooling with WriteTooling. RefreshToolingAsync reruns only
 * WriteTooling, and Apply reads the source back into the model draft. PluginFiles is the one
 * filter that separates source from tooling for both the export check and Apply.
 */
using System.Text;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Client.AppLifetime;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.CodeGen;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Host;
using File = System.IO.File;

namespace Torridor.Client.ProjectLifetime;

/// Tracks the project's editable plugin folder: an unpacked copy of the project's plugin source.
internal sealed class ProjectPluginFolder
{
	/// <summary>
	/// Local-store key for the checkout path, so a folder chosen by SetCheckout is found again when
	/// the project is reopened.
	/// </summary>
	private const string CheckoutKey = "projectPlugin.checkout";

	private readonly ProjectScope _projectScope;

	public ProjectPluginFolder(ProjectScope projectScope, string localFolder)
	{
		_projectScope = projectScope;
		// A stored path wins; otherwise the default is ProjectPlugins/<project id> under
		// localFolder. IsCheckedOut only says the folder exists, not that it holds plugin source.
		Location = projectScope.Local.Get<string>(CheckoutKey, ClientJsonContext.Default.String)
			?? Path.Combine(localFolder, "ProjectPlugins", projectScope.ProjectId.ToString());
		IsCheckedOut = Directory.Exists(Location);
	}

	public string Location { get; private set; }
	public bool IsCheckedOut { get; private set; }

	/// <summary>
	/// The path is stored even when the directory does not exist yet; IsCheckedOut is then false
	/// until a later check.
	/// </summary>
	public void SetCheckout(string directory)
	{
		Location = directory;
		IsCheckedOut = Directory.Exists(directory);
		_projectScope.Local.Set(CheckoutKey, directory, ClientJsonContext.Default.String);
	}

	/// Unpacks the project's plugin into a picked folder, together with the tooling to build it.
	public async Task ExportAsync()
	{
		// The picker starts at the current Location; null means the pick was cancelled and nothing
		// changes.
		string? directory = await ClientData.Files.PickFolder(UiText.ExportProjectPlugin, Location);
		if (directory is null)
			return;

		// A folder that already holds source files is refused. A missing folder, an empty one or
		// one holding only tooling is accepted.
		if (Directory.Exists(directory) && PluginFiles(directory).Any())
		{
			_projectScope.Notifications.Show(MessageSeverity.Error, UiText.NotExported, UiText.FolderHoldsPluginCode(directory));
			return;
		}

		Plugin[] plugins = await QueryPluginsAsync(_projectScope);
		// Plugin is a struct here, so the Root is read off a matching plugin only: a default one has
		// no session to read it from. No match, or no Root, gives null.
		if (plugins.Where(x => x.Key == _projectScope.ActiveModelKey).Select(x => x.Root).FirstOrDefault() is not { } root)
		{
			_projectScope.Notifications.Show(MessageSeverity.Error, UiText.ExportFailed, UiText.ProjectHasNoPlugin(_projectScope.ActiveModelKey));
			return;
		}

		// The folder becomes the checkout before anything is written, so a later failure still
		// leaves Location pointing at it.
		Directory.CreateDirectory(directory);
		SetCheckout(directory);
		// The root's data must be loaded before WriteAsync reads its Children.
		await _projectScope.ServerProcedures.GetObjData([root.ObjId]);
		await WriteAsync(_projectScope, root, directory);

		// Tooling errors are reported after the source is already on disk; the written source
		// stays.
		if (WriteTooling(_projectScope, directory, plugins) is { } toolingError)
			_projectScope.Notifications.Show(MessageSeverity.Error, UiText.ExportFailed, toolingError);
		else
			_projectScope.Notifications.Show(MessageSeverity.Success, UiText.ProjectPluginExported, directory);
	}

	/// Rewrites the tooling under the checkout for the loaded model (projects, api assemblies, plugin
	/// images, generated sources).
	public async Task RefreshToolingAsync()
	{
		if (!Directory.Exists(Location))
		{
			_projectScope.Notifications.Show(MessageSeverity.Error, UiText.NothingToRefresh, UiText.ExportPluginFirst(Location));
			return;
		}

		ProjectScope scope = _projectScope;
		string location = Location;
		// Only tooling is rewritten here; source files in the checkout are left as they are.
		string? error = WriteTooling(scope, location, await QueryPluginsAsync(_projectScope));
		if (error is not null)
			_projectScope.Notifications.Show(MessageSeverity.Error, UiText.ToolingNotRefreshed, error);
		else
			_projectScope.Notifications.Show(MessageSeverity.Success, UiText.PluginToolingRefreshed, Location);
	}

	/// Applies the checkout's plugin source onto the draft model.
	public void Apply()
	{
		if (!Directory.Exists(Location))
		{
			_projectScope.Notifications.Show(MessageSeverity.Error, UiText.NothingToApply, UiText.ExportPluginFirst(Location));
			return;
		}

		// PluginFiles gives '/'-separated relative paths. They are combined with Location to read
		// the bytes, while PluginFile keeps the '/' form.
		PluginFile[] files = PluginFiles(Location)
			.Select(x => new PluginFile { Path = x, Content = File.ReadAllBytes(Path.Combine(Location, x)) })
			.ToArray();
		_projectScope.ModelDraft.Apply(files);
	}

	/// <summary>
	/// Lists every file at any depth as a relative path with '/' separators, e.g. "Shared\Foo.cs"
	/// becomes "Shared/Foo.cs" on Windows. Paths that PluginLayout marks as tooling or unknown are
	/// dropped.
	/// </summary>
	private static IEnumerable<string> PluginFiles(string directory) =>
		Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
			.Select(x => Path.GetRelativePath(directory, x).Replace(Path.DirectorySeparatorChar, '/'))
			.Where(x => !PluginLayout.IsTooling(x) && PluginLayout.UnknownEntry(x) is null);

	private static async Task<Plugin[]> QueryPluginsAsync(ProjectScope projectScope)
	{
		// Queries every Plugin object, with the range 0 to int.MaxValue acting as no limit.
		ObjectQuery query = new() { Sources = [new TypeSource { TypId = Plugin.TypId }] };
		var result = await projectScope.ServerProcedures.Query(query, 0, int.MaxValue);
		// The null-forgiving access assumes every returned id resolves in the session. Keys that
		// FromPackage matches are excluded.
		return result.Ids.Select(x => projectScope.Session.GetObjFromGuid<Plugin>(x)!.Value)
			.Where(x => !FromPackage(x.Key)).ToArray();
	}

	/// Mirrors a folder's immediate children onto disk by kind: folders into subfolders, files onto disk.
	private static async Task WriteAsync(ProjectScope projectScope, Folder folder, string directory)
	{
		// Loads all children's data in one call before their kinds and names are read below.
		await projectScope.ServerProcedures.GetObjData(folder.Children.Select(x => x.ObjId).ToArray());

		List<Task> tasks = [];
		foreach (FileSystemEntry child in folder.Children)
		{
			// Subfolders recurse concurrently, and this level's WhenAll awaits them, so the whole
			// tree is done when the top call returns. Children that are neither Folder nor File
			// are skipped.
			if (Folder.TryCastFrom(child, out Folder subfolder))
			{
				// A name that ChildPath rejects skips that entry and its whole subtree without
				// notice.
				if (ChildPath(directory, subfolder.Name) is not { } subdirectory)
					continue;
				Directory.CreateDirectory(subdirectory);
				tasks.Add(WriteAsync(projectScope, subfolder, subdirectory));
			}
			else if (Torridor.BaseModel.Entities.File.TryCastFrom(child, out Torridor.BaseModel.Entities.File file)
				&& ChildPath(directory, file.Name) is { } filePath)
				tasks.Add(WriteFileAsync(projectScope.Files, new HeldBlob(file.ObjId, Torridor.BaseModel.Entities.File.Fields.Content, file.Content.Guid), filePath));
		}

		// If any download throws, the exception surfaces here, and the files already written stay
		// on disk.
		await Task.WhenAll(tasks);
	}

	/// The path of the entry [name] directly under [directory], or [null] when the name leads outside it.
	private static string? ChildPath(string directory, string name)
	{
		// With directory "/p", the name "../x" gives relative "../x" and null, "" or "." gives "."
		// and null, and "/etc" combines to "/etc", giving "../etc" and null. The name "a/b" gives
		// "a/b" and is returned.
		string path = Path.Combine(directory, name);
		string relative = Path.GetRelativePath(Path.GetFullPath(directory), Path.GetFullPath(path));
		if (relative == "." || relative == ".." || Path.IsPathRooted(relative)
			|| relative.StartsWith(".." + Path.DirectorySeparatorChar) || relative.StartsWith(".." + Path.AltDirectorySeparatorChar))
			return null;
		return path;
	}

	private static async Task WriteFileAsync(FileDownloads files, HeldBlob file, string path)
	{
		// Content that cannot be fetched stops the export rather than leaving an empty file.
		byte[] content = await files.GetAsync(file) ?? throw new IOException($"Could not download the content of {path}.");
		await File.WriteAllBytesAsync(path, content);
	}

	/// Writes the editor tooling under [directory]: a project per assembly unit referencing the
	/// api assemblies, the plugin images shipped as prebuilt assemblies, and the
	/// generated accessor and text sources. Replaces what a previous export left behind. Returns the
	/// reason it could not, or [null] when it wrote.
	private static string? WriteTooling(ProjectScope projectScope, string directory, Plugin[] plugins)
	{
		string key = projectScope.ActiveModelKey;
		// Deletes and rebuilds .torridor and api, so assemblies left by an earlier export never
		// linger.
		string api = Recreate(Path.Combine(Recreate(Path.Combine(directory, ".torridor")), "api"));

		// Copies from the app's own directory; File.Copy needs no overwrite because api was just
		// emptied. Package assemblies are brought in by PackageReference instead.
		foreach (string assembly in PluginApi.SharedAssemblies.Concat(PluginApi.ClientAssemblies).Concat(PluginApi.ServerAssemblies)
			.Where(x => !FromPackage(x)))
			File.Copy(Path.Combine(AppContext.BaseDirectory, $"{assembly}.dll"), Path.Combine(api, $"{assembly}.dll"));

		// First throws when the active key is not among the loaded compiled plugins.
		CompiledPlugin[] loaded = projectScope.Sync.Plugins!.Value.Plugins;
		string[] imports = loaded.First(x => x.Key == key).Imports;
		List<string> shared = [], client = [];
		// Only plugins the active one imports are written, and only their non-empty images. Their
		// names are collected as extra references for the Shared and Client projects.
		foreach (CompiledPlugin plugin in loaded.Where(x => imports.Contains(x.Key)))
		{
			if (plugin.SharedImage.Length is not 0)
			{
				File.WriteAllBytes(Path.Combine(api, $"Plugin.{plugin.Key}.dll"), plugin.SharedImage);
				shared.Add($"Plugin.{plugin.Key}");
			}
			if (plugin.ClientImage.Length is not 0)
			{
				File.WriteAllBytes(Path.Combine(api, $"Plugin.{plugin.Key}.Client.dll"), plugin.ClientImage);
				client.Add($"Plugin.{plugin.Key}.Client");
			}
		}

		// The Generated folder is wiped, so sources for removed types do not remain.
		string generated = Recreate(Path.Combine(directory, "Shared", "Generated"));
		var namespaces = plugins.Select(x => (key: x.Key, ns: PluginApi.NamespaceOf(x.Key, x.GeneratedNamespace))).ToArray();
		// lookup maps a model to the namespace its plugin key resolves to, and is used for the
		// active model and for models it refers to.
		Func<Torridor.Data.Model.Model, string> lookup = PluginApi.NamespaceLookup(namespaces);

		Torridor.Data.Model.Model model = projectScope.Session.ModelCollection.GetModel(key);
		foreach (var source in ModelGenerator.GenerateSources(model, lookup(model), lookup))
			GeneratedFile.Write(Path.Combine(generated, source.FileName), source.Source);

		// Text/en.json is optional: a missing file passes null content to TextClass.Source, while
		// an unreadable one returns its error.
		string textFile = Path.Combine(directory, "Text", "en.json");
		string? textContent = null;
		if (File.Exists(textFile))
		{
			(textContent, string? textError) = SafeFile.ReadAllText(textFile);
			// An early return here leaves the api assemblies and model sources already rewritten;
			// only the text class and the files after it are skipped.
			if (textContent is null)
				return textError;
		}
		(string? textClass, string? textClassError) = TextClass.Source(key, lookup(model), textContent);
		if (textClass is null)
			return textClassError;
		string textAlias = TextClass.Alias(lookup(model), key);
		GeneratedFile.Write(Path.Combine(generated, $"{TextClass.Name(key)}.cs"), textClass);
		GeneratedFile.Write(Path.Combine(generated, "TextAlias.cs"), textAlias);
		// The same alias file goes into the Shared, Client and Server Generated folders; Client
		// and Server's folders are recreated first.
		GeneratedFile.Write(Path.Combine(Recreate(Path.Combine(directory, "Client", "Generated")), "TextAlias.cs"), textAlias);
		GeneratedFile.Write(Path.Combine(Recreate(Path.Combine(directory, "Server", "Generated")), "TextAlias.cs"), textAlias);

		string[] sharedReferences = PluginApi.SharedAssemblies.Where(x => !FromPackage(x)).ToArray();
		// FieldTypes has no project dependency, Shared depends on FieldTypes, and Client and
		// Server both depend on Shared. Internals are exposed down that chain.
		WriteProject(directory, key, "FieldTypes", $"Plugin.{key}.FieldTypes", sharedReferences, null,
			$"""
			    <PackageReference Include="MessagePack" Version="4.0.0" />
			    <InternalsVisibleTo Include="Plugin.{key}" />
			    <InternalsVisibleTo Include="Plugin.{key}.Client" />
			    <InternalsVisibleTo Include="Plugin.{key}.Server" />
			""");
		WriteProject(directory, key, "Shared", $"Plugin.{key}", [.. sharedReferences, .. shared], "FieldTypes",
			$"""
			    <InternalsVisibleTo Include="Plugin.{key}.Client" />
			    <InternalsVisibleTo Include="Plugin.{key}.Server" />
			""");
		WriteProject(directory, key, "Client", $"Plugin.{key}.Client", [.. sharedReferences, .. shared, .. PluginApi.ClientAssemblies, .. client], "Shared", "");
		// Server gets the server api assemblies but no imported plugin images, since only shared
		// and client images were written.
		WriteProject(directory, key, "Server", $"Plugin.{key}.Server", [.. sharedReferences, .. shared, .. PluginApi.ServerAssemblies], "Shared", "");

		GeneratedFile.Write(Path.Combine(directory, "Plugin.slnx"), $"""
			<Solution>
			  <Project Path="FieldTypes/{key}.FieldTypes.csproj" />
			  <Project Path="Shared/{key}.Shared.csproj" />
			  <Project Path="Client/{key}.Client.csproj" />
			  <Project Path="Server/{key}.Server.csproj" />
			</Solution>

			""");
		return null;
	}

	/// Whether [assembly] comes from a package reference rather than from the copied api assemblies.
	private static bool FromPackage(string assembly) => assembly is "MessagePack" or "SerializerFoundation";

	/// <summary>
	/// E.g. key "Foo", unit "Shared", dependsOn "FieldTypes" writes Shared/Foo.Shared.csproj with a
	/// ProjectReference to ../FieldTypes/Foo.FieldTypes.csproj. The "../" paths hold because every
	/// unit folder sits directly under directory.
	/// </summary>
	private static void WriteProject(string directory, string key, string unit, string assemblyName,
		string[] references, string? dependsOn, string extraItems)
	{
		StringBuilder builder = new();
		builder.AppendLine("<Project Sdk=\"Microsoft.NET.Sdk\">");
		builder.AppendLine("  <PropertyGroup>");
		builder.AppendLine("    <TargetFramework>net11.0</TargetFramework>");
		builder.AppendLine("    <ImplicitUsings>enable</ImplicitUsings>");
		builder.AppendLine("    <Nullable>enable</Nullable>");
		builder.AppendLine($"    <AssemblyName>{assemblyName}</AssemblyName>");
		builder.AppendLine("  </PropertyGroup>");
		builder.AppendLine("  <ItemGroup>");
		foreach (string assembly in references)
			builder.AppendLine($"    <Reference Include=\"../.torridor/api/{assembly}.dll\" />");
		if (dependsOn is not null)
			builder.AppendLine($"    <ProjectReference Include=\"../{dependsOn}/{key}.{dependsOn}.csproj\" />");
		// An empty extraItems adds no blank line inside the ItemGroup.
		if (extraItems.Length > 0)
			builder.AppendLine(extraItems);
		builder.AppendLine("  </ItemGroup>");
		builder.AppendLine("</Project>");
		GeneratedFile.Write(Path.Combine(Directory.CreateDirectory(Path.Combine(directory, unit)).FullName, $"{key}.{unit}.csproj"), builder.ToString());
	}

	/// <summary>
	/// Deletes recursively and returns the full path, so calls can nest as in WriteTooling.
	/// </summary>
	private static string Recreate(string directory)
	{
		if (Directory.Exists(directory))
			Directory.Delete(directory, true);
		return Directory.CreateDirectory(directory).FullName;
	}
}
