using torneTec.CmnEcuConfigBaseServices.Messages;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.Messages;
using Raw = torneTec.SystemDesk.Core;

namespace WrapperEntityImportExport.Tests;

/// <summary>
/// These tests pin how messages convert between the raw form and the substitute IMessage form, in
/// both directions, including parameters and child messages.
/// </summary>
public class MessageExtensionTests
{
    [Fact]
    public void ToSubstituteMessage_CopiesFieldsParametersAndChildren()
    {
        var raw = new SetParameterValueErrorMessage("/A/B", "boom");
        raw.AddChild(new NoReferenceErrorMessage("/X"));

        IMessage message = raw.ToSubstituteMessage();

        // These numbers are the fixed identity of this message type, so changing any of them
        // breaks code that matches on them.
        Assert.Equal(("WrapperEntityImportExport", 100, 1440, 1006), (message.ModuleName, message.MainModuleNumber, message.SubModuleNumber, message.MessageCode));
        Assert.Equal((Severity.ERROR, DialogFormat.FORMAT_INTERNAL), (message.Severity, message.DialogFormat));
        // Parameters must keep their order: the path first, then the text.
        Assert.Equal(new object[] { "/A/B", "boom" }, message.Parameters.Select(p => p.Value));
        var child = Assert.Single(message.ChildMessages);
        // The child converts as well. A missing-reference message carries code 1017 with the path
        // as its only parameter.
        Assert.Equal((1017, Severity.ERROR, "/X"), (child.MessageCode, child.Severity, child.Parameters.Single().Value));
    }

    [Fact]
    public void ToRawMessage_CopiesFieldsParametersAndChildren()
    {
        var message = new BaseMessage
        {
            Severity = Severity.WARNING, DialogFormat = DialogFormat.FORMAT_WARNING, ModuleName = "M",
            MainModuleNumber = 1, SubModuleNumber = 2, MessageCode = 3,
        };
        message.AddParameters(new List<IParameterListItem> { new MessageParameter("value", "link") });
        // This child sets only a severity and a code, so the conversion must cope with defaults in
        // every other field.
        message.AddChildMessage(new BaseMessage { Severity = Severity.INFO, MessageCode = 4 });

        Raw.RawMessage raw = message.ToRawMessage();

        Assert.Equal(("M", 1, 2, 3), (raw.ModuleName, raw.MainModuleNumber, raw.SubModuleNumber, raw.MessageCode));
        Assert.Equal((Raw.Severity.WARNING, Raw.DialogFormat.FORMAT_WARNING), (raw.Severity, raw.DialogFormat));
        Assert.Equal(("value", "link"), (raw.Parameters.Single().Value, raw.Parameters.Single().LinkInfo));
        var child = Assert.Single(raw.ChildMessages);
        Assert.Equal((4, Raw.Severity.INFO), (child.MessageCode, child.Severity));
    }

    [Fact]
    public void SeverityAndDialogFormat_MapByNameBothWays()
    {
        // Looping over every raw member makes this test fail as soon as one is added without a
        // same-named substitute.
        foreach (Raw.Severity severity in Enum.GetValues<Raw.Severity>())
        {
            Severity substitute = IMessageExtension.ToSubstituteSeverity(severity);
            Assert.Equal(severity.ToString(), substitute.ToString());
            // The round trip must return the starting value, so the mapping goes by name in both
            // directions.
            Assert.Equal(severity, new BaseMessage { Severity = substitute }.ToRawMessage().Severity);
        }

        foreach (Raw.DialogFormat format in Enum.GetValues<Raw.DialogFormat>())
        {
            DialogFormat substitute = IMessageExtension.ToSubstituteDialogFormat(format);
            Assert.Equal(format.ToString(), substitute.ToString());
            Assert.Equal(format, new BaseMessage { DialogFormat = substitute }.ToRawMessage().DialogFormat);
        }
    }
}
