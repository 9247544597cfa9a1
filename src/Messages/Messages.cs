/*
 * Defines three error messages for reference paths, all built the same way on RawMessage with
 * ERROR severity, module name "WrapperEntityImportExport", main module 100, sub-module 1440 and
 * internal dialog format. They differ only in message code: 1017, 1018 and 1019. Each passes the
 * given reference path to AddParameter.
 */
namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.Messages
{
    using torneTec.SystemDesk.Core;

    public class NoReferenceErrorMessage : RawMessage
    {
        public NoReferenceErrorMessage(string referencePath)
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            // With the module fields identical across the three classes, this code is what tells
            // this message apart from the other two.
            this.MessageCode = 1017;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(referencePath);
        }
    }

    public class NoPathReferenceErrorMessage : RawMessage
    {
        public NoPathReferenceErrorMessage(string referencePath)
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            // Code 1018 sets this message apart from the 1017 and 1019 messages that share its
            // module numbers.
            this.MessageCode = 1018;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(referencePath);
        }
    }

    public class AbsolutePathErrorMessage : RawMessage
    {
        public AbsolutePathErrorMessage(string referencePath)
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1019;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            // The path is added as given; this constructor does no null check or formatting.
            this.AddParameter(referencePath);
        }
    }
}
