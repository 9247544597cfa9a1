using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;
using torneTec.SystemDesk.WrapperModules;
using static WrapperEntityImportExport.Tests.SampleProject;

namespace WrapperEntityImportExport.Tests;

public class ExportTests
{
    /// <summary>
    /// Holds every kind of value the wrapper has: two channel instances, a multi-valued parameter
    /// and a choice set to Lin while Can also holds a value.
    /// </summary>
    private static SampleModule NewModule()
    {
        var module = new SampleModule { Description = "exported", AutosarUuid = "uuid-module", Author = "Cy" };
        module.SetName("Sample");
        module.RefinedModuleDefinition = "/Vendor/Sample";
        module.ImplementationRef = "/Configs/SampleImpl";
        module.CustomStringAttributes.Add(new CustomStringAttribute(module, "Owner", "Team B"));
        module.CustomFileAttributes.Add(new CustomFileAttribute(module, "Spec", "spec.pdf"));
        var general = module.General;
        general.Enabled = true;
        general.Factor = 2.5;
        general.Count = 7;
        general.Label = "label";
        general.Mode = SampleMode.Normal;
        // Both items carry the same definition reference and are expected back as two separate
        // parameter values, in this order.
        general.Levels.Add(new Parameter<int>("Levels") { Value = 1 });
        general.Levels.Add(new Parameter<int>("Levels") { Value = 2 });
        var channelA = module.Channel.AddNew("ChannelA");
        channelA.Target = "/Configs/Sample/General";
        channelA.Timing.Timeout = 0.25;
        module.Channel.AddNew("ChannelB").Timing.Timeout = 1;
        module.Transport.Description = "choice text";
        module.Transport.Author = "Dee";
        module.Transport.ChoiceTransport = SampleTransportChoice.Lin;
        module.Transport.Lin.Baudrate = 9600;
        module.Transport.Can.Bitrate = 500000;
        return module;
    }

    private static ParameterValue Value(EcuConfigurationContainer container, string name)
    {
        // Matches on the full definition reference, and Single throws on none or several, so the
        // two Levels values can't be read with it.
        return container.ParameterValues.Single(v => v.DefinitionReference == container.DefinitionReference + "/" + name);
    }

    [Fact]
    public void Export_WritesTheWrapperModuleIntoTheEntity()
    {
        var project = new SampleProject();
        var configuration = project.Configuration;

        var result = EntityExport.Export(configuration, NewModule());

        Assert.Equal(EnumImportExportResult.Success, result);
        Assert.Equal(("Sample", "exported", "uuid-module", "Cy", "/Vendor/Sample"),
            (configuration.Name, configuration.Description, configuration.AutosarUUID, configuration.Author, configuration.RefinedModuleDef));
        Assert.Same(project.Implementation, configuration.ModuleDescription);
        Assert.Equal(("Owner", "Team B"), (configuration.CustomStringAttributes.Single().Name, configuration.CustomStringAttributes.Single().AttributeValue));
        Assert.Equal(("Spec", "spec.pdf"), (configuration.CustomFileAttributes.Single().Name, configuration.CustomFileAttributes.Single().AttributeValue));
        // Each channel item becomes its own top-level container named after the item, and the list
        // itself gets no entity.
        Assert.Equal(new[] { "General", "ChannelA", "ChannelB", "Transport" }, configuration.Container.Select(c => c.Name));

        var general = configuration.Container[0];
        // The expected types differ from the ones an import would see; Label, a string, stays at
        // the enum's default.
        Assert.Equal(("true", ParameterType.VAR_BOOL), (Value(general, "Enabled").ValueString, Value(general, "Enabled").EmbeddedType));
        Assert.Equal(("2.5", ParameterType.VAR_F32), (Value(general, "Factor").ValueString, Value(general, "Factor").EmbeddedType));
        Assert.Equal(("7", ParameterType.ULONG), (Value(general, "Count").ValueString, Value(general, "Count").EmbeddedType));
        Assert.Equal(("label", default(ParameterType)), (Value(general, "Label").ValueString, Value(general, "Label").EmbeddedType));
        Assert.Equal("Normal", Value(general, "Mode").ValueString);
        Assert.Equal(new[] { "1", "2" }, general.ParameterValues.Where(v => v.DefinitionReference.EndsWith("Levels")).Select(v => v.ValueString));

        var channelA = configuration.Container[1];
        var reference = Assert.Single(channelA.ReferenceValues);
        Assert.Equal((ReferenceTypeEnum.InstanceRef, "/Configs/Sample/General"), (reference.ReferenceType, reference.ValueReference.TargetPath));
        // The reference is resolved by path to the General entity written by this same export.
        Assert.Same(general, reference.ValueReference.TargetObject);
        Assert.Equal("0.25", Value(Assert.Single(channelA.SubContainers), "Timeout").ValueString);
        Assert.Equal("1", Value(configuration.Container[2].SubContainers.Single(), "Timeout").ValueString);

        var transport = configuration.Container[3];
        Assert.True(transport.IsChoiceContainer);
        Assert.Equal(("choice text", "Dee"), (transport.Description, transport.Author));
        // Only the chosen alternative is written; Can's Bitrate is left out.
        var lin = Assert.Single(transport.SubContainers);
        Assert.Equal(("Lin", "9600"), (lin.Name, Value(lin, "Baudrate").ValueString));
    }

