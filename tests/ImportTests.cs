using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.ImportExport;
using torneTec.SystemDesk.WrapperModules;
using static WrapperEntityImportExport.Tests.SampleProject;

namespace WrapperEntityImportExport.Tests;

public class ImportTests
{
    [Fact]
    public void Import_CopiesTheWholeModuleConfigurationIntoTheWrapper()
    {
        var project = new SampleProject();
        var configuration = project.Configuration;
        configuration.Description = "module text";
        configuration.AutosarUUID = "uuid-module";
        configuration.Author = "Ann";
        configuration.ModuleDescription = project.Implementation;
        configuration.InitializeCustomAttributes();
        var stringAttribute = configuration.AddNewCustomStringAttribute();
        stringAttribute.Name = "Owner";
        stringAttribute.AttributeValue = "Team A";
        var fileAttribute = configuration.AddNewCustomFileAttribute();
        fileAttribute.Name = "Spec";
        fileAttribute.AttributeValue = "spec.pdf";

        var general = configuration.AddNewContainer(Def + "/General");
        general.Description = "general text";
        general.AutosarUUID = "uuid-general";
        AddValue(general, "Enabled", ParameterType.BOOLEAN, "true");
        // The entity types here don't match the wrapper's: Label is FLOAT yet is expected back as
        // the text "0.125".
        var factor = AddValue(general, "Factor", ParameterType.NUMERICAL, "2.5");
        AddValue(general, "Count", ParameterType.INTEGER, "42");
        AddValue(general, "Label", ParameterType.FLOAT, "0.125");
        AddValue(general, "Mode", ParameterType.ENUMERATED, "Fast");
        // Two values with one definition reference become two Levels items, in entity order.
        var level1 = AddValue(general, "Levels", ParameterType.INTEGER, "3");
        AddValue(general, "Levels", ParameterType.INTEGER, "7");

        var channelA = configuration.AddNewContainer(Def + "/Channel");
        channelA.Name = "ChannelA";
        var referenceA = channelA.AddNewReferenceValue(Def + "/Channel/Target");
        referenceA.ValueReference.TargetPath = "/Configs/Sample/General";
        AddValue(channelA.AddNewSubContainer(Def + "/Channel/Timing"), "Timeout", ParameterType.NUMERICAL, "0.5");
        var channelB = configuration.AddNewContainer(Def + "/Channel");
        channelB.Name = "ChannelB";
        var referenceB = channelB.AddNewReferenceValue(Def + "/Channel/Target");
        referenceB.ReferenceType = ReferenceTypeEnum.InstanceRef;
        // The stored path is stale but TargetObject is set, and the import is expected to take the
        // object's path, "/Configs/Sample/ChannelA".
        referenceB.ValueReference.TargetPath = "/outdated/path";
        referenceB.ValueReference.TargetObject = channelA;
        AddValue(channelB.AddNewSubContainer(Def + "/Channel/Timing"), "Timeout", ParameterType.NUMERICAL, "1.5");

        var transport = configuration.AddNewContainer(Def + "/Transport");
        transport.IsChoiceContainer = true;
        // Only Lin is present, so it must be reported as the chosen alternative.
        var lin = transport.AddNewSubContainer(Def + "/Transport/Lin");
        lin.Author = "Bob";
        AddValue(lin, "Baudrate", ParameterType.INTEGER, "19200");

        var module = new SampleModule();
        var result = EntityImport.Import(configuration, module, true);

        Assert.Equal(EnumImportExportResult.Success, result);
        // The module's result is the same object as the static EntityImportExportBase.Result,
        // which the last import replaces.
        Assert.Same(EntityImportExportBase.Result, module.ImportExportResult);
        Assert.Equal(("Sample", "module text", "uuid-module", "Ann"), (module.Name, module.Description, module.AutosarUuid, module.Author));
        // SourceGuid keeps the Id of the entity each wrapper element came from.
        Assert.Equal(configuration.Id, module.SourceGuid);
        Assert.Equal("/Configs/SampleImpl", module.ImplementationRef);
        Assert.Equal("/Configs/Sample", module.QualifiedName);
        Assert.Equal(("Owner", "Team A"), (module.CustomStringAttributes.Single().Name, module.CustomStringAttributes.Single().Value));
        Assert.Equal(("Spec", "spec.pdf"), (module.CustomFileAttributes.Single().Name, module.CustomFileAttributes.Single().AttributeValue));

        Assert.Equal(("General", "general text", "uuid-general", general.Id), (module.General.Name, module.General.Description, module.General.AutosarUuid, module.General.SourceGuid));
        Assert.True(module.General.Enabled);
        Assert.Equal(2.5, module.General.Factor);
        Assert.Equal(42u, module.General.Count);
        Assert.Equal("0.125", module.General.Label);
        Assert.Equal(SampleMode.Fast, module.General.Mode);
        // Reads the private backing field to check that a single parameter also records its source
        // entity.
        Assert.Equal(factor.Id, ((IParameterInfo)Reflector.GetField(module.General, "_Factor")).SourceGuid);
        Assert.Equal(new[] { 3, 7 }, module.General.Levels.Select(p => p.Value));
        Assert.Equal(level1.Id, module.General.Levels[0].SourceGuid);

        Assert.Equal(new[] { "ChannelA", "ChannelB" }, module.Channel.Items.Select(c => c.Name));
        Assert.Equal("/Configs/Sample/General", module.Channel.Items[0].Target);
        Assert.Equal("/Configs/Sample/ChannelA", module.Channel.Items[1].Target);
        Assert.Equal(new[] { 0.5, 1.5 }, module.Channel.Items.Select(c => c.Timing.Timeout));
        Assert.Equal(channelB.Id, module.Channel.Items[1].SourceGuid);

        Assert.Equal(SampleTransportChoice.Lin, module.Transport.ChoiceTransport);
        Assert.Equal(transport.Id, module.Transport.SourceGuid);
        Assert.Equal((lin.Id, "Bob", 19200u), (module.Transport.Lin.SourceGuid, module.Transport.Lin.Author, module.Transport.Lin.Baudrate));
        Assert.Empty(module.ImportExportResult.Messages);
    }

