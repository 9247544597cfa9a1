// Does the host's part around the library: builds a project, imports its module configuration into a
// wrapper module, changes the wrapper, exports it back and resolves a path.
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.Projects;
using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;
using torneTec.SystemDesk.Entities.Systems;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.ImportExport;
using torneTec.SystemDesk.WrapperModules;

// Definition prefix that every container and value reference below extends with slash segments,
// e.g. Def + "/General" gives "/AUTOSAR/EcucDefs/Sample/General".
const string Def = "/AUTOSAR/EcucDefs/Sample";

var project = new Project("Demo");
var package = new Package { Name = "Configs" };
// Adding to the root package's SubPackages makes the root package the owner, and the root package
// adds no name to paths, so this package's path is "/Configs".
project.RootPackage.SubPackages.Add(package);
var group = new PackageGroup();
package.Groups.Add(group);
var implementation = new ImplementationEntityValue { Name = "SampleImpl" };
group.PackageElements.Add(implementation);
var ecu = new EcuConfiguration { Name = "Ecu" };
group.PackageElements.Add(ecu);
// The ECU configuration and the package group add no path segment, so this configuration's
// qualified path is "/Configs/Sample".
var configuration = new ModuleConfiguration { Name = "Sample", DefinitionReference = Def, ModuleDescription = implementation };
ecu.Modules.Add(configuration);

// A new container takes the last segment of its definition reference as its name, here "General".
var general = configuration.AddNewContainer(Def + "/General");
AddValue(general, "Enabled", ParameterType.BOOLEAN, "true");
AddValue(general, "Count", ParameterType.INTEGER, "3");
AddValue(general, "Mode", ParameterType.ENUMERATED, "Normal");
var channel = configuration.AddNewContainer(Def + "/Channel");
channel.Name = "Channel0";
// The path is the General container's qualified path: "/Configs" + "/Sample" + "/General". Only
// TargetPath is set, so TargetObject stays null until something resolves it.
channel.AddNewReferenceValue(Def + "/Channel/Target").ValueReference.TargetPath = "/Configs/Sample/General";
var transport = configuration.AddNewContainer(Def + "/Transport");
transport.IsChoiceContainer = true;
// Can is the choice container's sub-container, and Bitrate's definition becomes
// ".../Transport/Can/Bitrate".
AddValue(transport.AddNewSubContainer(Def + "/Transport/Can"), "Bitrate", ParameterType.INTEGER, "500000");

var module = new SampleModule();
Console.WriteLine($"Import: {EntityImport.Import(configuration, module, true)}");
Console.WriteLine($"  module {module.Name}, implementation {module.ImplementationRef}");
Console.WriteLine($"  General: Enabled={module.General.Enabled} Count={module.General.Count} Mode={module.General.Mode}");
Console.WriteLine($"  {module.Channel.Items[0].Name}: Target={module.Channel.Items[0].Target}");
Console.WriteLine($"  Transport: {module.Transport.ChoiceTransport}, Bitrate={module.Transport.Can.Bitrate}");

// These changes touch only the wrapper module and not the configuration.
module.General.Count = 4;
module.Transport.ChoiceTransport = SampleTransportChoice.Lin;
module.Transport.Lin.Baudrate = 19200;
var result = EntityExport.Export(configuration, module);
Console.WriteLine($"Export: {result}, {module.ImportExportResult.Warnings} warnings, {module.ImportExportResult.Messages.Count} messages");
foreach (var message in module.ImportExportResult.Messages)
{
    Console.WriteLine($"  message {message.MessageCode} {message.Severity}: {string.Join(", ", message.Parameters.Select(p => p.Value))}");
}

// The tree is printed after the export.
PrintContainers(configuration.Container, "  ");

var found = EntityImportExportBase.ResolveReference(configuration, "/Configs/Sample/Transport/Lin");
Console.WriteLine($"Resolve /Configs/Sample/Transport/Lin: {found.GetType().Name} {found.QualifiedName.FullPath}");

// Each value's definition is its container's definition plus the name, e.g. ".../General/Count".
// EmbeddedType is set because a new value otherwise keeps BOOLEAN, the first member of
// ParameterType.
static void AddValue(EcuConfigurationContainer container, string name, ParameterType type, string text)
{
    var value = container.AddNewParameterValue(container.DefinitionReference + "/" + name);
    value.EmbeddedType = type;
    value.ValueString = text;
}

// Walks the containers depth first, indenting each sub-container level by two more spaces.
static void PrintContainers(IEnumerable<EcuConfigurationContainer> containers, string indent)
{
    foreach (var container in containers)
    {
        Console.WriteLine($"{indent}{container.Name}{(container.IsChoiceContainer ? " (choice)" : "")}");
        foreach (var value in container.ParameterValues)
        {
            // Only the last definition segment is printed, e.g. "Count" for ".../General/Count".
            Console.WriteLine($"{indent}  {value.DefinitionReference.Split('/').Last()} = {value.ValueString}");
        }

        foreach (var reference in container.ReferenceValues)
        {
            // The ?. operator makes a reference whose TargetObject is still null print nothing
            // after the arrow.
            Console.WriteLine($"{indent}  {reference.DefinitionReference.Split('/').Last()} -> {reference.ValueReference.TargetObject?.QualifiedName.FullPath}");
        }

        // Only sub-containers recurse, because parameters and references were printed above.
        PrintContainers(container.SubContainers, indent + "  ");
    }
}
