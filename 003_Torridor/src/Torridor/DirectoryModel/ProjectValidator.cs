using Torridor.Data.PluginInterfaces;
using Torridor.DirectoryModel.Entities;

namespace Torridor.DirectoryModel;

// A project without members is still saved, but gets a warning.
internal class ProjectValidator : IValidator<Project>
{
    public void Validate(Project obj, ValidationContext context)
    {
        // Reported as a warning only, so the save still goes through.
        if (obj.Members.Count == 0)
            context.Report(Severity.Warning, DirectoryText.ProjectNeedsMember, Project.Fields.Members);
    }
}
