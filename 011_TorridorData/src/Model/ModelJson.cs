using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

/// <summary>
/// The one place that knows how a model is written as text: JSON, compact or indented.
/// A model is read through <see cref="SafeJson"/>'s reader.
/// </summary>
internal static class ModelJson
{
	/// <summary>
	/// Compact form: see <see cref="CreateOptions"/>.
	/// </summary>
	static readonly JsonSerializerOptions Options = CreateOptions(false);

	/// <summary>
	/// The indented form of the former, used for the model file a person might open.
	/// </summary>
	static readonly JsonSerializerOptions IndentedOptions = CreateOptions(true);

	/// <summary>
	/// The serializer settings, indented or not: one line ending, nulls left out when
	/// writing, nullable annotations and required constructor parameters enforced when
	/// reading, property names matched exactly, enums as strings and models through
	/// <see cref="ModelDataConverter"/>.
	/// </summary>
	static JsonSerializerOptions CreateOptions(bool writeIndented)
	{
		var options = new JsonSerializerOptions
		{
			WriteIndented = writeIndented,
			// One end-of-line convention wherever a model is written, whatever the
			// platform.
			NewLine = "\n",
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			RespectNullableAnnotations = true,
			RespectRequiredConstructorParameters = true,
			PropertyNameCaseInsensitive = false
		};

		// Enums are read and written by name rather than number, so a stored model names its enum
		// values.
		options.Converters.Add(new JsonStringEnumConverter());
		options.Converters.Add(new ModelDataConverter());

		return options;
	}

	/// <summary>
	/// Any wire form, per the settings.
	/// </summary>
	public static string Serialize<T>(T node) => JsonSerializer.Serialize(node, Options);

	/// <summary>
	/// Reads any wire form, throwing <see cref="JsonException"/> where the bytes do
	/// not spell one.
	/// </summary>
	public static T Deserialize<T>(string json) =>
		JsonSerializer.Deserialize<T>(json, Options)
		?? throw new JsonException($"JSON deserialized to null {typeof(T).Name}.");

	/// <summary>
	/// <paramref name="model"/> written: indented unless <paramref name="writeIndented"/>
	/// is false.
	/// </summary>
	public static string SerializeModel(ModelData model, bool writeIndented = true) =>
		JsonSerializer.Serialize(model, writeIndented ? IndentedOptions : Options);

	/// <summary>
	/// Reads <paramref name="json"/> with the safe reader: the model, or null and the
	/// error.
	/// </summary>
	public static (ModelData? Model, string Error) DeserializeModel(string json) =>
		SafeJson.Deserialize<ModelData>(json.AsSpan(), Options);

	/// <summary>
	/// Model documents' text into a collection, resolving field types from
	/// <paramref name="modelAssembly"/>.
	/// </summary>
	public static ModelCollection DeserializeCollection(IEnumerable<string> modelJsonDocuments,
		ModelAssembly modelAssembly) =>
		DeserializeCollection(modelJsonDocuments, new AssemblyModelCodeResolver(modelAssembly));

	/// <summary>
	/// Model documents' text into a collection, resolving field types with
	/// <paramref name="fieldTypeResolver"/>.
	/// </summary>
	public static ModelCollection DeserializeCollection(IEnumerable<string> modelJsonDocuments,
		IModelCodeResolver fieldTypeResolver)
	{
	    // Trusted throws on the first document that does not read. No collection is built from the
	    // documents before it.
	    var models = modelJsonDocuments.Select(Trusted).ToImmutableArray();
		return ModelCollection.Create(models, fieldTypeResolver);
	}

	/// <summary>
	/// A model document's text as the model it declares; text that does not
	/// deserialize throws <see cref="InvalidDataException"/>.
	/// </summary>
	static ModelData Trusted(string json)
	{
		var (model, error) = DeserializeModel(json);
		// The reader's error text becomes the exception message.
		return model ?? throw new InvalidDataException(error);
	}

	/// <summary>
	/// Reads model files, resolving field types with <paramref name="fieldTypeResolver"/>.
	/// </summary>
	public static ModelCollection LoadCollection(IEnumerable<string> modelFilePaths,
		IModelCodeResolver fieldTypeResolver)
	{
		var jsonDocuments = ImmutableArray.CreateBuilder<ModelData>();

		foreach (var path in modelFilePaths)
		{
			// A missing path fails here with the path named in the exception, before any reading
			// starts. Files already read are then dropped.
			if (!File.Exists(path))
			{
				throw new FileNotFoundException($"Model file '{path}' does not exist.", path);
			}

			// Any file that does not deserialize fails the whole load with InvalidDataException.
			jsonDocuments.Add(Trusted(File.ReadAllText(path)));
		}

		return ModelCollection.Create(jsonDocuments.ToImmutable(), fieldTypeResolver);
	}

	/// <summary>
	/// Writes <paramref name="model"/> indented to <paramref name="path"/>.
	/// </summary>
	public static void SaveModel(ModelData model, string path)
	{
		// An existing file is overwritten. The model is always written indented.
		File.WriteAllText(path, SerializeModel(model));
	}
}
