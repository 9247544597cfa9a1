/*
 * Tests how EntityImportExportBase turns path strings into elements of a SampleProject, and how it
 * reports bad input through its shared static Result. The constructor first resets that result and
 * then adds a General container and a Timing subcontainer nested under Channel. Each test then
 * checks resolution, round trips of qualified names, error messages, or the bulk setting of
 * reference targets.
 */
using torneTec.CmnEcuConfigBaseServices.Messages;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.ImportExport;
using static WrapperEntityImportExport.Tests.SampleProject;

namespace WrapperEntityImportExport.Tests;

public class ResolveReferenceTests
{
    private readonly SampleProject project = new SampleProject();
    private readonly EcuConfigurationContainer general;
    private readonly EcuConfigurationContainer timing;

    public ResolveReferenceTests()
    {
        // Each test's message assertions depend on Result holding only that test's messages.
        EntityImportExportBase.InitResult();
        general = project.Configuration.AddNewContainer(Def + "/General");
        // Timing is nested under Channel, so its expected path is
        // "/Configs/Sample/Channel/Timing".
        timing = project.Configuration.AddNewContainer(Def + "/Channel").AddNewSubContainer(Def + "/Channel/Timing");
    }

    [Fact]
    public void ResolveReference_FindsElementsByEachStrategy()
    {
        var sub = new Package { Name = "Sub" };
        project.Package.SubPackages.Add(sub);
        var from = project.Configuration;

        Assert.Same(sub, EntityImportExportBase.ResolveReference(from, "/Configs/Sub"));
        Assert.Same(timing, EntityImportExportBase.ResolveReference(from, "/Configs/Sample/Channel/Timing"));
        // A path without a leading slash starts at the project name, "Demo".
        Assert.Same(project.Implementation, EntityImportExportBase.ResolveReference(from, "Demo/Configs/SampleImpl"));
        Assert.Same(project.Project, EntityImportExportBase.ResolveReference(from, "Demo"));
        Assert.Null(EntityImportExportBase.ResolveReference(from, "/Configs/Sample/Missing"));
        Assert.Null(EntityImportExportBase.ResolveReference(from, "/Nowhere"));
        Assert.Empty(EntityImportExportBase.Result.Messages);
    }

    [Fact]
    public void QualifiedNames_ResolveBackToTheirElements()
    {
        foreach (NamedEntity element in new NamedEntity[] { project.Package, project.Implementation, project.Configuration, general, timing })
        {
            // The start element is timing, yet every full path must still resolve.
            Assert.Same(element, EntityImportExportBase.ResolveReference(timing, element.QualifiedName.FullPath));
        }
    }

    [Fact]
    public void ResolveReference_ReportsAMissingEntityOrPath()
    {
        Assert.Null(EntityImportExportBase.ResolveReference(null, "/Configs"));
        Assert.Null(EntityImportExportBase.ResolveReference(general, ""));

        var messages = EntityImportExportBase.Result.Messages;
        // A null start entity yields code 1017 and an empty path yields 1018, in that order.
        Assert.Equal(new[] { 1017, 1018 }, messages.Select(m => m.MessageCode));
        Assert.All(messages, m => Assert.Equal((Severity.ERROR, DialogFormat.FORMAT_INTERNAL), (m.Severity, m.DialogFormat)));
        Assert.Equal("/Configs", messages[0].Parameters.Single().Value);
    }

    [Fact]
    public void ResolveReferences_SetsTargetsAndKeepsThoseItCannotResolve()
    {
        var resolved = general.AddNewReferenceValue(Def + "/General/Ref");
        var unresolved = general.AddNewReferenceValue(Def + "/General/Ref");
        // The preset target shows that a path which fails to resolve leaves the existing target
        // unchanged.
        unresolved.ValueReference.TargetObject = timing;

        EntityImportExportBase.ResolveReferences(null, new Dictionary<ReferenceValue, string>
        {
            [resolved] = "/Configs/SampleImpl",
            [unresolved] = "/Configs/Missing",
        });

        Assert.Same(project.Implementation, resolved.ValueReference.TargetObject);
        Assert.Same(timing, unresolved.ValueReference.TargetObject);
    }
}
