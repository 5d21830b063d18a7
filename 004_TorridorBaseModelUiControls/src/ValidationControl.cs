/*
 * Shows the validation results for one object as a widget. It combines two sources: Validation
 * entities referenced by the widget's field, read as association values, and the errors the
 * session reports for the object through ErrorsOf. DrawTabDecoration counts both sources by
 * severity and draws compact badges. Draw renders a panel with one row per result and caches each
 * row's resolved text between frames. ValidationMessageFromValidation turns a stored Validation
 * entity into the same ValidationMessage shape that session errors use, so both sources are drawn
 * by one routine.
 */
using System;
using System.Collections.Generic;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Severity = Torridor.Data.PluginInterfaces.Severity;

namespace Torridor.BaseModel.Ui.Controls;

internal class ValidationControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    /// <summary>
    /// Cached rows, each paired with its message text already resolved against the model
    /// collection. Draw fills this list in and reads it back.
    /// </summary>
    private readonly List<(ValidationError validation, string text)> _rows;
    /// <summary>
    /// Holds the array last returned by ErrorsOf. It is compared by reference, not by contents, to
    /// decide whether the rows must be rebuilt.
    /// </summary>
    private ValidationError[] _rowsErrors;
    /// <summary>
    /// Starts at -1 and _rowsErrors starts null. By the time of that comparison, Draw has already
    /// read the array's Length, so the array is not null and the first Draw always builds the rows.
    /// </summary>
    private int _rowsVersion;

    public ValidationControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
        _rows = [];
        _rowsVersion = -1;
    }

    /// <summary>
    /// Resolving the text here lets frames drawn from cached rows skip resolving it again.
    /// </summary>
    private void AddRow(ValidationError error)
    {
        _rows.Add((error, (string)error.ValidationMessage.Text(_session.ModelCollection)));
    }

    public void DrawTabDecoration(Gui gui)
    {
        bool isFirst = true;
        // The badge captures isFirst, so only the first badge with a non-zero count gets the
        // tinted background. Zero-count badges return early and do not use up isFirst. For
        // example, with 0 errors, 2 warnings and 1 info, the warning badge is tinted and the info
        // badge is not.
        void DrawBadge(string icon, PgColor textColor, PgColor backgroundColor, int count)
        {
            if (count == 0) return;
            float height = 16;
            using (gui.Node().Height(height).FlowX().Gap(4).ContentAlignY(0.5f).PaddingX(4).Enter())
            {
                if (isFirst)
                {
                    isFirst = false;
                    gui.DrawSdBackgroundRect(4).SolidColor(backgroundColor);
                }
                gui.SetTextSize(10);
                Icons.DrawIcon(gui, icon, 10);
                gui.SetTextColor(textColor);
                gui.DrawText(count.ToString());
            }
        }
        
        // The span below is allocated in this scoped arena, so it is only valid while the scope is
        // open.
        using var scope = _session.Arena.Scope();

        ReadOnlySpan<Guid> validationIds = _session.GetAsoValues(_objId, _field.Id, scope.Arena);

        int numErrors = 0;
        int numWarnings = 0;
        int numInfos = 0;
        
        foreach (Guid validationId in validationIds)
        {
            ObjLookup<BaseModel.Entities.Validation> validationLookup = _session.LookupObj<BaseModel.Entities.Validation>(validationId);
            // Validation entities that are not present are skipped entirely and add nothing to any
            // count.
            if (validationLookup.Presence != ObjPresence.Present) continue;
            BaseModel.Entities.Validation validation = validationLookup.Value;
            if (validation.Severity == BaseModel.Entities.Validation.SeverityEnum.Error) numErrors++;
            if (validation.Severity == BaseModel.Entities.Validation.SeverityEnum.Warning) numWarnings++;
            if (validation.Severity == BaseModel.Entities.Validation.SeverityEnum.Info) numInfos++;
        }
        
        // Session-reported errors are added to the same three totals. A severity outside Info,
        // Warning and Error throws instead of being ignored.
        ValidationError[] validationErrors = _session.ErrorsOf(_objId);
        
        foreach (ValidationError validationError in validationErrors)
        {
            switch (validationError.ValidationMessage.Severity)
            {
                case Severity.Info:
                    numInfos++;
                    break;
                case Severity.Warning:
                    numWarnings++;
                    break;
                case Severity.Error:
                    numErrors++;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        using (gui.Node().Height(16).FlowX().Enter())
        {
            DrawBadge(Icons.Error, Colors.ErrorText, Colors.ErrorTint, numErrors);
            DrawBadge(Icons.Warning, Colors.WarningText, Colors.WarningTint, numWarnings);
            DrawBadge(Icons.Info, Colors.AccentTextStrong, Colors.AccentSubtle, numInfos);
        }
    }

    /// <summary>
    /// Any entity severity other than Warning or Error maps to Info. An empty or null FieldGuid
    /// becomes null, and any other value goes through Guid.Parse, which throws on a malformed
    /// string. A missing entity still yields a message: an Info literal that describes its presence
    /// state.
    /// </summary>
    public static ValidationMessage ValidationMessageFromValidation(DbSession session, Guid validationGuid)
    {
        ObjLookup<BaseModel.Entities.Validation> validationLookup = session.LookupObj<BaseModel.Entities.Validation>(validationGuid);
        if (validationLookup.Presence == ObjPresence.Present)
        {
            BaseModel.Entities.Validation validation = validationLookup.Value;
            
            Severity severity = Severity.Info;
            if (validation.Severity == BaseModel.Entities.Validation.SeverityEnum.Warning)
                severity = Severity.Warning;
            else if (validation.Severity == BaseModel.Entities.Validation.SeverityEnum.Error)
                severity = Severity.Error;

            return new ValidationMessage()
            {
                FieldGuid = string.IsNullOrEmpty(validation.FieldGuid) ? null : Guid.Parse(validation.FieldGuid),
                Message = new Text(validation.Message, validation.Arguments),
                Severity = severity,
            };
        }
        else
        {
            return new ValidationMessage()
            {
                FieldGuid = null,
                Message = Text.Literal(validationLookup.Presence.AbsentText()),
                Severity = Severity.Info
            };
        }
    }

    /// <summary>
    /// The row highlights on hover. The text node expands to fill the width, which pushes the
    /// button to the right edge. The go-to-field button appears only when the message names a
    /// field, and it opens the error's object with that field focused.
    /// </summary>
    private void DrawValidation(Gui gui, ValidationError validation, string text)
    {
        using (gui.Node().Width(Size.Expand()).Padding(10, 5).Gap(10).ContentAlignY(0.5f).FlowX().Enter())
        {
            if (gui.CurrentNode.GetInteractable().OnHover())
            {
                gui.DrawSdBackgroundRect().SolidColor(Colors.SurfaceSubtle);
            }
            using (gui.Node().FlowX().Enter())
            {
                Torridor.Ui.Icons.DrawIcon(gui, Torridor.Ui.SeverityStyle.Of(validation.ValidationMessage.Severity).Icon, 16);
            }

            using (gui.Node().Width(Size.Expand()).Enter())
            {
                gui.DrawText(text);
            }

            if (validation.ValidationMessage.FieldGuid != null)
            {
                if (GuiControls.Button(gui, (string)BaseModelText.GoToField))
                {
                    Torridor.Ui.Host.ClientData.Open(validation.ObjId, new OpenOptions() { FocusField = validation.ValidationMessage.FieldGuid });
                }
            }
        }
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        using var scope = _session.Arena.Scope();

        ValidationError[] validations = _session.ErrorsOf(_objId);
        ReadOnlySpan<Guid> validationIds = _session.GetAsoValues(_objId, _field.Id, scope.Arena);

        // With no results from either source and outside edit mode, the widget draws nothing at
        // all.
        if (validations.Length == 0 && validationIds.Length == 0 && !context.IsEditMode)
            return WidgetResult.None;

        using (gui.Node(Size.Expand(), Size.Fit).MinHeight(context.AvailableHeight).Enter())
        {
            gui.DrawSdBackgroundRect(4).SolidColor(Colors.Surface);

            using (gui.Node(Size.Expand(), 30)
                       .FlowX().PaddingX(10).Gap(10).ContentAlignY(0.5f).Enter())
            {
                gui.SetTextFont(Fonts.FontMedium);
                gui.DrawText((string)BaseModelText.Validation);
                
                gui.SetTextFont(Fonts.FontRegular);
                // An empty expanding node that acts as a spacer, pushing the timestamp text and
                // the rerun button to the right.
                gui.Node().Width(Size.Expand());
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText("Checked 12:04");
                GuiControls.IconButtonText(gui, Icons.Refresh, (string)BaseModelText.Rerun, default, false);
                
                // Draws a one-pixel divider along the bottom edge of the header row, using the
                // rect of the header node itself.
                PgRect rect = gui.CurrentNode.Rect;
                Drawing.DrawRect(gui, rect.X, rect.Bottom - 1, rect.Width, 1, Colors.Divider);
            }

            using (gui.Node(Size.Expand(), Size.Fit).Enter())
            {
                // The rows are rebuilt when the session version changes or ErrorsOf returns a
                // different array instance. Entity-derived rows come first, wrapped with this
                // widget's object id, and session errors follow.
                if (_rowsVersion != _session.Version || _rowsErrors != validations)
                {
                    _rowsVersion = _session.Version;
                    _rowsErrors = validations;
                    _rows.Clear();
                
                    foreach (Guid validationId in validationIds)
                    {
                        AddRow(new ValidationError() { ObjId = _objId, ValidationMessage = ValidationMessageFromValidation(_session, validationId) });
                    }
                    foreach (ValidationError validation in validations)
                    {
                        AddRow(validation);
                    }
                }

                foreach ((ValidationError validation, string text) in _rows)
                {
                    DrawValidation(gui, validation, text);
                }
            }

            // The border is stroked after the content, so it is drawn over the rows.
            gui.DrawSdBackgroundRect(4).Stroke(Colors.Border, 1);
        }

        return WidgetResult.None;
    }
}
