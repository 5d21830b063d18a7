/*
 * Checks every object edited in a session and, only when no error results, brings each object's
 * stored warning and info records in line with its current findings. ValidateChangesInSession
 * walks the edited objects. For each one, ValidateObj adds built-in field checks as errors and the
 * published hooks add their own findings. Reconcile then uses the name-to-validator map from
 * Reporters to create, update or delete Validation objects. Those records live in the same
 * session, which is why objects of the Validation type are skipped during the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.BaseModel;

internal static class ValidationPass
{
    /// <summary>
    /// The returned list holds the built-in errors plus every hook finding of any severity, each
    /// tagged with its object's id, so callers must check Severity to tell errors from warnings.
    /// </summary>
    public static List<ValidationError> ValidateChangesInSession(DbSession session)
    {
        var errors = new List<ValidationError>();
        // With nothing changed, the hooks are never consulted and no records are touched.
        if (!session.HasChanges())
        {
            return errors;
        }

        // Hooks may be null; then only the built-in checks run, notices stays empty and no records
        // are reconciled.
        var hooks = session.Published.Hooks;
        var findings = new List<ValidationMessage>();

        // The warnings and infos of the changed objects, recorded only once no error stops the session from completing.
        var notices = new List<(RootEntity, List<ValidationMessage>)>();
        foreach (var objId in session.EnumerateEditedObjs())
        {
            // Objects that do not load as RootEntity are passed over, and so are Validation
            // records themselves.
            if (!session.TryGetObjFromGuid<RootEntity>(objId, out var obj) ||
                session.GetTypId(objId) == Validation.TypId)
            {
                continue;
            }

            ValidateObj(obj, errors);

            if (hooks is not null)
            {
                // One list is reused for every object, so it is cleared before each hook call.
                findings.Clear();
                hooks.Validate(session, objId, findings);
                foreach (var finding in findings)
                {
                    errors.Add(new ValidationError() { ObjId = objId, ValidationMessage = finding });
                }

                // ToList takes a filtered copy, so clearing findings for the next object leaves
                // this entry intact.
                notices.Add((obj, findings.Where(x => x.Severity != Severity.Error).ToList()));
            }
        }

        // An error on any one object blocks reconciliation for every object in the session, so
        // stored warnings only change when the session can complete.
        if (notices.Count > 0 && !errors.Any(x => x.ValidationMessage.Severity == Severity.Error))
        {
            // The validator lookup is built once per pass, and only when records will actually be
            // written.
            var reporters = Reporters(session);
            foreach (var (obj, objFindings) in notices)
            {
                Reconcile(session, obj, objFindings, reporters);
            }
        }

        return errors;
    }

    /// <summary>
    /// The validators that can hear reports, by name. Where two share a name, the first found is kept.
    /// </summary>
    private static Dictionary<string, Validator> Reporters(DbSession session)
    {
        var reporters = new Dictionary<string, Validator>(StringComparer.Ordinal);
        // Names are compared ordinally; TryAdd keeps the first validator found for each name.
        foreach (var objId in session.Find(Query.OfType(Validator.TypId)))
        {
            var validator = new Validator() { DbSession = session, ObjId = objId };
            reporters.TryAdd(validator.Name, validator);
        }

        return reporters;
    }

    /// <summary>
    /// Brings an object's recorded warnings and infos in line with the ones it now has.
    /// </summary>
    /// <remarks>
    /// Duplicate records and records no longer found are deleted. A record still found is left alone, with its severity and the validator that
    /// sent it brought up to date; a finding with no record yet gets a new one.
    /// </remarks>
    private static void Reconcile(DbSession session, RootEntity obj, List<ValidationMessage> findings,
                                  Dictionary<string, Validator> reporters)
    {
        // Records are keyed by message id, arguments joined with newlines, and field guid as text.
        // For example, message "X" with arguments ["a","b"] and no field gives ("X", "a\nb", "").
        // A second record with the same key is deleted at once.
        var recorded = new Dictionary<(string, string, string), Validation>();
        foreach (var record in obj.Validations)
        {
            if (!recorded.TryAdd((record.Message, string.Join('\n', record.Arguments), record.FieldGuid), record))
            {
                session.DeleteObj(record.ObjId);
            }
        }

        var applied = new HashSet<(string, string, string)>();
        foreach (var finding in findings)
        {
            // A finding with no field uses "" so that it matches the key of a record stored
            // without a field.
            var key = (finding.Message.Id, string.Join('\n', finding.Message.Arguments), finding.FieldGuid?.ToString() ?? "");
            // Repeated identical findings are applied once, with the severity and validator of the
            // first.
            if (!applied.Add(key))
            {
                continue;
            }

            var severity = ToSeverityEnum(finding.Severity);
            // The reporter is null when the finding names no validator or a name no validator has,
            // and a matching record then has its validator cleared.
            Validator? reporter = finding.Validator is not null && reporters.TryGetValue(finding.Validator, out var validator) ? validator : null;
            // Removing the match leaves in recorded only the records no current finding accounts
            // for.
            if (recorded.Remove(key, out var record))
            {
                // Each property is written only when it differs, so an unchanged record is not
                // written at all.
                if (record.Severity != severity)
                {
                    record.Severity = severity;
                }

                if (record.Validator?.ObjId != reporter?.ObjId)
                {
                    record.Validator = reporter;
                }
            }
            else
            {
                // The new record attaches itself to the object through Obj; the message id serves
                // as both RuleCode and Message.
                _ = new Validation(session)
                    {
                        Obj = obj,
                        RuleCode = key.Item1,
                        FieldGuid = key.Item3,
                        Message = key.Item1,
                        Arguments = finding.Message.Arguments,
                        Severity = severity,
                        Validator = reporter,
                    };
            }
        }

        // Whatever remains was not found in this pass and is deleted.
        foreach (var record in recorded.Values)
        {
            session.DeleteObj(record.ObjId);
        }
    }

    /// <summary>
    /// Any severity other than Error or Warning is stored as Info.
    /// </summary>
    private static Validation.SeverityEnum ToSeverityEnum(Severity severity) => severity switch
                                                                                {
                                                                                    Severity.Error   => Validation.SeverityEnum.Error,
                                                                                    Severity.Warning => Validation.SeverityEnum.Warning,
                                                                                    _                => Validation.SeverityEnum.Info,
                                                                                };

    private static void ValidateObj(RootEntity obj, List<ValidationError> errors)
    {
        void ReportError(Data.Localization.Text message, Guid objId, Guid fldId) =>
            errors.Add(new ValidationError()
                       {
                           ObjId = objId,
                           ValidationMessage = new ValidationMessage(Severity.Error, message, fldId),
                       });

        var session = obj.DbSession;
        // The object's type id selects its entity definition; link entities get no built-in
        // checks.
        var objId = session.GetTypId(obj.ObjId);
        var entityDefinition = session.ModelCollection.GetById<EntityDefinition>(objId);
        if (entityDefinition.IsLink)
        {
            return;
        }

        foreach (var fieldDefinition in entityDefinition.GetAllFieldDefinitions())
        {
            // We can't edit calculated fields, so there is no need to check them.
            if (fieldDefinition.IsComputed == false)
            {
                // First, run built-in validations if the field type has it.
                // This is what will validate the format of a value assigned to a field.
                if (fieldDefinition.FieldTypeInstance is IValidatedFieldType validatedFieldTypeInstance)
                {
                    // Format checks run only on fields changed in this session, while the
                    // mandatory checks below run on every field whether changed or not.
                    if (session.IsChanged(obj.ObjId, fieldDefinition.Id))
                    {
                        if (validatedFieldTypeInstance.Validate(session.GetFldValue(obj.ObjId, fieldDefinition.Id), session)
                            is { } message)
                        {
                            ReportError(message, obj.ObjId, fieldDefinition.Id);
                        }
                    }
                }
            }

            // Mandatory fields
            if (fieldDefinition.IsMandatory)
            {
                if (fieldDefinition.FieldType.Is(BuiltInFieldTypeRefs.String))
                {
                    // An empty string counts as missing for a mandatory string field, and the
                    // default value counts as missing for DateTime and Date fields.
                    if (BuiltInValueAccessors.GetStringFldValue(session, obj.ObjId, fieldDefinition.Id) == "")
                    {
                        ReportError(BaseModelText.FieldIsMandatory(fieldDefinition.DefaultName), obj.ObjId,
                                    fieldDefinition.Id);
                    }
                }
                else if (fieldDefinition.FieldType.Is(BuiltInFieldTypeRefs.DateTime))
                {
                    if (BuiltInValueAccessors.GetDateTimeFldValue(session, obj.ObjId, fieldDefinition.Id) == default)
                    {
                        ReportError(BaseModelText.FieldIsMandatory(fieldDefinition.DefaultName), obj.ObjId,
                                    fieldDefinition.Id);
                    }
                }
                else if (fieldDefinition.FieldType.Is(BuiltInFieldTypeRefs.Date))
                {
                    if (BuiltInValueAccessors.GetDateFldValue(session, obj.ObjId, fieldDefinition.Id) == default)
                    {
                        ReportError(BaseModelText.FieldIsMandatory(fieldDefinition.DefaultName), obj.ObjId,
                                    fieldDefinition.Id);
                    }
                }

                // Not Duration, as it's primitive only - missing value is null, not zero
            }
        }

        // Mandatory references
        foreach (var referenceField in entityDefinition.GetAllReferenceFields())
        {
            // Every single mandatory reference must be set.
            if (referenceField.RefType == RefType.SingleMandatory)
            {
                // Only SingleMandatory references are checked; a null association means nothing is
                // set.
                var val = session.GetSingleAsoValue(obj.ObjId, referenceField.Id);
                if (val is null)
                {
                    ReportError(BaseModelText.FieldIsMandatory(referenceField.DefaultName), obj.ObjId,
                                referenceField.Id);
                }
            }
        }
    }
}