    [Fact]
    public void Import_WithoutConfigurationOrModule_IsCancelled()
    {
        var module = new SampleModule();
        Assert.Equal(EnumImportExportResult.Cancel, EntityImport.Import(null, module, true));
        Assert.Equal(EnumImportExportResult.Cancel, EntityImport.Import(new SampleProject().Configuration, null, true));
        // A cancelled import leaves the module's result unset.
        Assert.Null(module.ImportExportResult);
    }

    [Fact]
    public void Import_ReportsUnknownDefinitionsAndBadIntegers()
    {
        var configuration = new SampleProject().Configuration;
        var general = configuration.AddNewContainer(Def + "/General");
        // No wrapper parameter has this definition, giving message 1003, which is not counted as a
        // warning, so the result stays Success.
        AddValue(general, "Unknown", ParameterType.INTEGER, "1");
        var module = new SampleModule();

        Assert.Equal(EnumImportExportResult.Success, EntityImport.Import(configuration, module, true));
        var notFound = Assert.Single(module.ImportExportResult.Messages);
        Assert.Equal(1003, notFound.MessageCode);
        Assert.Equal(Def + "/General/Unknown", notFound.Parameters.Single().Value);
        Assert.Equal(0, module.ImportExportResult.Warnings);

        // "4.5" is not an integer: message 1006 with ERROR severity, counted as one warning. Last
        // is used because the 1003 message for Unknown comes first.
        AddValue(general, "Count", ParameterType.INTEGER, "4.5");
        Assert.Equal(EnumImportExportResult.Warning, EntityImport.Import(configuration, new SampleModule(), true));
        Assert.Equal(1, EntityImportExportBase.Result.Warnings);
        var badInteger = EntityImportExportBase.Result.Messages.Last();
        Assert.Equal((1006, torneTec.CmnEcuConfigBaseServices.Messages.Severity.ERROR), (badInteger.MessageCode, badInteger.Severity));
        Assert.Equal(Def + "/General/Count", badInteger.Parameters[0].Value);
    }

    [Fact]
    public void PlainImport_TakesOnlyWhatTheImplementedInterfaceAllows()
    {
        var configuration = new SampleProject().Configuration;
        AddValue(configuration.AddNewContainer(Def + "/General"), "Count", ParameterType.INTEGER, "5");
        configuration.AddNewContainer(Def + "/Channel");
        var transport = configuration.AddNewContainer(Def + "/Transport");
        AddValue(transport.AddNewSubContainer(Def + "/Transport/Lin"), "Baudrate", ParameterType.INTEGER, "9600");

        var plain = new SampleModule();
        // false is a plain import: General and Transport are taken, Channel is not.
        EntityImport.Import(configuration, plain, false);
        Assert.False(plain.FullImport);
        Assert.Equal(5u, plain.General.Count);
        Assert.Equal(9600u, plain.Transport.Lin.Baudrate);
        Assert.Empty(plain.Channel.Items);

        var full = new SampleModule();
        // Without the flag the import is a full one.
        EntityImport.Import(configuration, full);
        Assert.True(full.FullImport);
        Assert.Single(full.Channel.Items);
    }
}
