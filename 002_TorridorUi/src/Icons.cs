using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Numerics;
using System.Reflection;
using System.Text;
using RalnoNia;
using RalnoNia.Memory;
using Torridor.Data.Model;

namespace Torridor.Ui;


/// <summary>
/// Every public static string field here becomes a catalogued icon by reflection, so a new string
/// field joins the catalog and name lookup unless its glyph equals None.
/// </summary>
public static class Icons
{
	/// <summary>
	/// The empty icon: <see cref="DrawIcon"/> reserves its space but draws nothing for it, and the
	/// catalog leaves it out.
	/// </summary>
	public static string None = "\0";

	public static string ArrowDown = "\uF00B";

	public static string ArrowLeft = "\uF00A";

	public static string ArrowRight = "\uF009";

	public static string ArrowUp = "\uF008";

	public static string Blob = "\uF03E";

	public static string Bookmark = "\uF027";

	public static string Boolean = "\uF03D";

	public static string Check = "\uF04A";

	public static string ChevronDown = "\uF00F";

	public static string ChevronLeft = "\uF00E";

	public static string ChevronRight = "\uF00D";

	public static string ChevronUp = "\uF00C";

	public static string Close = "\uF007";

	public static string CloudOff = "\uF047";

	public static string Color = "\uF04C";

	public static string Copy = "\uF020";

	public static string CreateFolder = "\uF02D";

	public static string Cross = "\uF012";

	public static string Date = "\uF04D";

	public static string DateTime = "\uF03C";

	public static string Decimal = "\uF03B";

	public static string Dimensions = "\uF03A";

	public static string Download = "\uF02B";

	public static string Dropdown = "\uF04E";

	public static string Edit = "\uF029";

	public static string EntityType = "\uF04F";

	public static string Enum = "\uF039";

	public static string Error = "\uF006";

	public static string Export = "\uF025";

	public static string Eye = "\uF048";

	public static string EyeOff = "\uF049";

	public static string Filter = "\uF01A";

	public static string FitContent = "\uF02F";

	public static string Folder = "\uF005";

	public static string Graph = "\uF02E";

	public static string Home = "\uF004";

	public static string Image = "\uF038";

	public static string Import = "\uF015";

	public static string Info = "\uF003";

	public static string Integer = "\uF037";

	public static string Layout = "\uF032";

	public static string Locked = "\uF023";

	public static string Minimap = "\uF010";

	public static string Minimize = "\uF024";

	public static string Minus = "\uF013";

	public static string Money = "\uF036";

	public static string Open = "\uF01B";

	public static string OpenDetailsBottom = "\uF01F";

	public static string OpenDetailsRight = "\uF01E";

	public static string OpenNew = "\uF026";

	public static string Paste = "\uF021";

	public static string Pin = "\uF02A";

	public static string Plus = "\uF014";

	public static string Question = "\uF019";

	public static string Rating = "\uF035";

	public static string Refresh = "\uF01C";

	public static string Search = "\uF002";

	public static string Settings = "\uF017";

	public static string Sort = "\uF018";

	public static string SplitHorizontally = "\uF031";

	public static string SplitVertically = "\uF030";

	public static string String = "\uF034";

	public static string Stub = "\uF011";

	public static string Success = "\uF001";

	public static string Tags = "\uF033";

	public static string TextArea = "\uF050";

	public static string ThreeDots = "\uF016";

	public static string Time = "\uF04B";

	public static string Trash = "\uF01D";

	public static string Tree = "\uF051";

	public static string Undo = "\uF028";

	public static string Unlocked = "\uF022";

	public static string Upload = "\uF02C";

	public static string ViewGallery = "\uF046";

	public static string ViewGrid = "\uF045";

	public static string ViewKanban = "\uF044";

	public static string ViewList = "\uF043";

	public static string Warning = "\uF000";

	/// <summary>
	/// The default icon.
	/// </summary>
	public static string Default => Minimap;

