using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;
using torneTec.SystemDesk.Entities.Systems;

// The import and export share one static result, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WrapperEntityImportExport.Tests;

/// <summary>
/// A project as the host holds it: package "Configs" with the implementation element "SampleImpl"
/// and the ECU configuration "Ecu", which holds the module configuration "Sample".
/// </summary>
internal sealed class SampleProject
{
    public const string Def = "/AUTOSAR/EcucDefs/Sample";

    public SampleProject()
    {
        Project = new Project("Demo");
        Package = new Package { Name = "Configs" };
        Project.RootPackage.SubPackages.Add(Package);
        var group = new PackageGroup();
        Package.Groups.Add(group);
        Implementation = new ImplementationEntityValue { Name = "SampleImpl" };
        group.PackageElements.Add(Implementation);
        var ecu = new EcuConfiguration { Name = "Ecu" };
        group.PackageElements.Add(ecu);
        Configuration = new ModuleConfiguration { Name = "Sample", DefinitionReference = Def };
        ecu.Modules.Add(Configuration);
    }

    public Project Project { get; }

    public Package Package { get; }

    public ImplementationEntityValue Implementation { get; }

    public ModuleConfiguration Configuration { get; }

    public static ParameterValue AddValue(EcuConfigurationContainer container, string name, ParameterType type, string text)
    {
        var value = container.AddNewParameterValue(container.DefinitionReference + "/" + name);
        value.EmbeddedType = type;
        value.ValueString = text;
        return value;
    }
}