    [Fact]
    public void ExportAgain_UpdatesTheSameEntities()
    {
        var configuration = new SampleProject().Configuration;
        var module = NewModule();
        EntityExport.Export(configuration, module);
        var general = configuration.Container[0];
        var count = Value(general, "Count");
        var channelA = configuration.Container[1];
        var transport = configuration.Container[3];

        module.General.Count = 8;
        module.Channel.Items.RemoveAt(1);
        module.Transport.ChoiceTransport = SampleTransportChoice.Can;
        Assert.Equal(EnumImportExportResult.Success, EntityExport.Export(configuration, module));

        // A second export keeps the same entity objects and drops the container of the removed
        // ChannelB.
        Assert.Equal(new[] { general, channelA, transport }, configuration.Container);
        Assert.Same(count, Value(general, "Count"));
        Assert.Equal("8", count.ValueString);
        // Seven values: Enabled, Factor, Count, Label, Mode and the two Levels, so nothing was
        // written twice.
        Assert.Equal(7, general.ParameterValues.Count);
        Assert.Single(channelA.ReferenceValues);
        var can = Assert.Single(transport.SubContainers);
        Assert.Equal(("Can", "500000"), (can.Name, Value(can, "Bitrate").ValueString));
    }

    [Fact]
    public void Export_Rules()
    {
        var configuration = new SampleProject().Configuration;
        // Null input gives Aborted rather than an exception; import returns Cancel in the same
        // case.
        Assert.Equal(EnumImportExportResult.Aborted, EntityExport.Export(null, new SampleModule()));
        Assert.Equal(EnumImportExportResult.Aborted, EntityExport.Export(configuration, null));
        var exception = Assert.Throws<Exception>(() => EntityExport.Export(configuration, new SampleModule { NamespaceURI = "" }));
        Assert.Equal("Namespace not set", exception.Message);

        // Below AUTOSAR 3.0.0 the chosen alternative has no choice entity above it.
        var module = NewModule();
        module.NamespaceURI = "http://autosar.org/2.1.4";
        // An unresolvable target keeps its path and gets no TargetObject.
        module.Channel.Items[0].Target = "/Configs/Nowhere";
        EntityExport.Export(configuration, module);
        Assert.DoesNotContain(configuration.Container, c => c.DefinitionReference == Def + "/Transport");
        Assert.Equal("9600", Value(configuration.Container.Single(c => c.Name == "Lin"), "Baudrate").ValueString);
        var reference = configuration.Container[1].ReferenceValues.Single();
        Assert.Equal("/Configs/Nowhere", reference.ValueReference.TargetPath);
        Assert.Null(reference.ValueReference.TargetObject);

        // A choice container without its choice property is reported, and the rest is exported.
        module = NewModule();
        // The setter is protected, so reflection is used to point the choice at a property the
        // class lacks.
        typeof(ContainerBase).GetProperty(nameof(ContainerBase.ChoiceEnumPropertyName))!.SetValue(module.Transport, "ChoiceMissing");
        Assert.Equal(EnumImportExportResult.Warning, EntityExport.Export(configuration, module));
        Assert.Equal(1, module.ImportExportResult.Warnings);
        // The configuration still holds the previous export's top-level Lin; the expected list
        // shows that this export removes it.
        Assert.Equal(new[] { "General", "ChannelA", "ChannelB" }, configuration.Container.Select(c => c.Name));
    }
}