	/// <summary>
	/// Every drawable icon in the catalog, in declaration order.
	/// </summary>
	public static ImmutableArray<IconInfo> All => Catalog.All;

	/// <summary>
	/// The entry for the icon with the specified name, enabling a stored icon name to be validated or
	/// resolved to its glyph and choice label. <c>null</c> when <paramref name="name"/> is <c>null</c> or
	/// names no catalogued icon.
	/// </summary>
	public static IconInfo? FindByName(string? name)
	{
		// A null name is checked first because FrozenDictionary lookups throw on a null key.
		return name is not null && Catalog.ByName.TryGetValue(name, out IconInfo icon) ? icon : null;
	}

	/// <summary>
	/// Maps an icon name to its glyph. A <c>null</c> name yields <c>null</c>; an empty or unrecognized
	/// name yields the <see cref="Stub"/> placeholder.
	/// </summary>
	public static string? GlyphFromName(string? name)
	{
		// Null is passed through rather than mapped to Stub, so callers can tell "no icon set"
		// from "unknown icon".
		if (name is null)
			return null;

		if (Catalog.ByName.TryGetValue(name, out IconInfo icon))
			return icon.Glyph;

		// Empty and unknown names both land here, so a stale stored name still draws a visible
		// placeholder.
		return Stub;
	}

	/// <summary>
	/// The null-forgiving operators in these properties hold only while the source name is
	/// non-null; a null name makes Icon null.
	/// </summary>
	extension(EntityDefinition entity)
	{
		/// <summary>
		/// The icon of an entity definition. An empty or unrecognized name yields the <see cref="Stub"/>
		/// placeholder.
		/// </summary>
		public string Icon => GlyphFromName(entity.IconName)!;
	}

	extension(FieldDefinition definition)
	{
		/// <summary>
		/// The icon of a field definition. An empty or unrecognized name yields the <see cref="Stub"/>
		/// placeholder.
		/// </summary>
		public string Icon => GlyphFromName(definition.IconName)!;
	}

	extension(FieldType fieldType)
	{
		/// <summary>
		/// The icon of a value type. An empty or unrecognized name yields the <see cref="Stub"/> placeholder.
		/// </summary>
		public string Icon => GlyphFromName(fieldType.IconName)!;
	}

	extension(WidgetDefinition widget)
	{
		/// <summary>
		/// The icon of a widget, resolving its declared icon by name. An empty or unrecognized name yields
		/// the <see cref="Stub"/> placeholder.
		/// </summary>
		public string Icon => GlyphFromName(widget.Declaration.Icon)!;
	}

	extension(ICommand command)
	{
		/// <summary>
		/// The icon of a command, resolving its icon by name. An empty or unrecognized name yields the
		/// <see cref="Stub"/> placeholder.
		/// </summary>
		public string Icon => GlyphFromName(command.IconName)!;
	}

	extension(IField item)
	{
		/// <summary>
		/// The icon of a field's or property's value type. An empty or unrecognized name yields the
		/// <see cref="Stub"/> placeholder.
		/// </summary>
		public string TypeIcon => GlyphFromName(item.TypeIconName)!;
	}

	/// <summary>
	/// The font is loaded lazily on first draw and cached for the process.
	/// </summary>
	private static PgFont IconFont => _iconFont ??= EmbeddedResources.Font("Fonts/TorridorIcons.ttf");

	private static PgFont? _iconFont;

	// The file names mirror the icon names, in the order SvgIconIndex numbers them.
	private static readonly string[] SvgIconFiles =
	[
		"Warning",
		"Success",
		"Info",
		"Error",
		"Close",
		"Question",
	];

	/// <summary>
	/// The pixel size the status-icon SVGs are tessellated for.
	/// </summary>
	private const float SvgIconTargetPixelSize = 22f;

	/// <summary>
	/// Indexed by SvgIconIndex; the array order and that switch must stay in step or the wrong SVG
	/// is drawn.
	/// </summary>
	private static PgSvgMesh[]? _svgIcons;

