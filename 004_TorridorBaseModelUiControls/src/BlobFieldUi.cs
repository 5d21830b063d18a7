/*
 * Renders a Blob field's value inside a table cell. It reads the blob bytes for the current frame
 * and produces one of three results. An image-only field with a non-empty blob gets a full-size
 * preview, provided a file-type UI is registered for the blob's media type. An empty blob gets the
 * empty placeholder text. Anything else gets a small chip with the file type's short label,
 * followed by the formatted size.
 */
using RalnoNia;
using Torridor.BaseModel.Files;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Files;
using static Torridor.Ui.Host.ClientData;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>Draws a Blob field: a media preview when the field only holds images and a preview exists for the
/// media type, else a compact file chip of the media type and size.</summary>
internal sealed class BlobFieldUi : IFieldTypeUi
{
	public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
	{
		ReadOnlySpan<byte> bytes = BuiltInValueAccessors.GetBlobValueForFrame(session, objId, field.Id);
		// Both conditions are needed: a zero-length blob on an image-only field skips the preview
		// and falls through to the placeholder below.
		if (field.FieldTypeInstance is BlobField { OnlyImages: true } && bytes.Length > 0)
		{
			IFileTypeUi? ui = Host.FileTypes.UiOf(BlobHandle.MediaTypeOf(bytes));
			// With no file-type UI for this media type, even an image-only field falls back to the
			// chip.
			if (ui != null)
			{
				using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).Enter())
				{
					// The preview's data scope is keyed by the hash of the blob's Guid, so a
					// different blob drawn here gets a different scope.
					using (gui.EnterDataScope(BlobHandle.GuidOf(bytes).GetHashCode()))
						ui.DrawPreview(gui, objId, field.Id, bytes);
				}

				return;
			}
		}

		using (gui.Node().Height(18f).ContentAlignY(0.5f).FlowX().Gap(6f).Enter())
		{
			// The check sits inside the row node, so the placeholder gets the same 18-unit height
			// and vertical centring as the chip.
			if (bytes.Length == 0)
			{
				gui.DrawText(BaseModelText.EmptyInParentheses);
				return;
			}

			using (gui.Node().Height(18f).ContentAlignY(0.5f).PaddingX(6f).Enter())
			{
				gui.DrawSdBackgroundRect(3f).SolidColor(Colors.SurfaceHover);
				gui.SetTextSize(11f);
				gui.SetTextFont(Fonts.FontSemiBold);
				gui.SetTextColor(ref Colors.TextSecondary);
				// An unknown media type shows the generic fallback label, so the chip is never
				// left blank.
				if (Host.FileTypes.Of(BlobHandle.MediaTypeOf(bytes)) is { } type)
					gui.DrawText(type.ShortLabel);
				else
					gui.DrawText(UiText.FileFallbackLabel);
			}

			// The size is drawn beside the chip, 6 units away because of the row's gap.
			FileSize.DrawFileSize(gui, BlobHandle.SizeOf(bytes));
		}
	}
}