	private static PgSvgMesh GetSvgIcon(int index)
	{
		// The status icons are parsed and tessellated on first use, then reused.
		_svgIcons ??= CreateSvgIcons();
		// Callers pass only indexes from SvgIconIndex, which are 0 to 5 and match SvgIconFiles'
		// six entries.
		return _svgIcons[index];
	}

	private static PgSvgMesh[] CreateSvgIcons()
	{
		var options = new PgSvgOptions { TargetPixelSize = SvgIconTargetPixelSize };

		// Returned in the order SvgIconFiles names them.
		var meshes = new PgSvgMesh[SvgIconFiles.Length];

		for (int i = 0; i < meshes.Length; i++)
			meshes[i] = PgSvgMesh.FromString(AllocationContext.GlobalContext, Encoding.UTF8.GetString(EmbeddedResources.Read("Icons/" + SvgIconFiles[i] + ".svg")), options);

		return meshes;
	}

	/// <summary>
	/// Draws an icon and returns the layout node containing it. The icon spans a <paramref name="size"/>
	/// by <paramref name="size"/> square, vertically centered, with the specified color.
	/// </summary>
	/// <returns>The icon's layout node.</returns>
	public static LayoutNode DrawIcon(this Gui gui, string icon, float size, PgColor? color = null)
	{
		// Glyphs are single chars; anything null or of another length, including multi-char
		// strings, falls back to Stub.
		if (icon is null || icon.Length != 1)
			icon = Stub;

		// The node is sized before the None check, so None still takes up its square in the
		// layout.
		LayoutNode node = gui.Node(size, size).ContentAlignY(0.5f);

		using (node.Enter())
		{
			if (icon != None)
			{
				// The status icons are drawn as SVG meshes, with no color override. Every other icon is a
				// font glyph.
				int svgIcon = SvgIconIndex(icon[0]);

				// Changing a status glyph's code point requires updating SvgIconIndex too, or it
				// silently reverts to a font glyph.
				if (svgIcon >= 0)
				{
					PgSvgMesh mesh = GetSvgIcon(svgIcon);
					gui.DrawSvgMesh(ref node.Rect, ref mesh);
				}
				else
				{
					if (color is not null)
					{
						// Copied to a local because SetTextColor takes a ref and a nullable's
						// Value is not assignable.
						PgColor textColor = color.Value;
						gui.SetTextColor(ref textColor);
					}
					else
						gui.SetTextColor(ref Colors.TextMuted);

					gui.SetTextFont(IconFont);

					// Centred horizontally; vertical placement comes from the node's
					// ContentAlignY.
					gui.SetTextAlign(0.5f, 0f);

					// The offset is zeroed explicitly so that no earlier draw's offset applies here.
					Vector2 offset = Vector2.Zero;
					gui.SetTextOffset(ref offset);
					WordWrap wordWrap = WordWrap.No;
					// Wrapping is switched off so a single glyph never breaks onto a second line.
					gui.SetWordWrap(ref wordWrap);

					// Size the glyph to fill the layout node.
					gui.SetTextSize(ref size);
					gui.DrawText(icon);
				}
			}
		}

		return node;
	}

	/// <summary>
	/// Maps a status-icon glyph to the index of its SVG, or <c>-1</c> for everything else, which is drawn
	/// as a font glyph instead.
	/// </summary>
	private static int SvgIconIndex(char glyph)
	{
		// These code points repeat the Warning, Success, Info, Error, Close and Question fields;
		// the order must match SvgIconFiles.
		return glyph switch
		{
			'\uF000' => 0, // Warning.
			'\uF001' => 1, // Success.
			'\uF003' => 2, // Info.
			'\uF006' => 3, // Error.
			'\uF007' => 4, // Close.
			'\uF019' => 5, // Question.
			_ => -1,
		};
	}

	/// <summary>
	/// Draws a plus in the current text color, in a square layout node with the specified side, and
	/// returns the layout node containing it.
	/// </summary>
	/// <returns>The plus's layout node.</returns>
	public static LayoutNode DrawPlusIcon(this Gui gui, float size)
	{
		// The plus is drawn in a 10-unit space that the SetScale call below maps onto the node; a
		// size of 20 scales it by 2.
		using (gui.Node(size).Enter())
		{
			Vector2 center = gui.CurrentNode.Rect.Center;

			// Draw a scaled plus.
			gui.SetScale(size / 10.0f, center, true);

			// Draw a cross in the middle.
			PgRect crossRect = PgRect.FromCenterPoint(center, new Vector2(10.0f));
			Vector2 from = crossRect.TopCenter;
			Vector2 to = crossRect.BottomCenter;
			// A 0.5 width is in the unscaled 10-unit space, so it thickens as the scale grows.
			gui.DrawLine(ref from, ref to, gui.State.TextColor, 0.5f);
			from = crossRect.LeftCenter;
			to = crossRect.RightCenter;
			gui.DrawLine(ref from, ref to, gui.State.TextColor, 0.5f);

			return gui.CurrentNode;
		}
	}

	/// <summary>
	/// Draws an x at the given center and size, in the given color and line width.
	/// </summary>
	public static void DrawCross(this Gui gui, Vector2 center, float size, float width, PgColor color)
	{
		// Halved so size is the full side: size 10 draws diagonals from center-5 to center+5.
		size /= 2.0f;
		Vector2 from = center + new Vector2(size);
		Vector2 to = center - new Vector2(size);
		gui.DrawLine(ref from, ref to, color, width);
		from = center + new Vector2(size, -size);
		to = center + new Vector2(-size, size);
		gui.DrawLine(ref from, ref to, color, width);
	}

	/// <summary>
	/// Draws grip dots, two columns of three, at the given center, in the given color.
	/// </summary>
	public static void DrawGrip(this Gui gui, Vector2 center, PgColor color)
	{
		// Rows sit at -4.5, 0 and +4.5 around the center, with columns 4 apart.
		for (int i = -1; i <= 1; i++)
		{
			gui.DrawSdCircle(center + new Vector2(-2f, i * 4.5f), 1.25f).SolidColor(color);
			gui.DrawSdCircle(center + new Vector2(2f, i * 4.5f), 1.25f).SolidColor(color);
		}
	}

	/// <summary>
	/// Draws a horizontal ellipsis (or three dots) at the given center, in the given color.
	/// </summary>
	public static void Draw3Dots(this Gui gui, Vector2 center, PgColor color)
	{
		// Dots of radius 2 spaced 6 apart leave a 2-unit gap between them.
		gui.DrawSdCircle(center - new Vector2(6f, 0), 2f).SolidColor(color);
		gui.DrawSdCircle(center, 2f).SolidColor(color);
		gui.DrawSdCircle(center + new Vector2(6f, 0), 2f).SolidColor(color);
	}

	/// <summary>
	/// Every drawable icon in the catalog: a public static string field of this class other than
	/// <see cref="None"/>.
	/// </summary>
	private static class Catalog
	{
		/// <summary>
		/// Only string fields qualify, so computed properties such as Default are left out.
		/// </summary>
		public static readonly ImmutableArray<IconInfo> All = typeof(Icons)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Where(field => field.FieldType == typeof(string))
			.Select(field => new IconInfo(field.Name, (string)field.GetValue(null)!))
			.Where(icon => icon.Glyph != None)
			.ToImmutableArray();

		/// <summary>
		/// Indexes <see cref="All"/> by icon name, to resolve a stored icon name without a linear scan.
		/// Built from distinct field names, so there are no duplicate keys.
		/// </summary>
		public static readonly FrozenDictionary<string, IconInfo> ByName = All.ToFrozenDictionary(icon => icon.Name);
	}
}
